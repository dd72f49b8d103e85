/*
 * Builds a borderless WPF editor for a radial launcher wheel. The left side draws the current
 * level's items as donut slices around a clickable hub, and a sidebar on the right edits either
 * the selected slice or the hub's own settings. The window works on a private deep copy of the
 * HubConfig. Each handler changes that copy, adjusts the navigation fields (open folder, selected
 * index, page, orb-editing flag), then calls RenderAll or a narrower render method to redraw from
 * that state. The edited config leaves the window through ConfigManager.Save, file export and the
 * onSave callback, which is always given a fresh clone. The paging, slot, geometry and icon
 * helpers are internal and static and take all their inputs as parameters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Markup;
using Forms = System.Windows.Forms;

namespace IxleLin
{
    public class EditorWindow : Window
    {
        // Color palette
        private static readonly Color BgWindow = Color.FromRgb(15, 17, 22);
        /// <summary>
        /// Window and chrome colors. BgCanvas fills the tiled dot-grid background and BgInput backs
        /// the icon preview box. BorderHairline is white at low alpha, so it reads as a faint line
        /// on any of these dark fills.
        /// </summary>
        private static readonly Color BgChrome = Color.FromRgb(19, 22, 29);
        private static readonly Color BgCanvas = Color.FromRgb(11, 13, 17);
        private static readonly Color BgInput  = Color.FromRgb(11, 13, 17);
        private static readonly Color BorderHairline = Color.FromArgb(28, 255, 255, 255);
        private static readonly Brush TextPrimary = new SolidColorBrush(Color.FromRgb(241, 245, 249));
        private static readonly Brush TextMuted   = new SolidColorBrush(Color.FromRgb(148, 163, 184));

        /// <summary>
        /// Wheel geometry in device-independent pixels. The canvas is square and WheelCenter is
        /// half its size, so Polar(WheelCenter, WheelCenter, r, deg) measures from the middle of
        /// the canvas. Slices span from InnerR to the outer radius, which leaves a hole for the
        /// 86-wide hub control overlaid at the center.
        /// </summary>
        internal const double WheelCanvasSize = 390.0;
        internal const double WheelCenter = 195.0;
        private const double InnerR = 50.0;
        internal const double BaseOuterR = 144.0;

        // Pagination
        private const int StudioMaxDirect = 8;
        /// <summary>
        /// Paging rule: a level with up to StudioMaxDirect items is drawn whole. Above that, each
        /// page shows StudioItemsPerPage items plus one extra "next" slot, so a full page still has
        /// 8 slots. With 9 items there are two pages: items 0–6 plus next, then items 7–8 plus a
        /// wrap-around slot.
        /// </summary>
        private const int StudioItemsPerPage = 7;

        /// <summary>
        /// The editor's own deep copy of the configuration, replaced as a whole by
        /// ReloadExternalConfig. Handlers edit it in place, and nothing outside sees those edits
        /// until a save passes on a clone.
        /// </summary>
        private HubConfig _config;
        /// <summary>
        /// Receives a clone after each save, never the working copy, so the receiver holds no
        /// references to objects the editor keeps changing. It may be null, and every call site
        /// checks for that.
        /// </summary>
        private readonly Action<HubConfig> _onSave;

        /// <summary>
        /// Resolved again from the config's theme id and custom accent on every RenderAll, so
        /// accent or theme changes appear on the next full redraw.
        /// </summary>
        private WheelTheme _theme;

        // Navigation state
        private WheelItem _activeFolder = null;
        /// <summary>
        /// Index into CurrentList(), counted across all pages rather than within the visible page;
        /// RenderWheelCanvas derives the page from it. SelectedItem and several handlers reset or
        /// clamp it when the list shrinks.
        /// </summary>
        private int _selectedIndex = 0;
        /// <summary>
        /// Page shown when the level needs paging. SyncPageToSelection recomputes it from
        /// _selectedIndex before each canvas draw, so setting it alone only sticks if the selection
        /// lies on that page; StepStudioPage sets both together.
        /// </summary>
        private int _currentPage = 0;
        /// <summary>
        /// When true, the inspector edits the hub's title, subtitle and global settings instead of
        /// a slice, and no slice is drawn as selected. A slice click, a profile switch and most add
        /// commands clear it.
        /// </summary>
        private bool _editingOrb = false;
        /// <summary>
        /// While true, Studio_PreviewKeyDown treats key presses as a new global hotkey combination
        /// and marks most of them handled instead of letting them reach the focused control.
        /// </summary>
        private bool _recordingHotkey = false;
        /// <summary>
        /// Set while RenderInspector writes text into the inspector boxes. OnFieldEdited checks it
        /// so that those programmatic TextChanged events don't write back into the model. Every
        /// exit path of RenderInspector clears it; if one did not, all later edits would be
        /// ignored.
        /// </summary>
        private bool _updatingFields = false;

        // UI Elements
        private readonly Ellipse _brandDot;
        private readonly StackPanel _breadcrumbPanel;
        private readonly Button _btnProfileDropdown;
        private readonly Button _btnThemeDropdown;
        private readonly Button _btnToolsDropdown;

        private readonly Canvas _wheelCanvas;
        private readonly Ellipse _hubCircle;
        private readonly TextBlock _hubTitle;
        private readonly TextBlock _hubSub;

        // Inspector Controls
        private readonly Border _inspIconHost;
        private readonly TextBlock _inspBadge;
        private readonly TextBox _tbLabel;
        private readonly TextBox _tbSubtitle;
        private readonly StackPanel _folderSection;
        private readonly StackPanel _appSection;
        private readonly StackPanel _orbSettingsSection;
        private readonly StackPanel _positionSection;
        private readonly TextBox _tbTarget;
        private readonly Button _btnMoveFolder;
        private readonly Button _btnApply;
        private readonly Button _btnDelete;
        private readonly Button _btnAddFolder;
        private readonly Button _btnAddApp;
        private readonly Button _btnAddAction;
        private readonly Button _btnEditOrb;

        // Settings checkboxes
        private readonly CheckBox _cbAutoFade;
        private readonly CheckBox _cbShowClock;
        private readonly CheckBox _cbHotkey;
        private readonly Button _btnRecordHotkey;
        private readonly Button _btnPickIcon;
        private readonly Button _btnResetIcon;
        private readonly CheckBox _cbSounds;
        private readonly CheckBox _cbStartup;
        private readonly Button _btnSizeSmall;
        private readonly Button _btnSizeMed;
        private readonly Button _btnSizeLarge;

        // Pagination controls
        private readonly StackPanel _pageControls;
        private readonly TextBlock _pageLabel;

        private readonly Style _flatBtnStyle;
        private readonly Style _primaryBtnStyle;
        private readonly Style _dangerBtnStyle;
        private readonly Style _pillBtnStyle;
        private readonly Style _darkInputStyle;

        /// <summary>
        /// Clones the incoming config so edits stay local, builds the whole visual tree in code,
        /// then draws once with RenderAll. Named control fields are assigned only here; later
        /// methods change only their content, children and visibility.
        /// </summary>
        public EditorWindow(HubConfig config, Action<HubConfig> onSave)
        {
            // The theme is resolved before any chrome is built because the brand dot and the theme
            // button caption read it.
            _config = CloneConfig(config);
            _onSave = onSave;
            _theme = ThemeManager.Get(_config.Theme, _config.CustomAccentHex);

            Title = "DialDock Studio";
            Width = 980;
            Height = 685;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // A borderless, transparent window lets the rounded Border below draw its own corners
            // and drop shadow. The Border's 14-pixel margin leaves room for that shadow inside the
            // window bounds.
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            FontFamily = new FontFamily("Segoe UI");
            AllowDrop = true;
            // Files dropped anywhere on the window become slices on the current level. Key presses
            // go through the preview handler first, so hotkey recording sees them before any text
            // box does.
            Drop += Studio_Drop;
            PreviewKeyDown += Studio_PreviewKeyDown;

            // Button styles are parsed from XAML at runtime. The arguments are background, hover
            // background, foreground, border and corner radius, in that order.
            _flatBtnStyle = BuildButtonStyle("#1D212B", "#2A303E", "#F1F5F9", "#303644", 7);
            _primaryBtnStyle = BuildButtonStyle("#DC2626", "#EF4444", "#FFFFFF", "#DC2626", 7);
            _dangerBtnStyle = BuildButtonStyle("#241518", "#3B1B21", "#F87171", "#4C1D24", 7);
            _pillBtnStyle = BuildButtonStyle("Transparent", "#222733", "#94A3B8", "Transparent", 6);
            _darkInputStyle = BuildTextBoxStyle();

            // Main window container
            var border = new Border
            {
                Margin = new Thickness(14),
                CornerRadius = new CornerRadius(14),
                Background = new SolidColorBrush(BgWindow),
                BorderBrush = new SolidColorBrush(Color.FromArgb(40, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                Effect = new DropShadowEffect
                {
                    Color = Colors.Black,
                    BlurRadius = 26,
                    ShadowDepth = 8,
                    Opacity = 0.65
                }
            };

            // Two rows: a fixed 48-pixel title bar, and the remaining height for the wheel area
            // plus the sidebar.
            var outer = new Grid();
            outer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(48) });
            outer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var titleBar = new Border
            {
                Background = new SolidColorBrush(BgChrome),
                BorderBrush = new SolidColorBrush(BorderHairline),
                BorderThickness = new Thickness(0, 0, 0, 1),
                CornerRadius = new CornerRadius(14, 14, 0, 0),
                Padding = new Thickness(16, 0, 12, 0)
            };
            // The title bar acts as the window's drag handle, since WindowStyle.None removes the
            // system caption.
            titleBar.MouseLeftButtonDown += (s, e) => { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); };

            // The button group is docked right before the brand panel is added, so the brand panel
            // takes the remaining width as the last child.
            var titleDock = new DockPanel { LastChildFill = true };

            var winButtons = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(winButtons, Dock.Right);

            _btnProfileDropdown = new Button
            {
                Content = "Profile: " + (_config.ActiveProfile ?? "Main") + "  ▾",
                Style = _flatBtnStyle,
                Padding = new Thickness(9, 5, 9, 5),
                FontSize = 11.5,
                Margin = new Thickness(0, 0, 6, 0),
                ToolTip = "Switch or create wheel profiles (e.g., Gaming, Work)"
            };
            // The profile, theme and tools menus are rebuilt each time they open, so their entries
            // and check marks follow the current config.
            _btnProfileDropdown.Click += (s, e) => ShowProfileDropdown();
            winButtons.Children.Add(_btnProfileDropdown);

            _btnThemeDropdown = new Button
            {
                Content = "Theme: " + _theme.Name + "  ▾",
                Style = _flatBtnStyle,
                Padding = new Thickness(9, 5, 9, 5),
                FontSize = 11.5,
                Margin = new Thickness(0, 0, 6, 0),
                ToolTip = "Switch radial wheel theme"
            };
            _btnThemeDropdown.Click += (s, e) => ShowThemeDropdown();
            winButtons.Children.Add(_btnThemeDropdown);

            _btnToolsDropdown = new Button
            {
                Content = "Tools  ▾",
                Style = _flatBtnStyle,
                Padding = new Thickness(9, 5, 9, 5),
                FontSize = 11.5,
                Margin = new Thickness(0, 0, 6, 0),
                ToolTip = "Desktop icons, Auto-Import, Clean dead links, Export/Import backup"
            };
            _btnToolsDropdown.Click += (s, e) => ShowToolsDropdown();
            winButtons.Children.Add(_btnToolsDropdown);

            var guideBtn = new Button
            {
                Content = "? Guide",
                Style = _flatBtnStyle,
                Padding = new Thickness(9, 5, 9, 5),
                FontSize = 11.5,
                Margin = new Thickness(0, 0, 8, 0),
                ToolTip = "Open the Quick Guide"
            };
            // The guide opens with ShowDialog and this window as owner, so editing is blocked
            // until it closes.
            guideBtn.Click += (s, e) => { var guide = new GuideWindow(_theme, false, null) { Owner = this }; guide.ShowDialog(); };
            winButtons.Children.Add(guideBtn);

            var miniBtn = new Button { Content = "—", Style = _pillBtnStyle, Width = 28, Height = 28, FontSize = 11, ToolTip = "Minimize" };
            miniBtn.Click += (s, e) => WindowState = WindowState.Minimized;
            winButtons.Children.Add(miniBtn);

            var closeBtn = new Button { Content = "✕", Style = _pillBtnStyle, Width = 28, Height = 28, FontSize = 12, ToolTip = "Close" };
            closeBtn.Click += (s, e) => Close();
            winButtons.Children.Add(closeBtn);
            titleDock.Children.Add(winButtons);

            var brandPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            // Filled with the theme accent here and refilled by RenderAll whenever the theme or
            // accent changes.
            _brandDot = new Ellipse { Width = 10, Height = 10, Fill = new SolidColorBrush(_theme.AccentColor), Margin = new Thickness(0, 0, 9, 0) };
            brandPanel.Children.Add(_brandDot);
            brandPanel.Children.Add(new TextBlock { Text = "DIALDOCK STUDIO", FontSize = 12, FontWeight = FontWeights.Bold, Foreground = TextPrimary, VerticalAlignment = VerticalAlignment.Center });
            brandPanel.Children.Add(new TextBlock { Text = "|", Foreground = new SolidColorBrush(Color.FromArgb(55,255,255,255)), Margin = new Thickness(10,0,10,0), VerticalAlignment = VerticalAlignment.Center });

            // Holds the "Main Wheel" button and, when inside a folder, the folder name.
            // RenderBreadcrumbs clears and refills it on each full redraw.
            _breadcrumbPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            brandPanel.Children.Add(_breadcrumbPanel);

            titleDock.Children.Add(brandPanel);
            titleBar.Child = titleDock;
            Grid.SetRow(titleBar, 0);
            outer.Children.Add(titleBar);

            var main = new Grid();
            main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The wheel area takes the remaining width, and the inspector sidebar is fixed at 305.
            main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(305) });
            Grid.SetRow(main, 1);
            outer.Children.Add(main);

            // Wheel area
            var canvasArea = new Border { Background = BuildDotGridBrush(), CornerRadius = new CornerRadius(0, 0, 0, 14), ClipToBounds = true };
            var canvasGrid = new Grid();

            // A fixed-size holder keeps the 390-square wheel canvas centered in the area. Its
            // bottom margin lifts it clear of the floating toolbar.
            var innerHolder = new Grid
            {
                Width = WheelCanvasSize, Height = WheelCanvasSize,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 26)
            };
            _wheelCanvas = new Canvas { Width = WheelCanvasSize, Height = WheelCanvasSize };
            innerHolder.Children.Add(_wheelCanvas);

            // The hub is a separate overlay centered over the wheel canvas, not a child of it.
            // RenderWheelCanvas can therefore clear the canvas without losing the hub, and it only
            // updates the hub's fill, stroke and text.
            var hubHolder = new Grid
            {
                Width = 86, Height = 86,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Cursor = Cursors.Hand
            };
            _hubCircle = new Ellipse { Width = 86, Height = 86, StrokeThickness = 2.2, Effect = new DropShadowEffect{ Color = Colors.Black, BlurRadius = 16, ShadowDepth = 4, Opacity = 0.6 } };
            // The hub text is not hit-testable, so clicks on the label reach the holder's handler.
            var hubText = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, IsHitTestVisible = false };
            _hubTitle = new TextBlock { FontSize = 12, FontWeight = FontWeights.Bold, Foreground = TextPrimary, HorizontalAlignment = HorizontalAlignment.Center };
            _hubSub = new TextBlock { FontSize = 10, Foreground = TextMuted, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 1, 0, 0) };
            hubText.Children.Add(_hubTitle);
            hubText.Children.Add(_hubSub);
            hubHolder.Children.Add(_hubCircle);
            hubHolder.Children.Add(hubText);
            // The hub click depends on context: inside a folder it returns to the main wheel, and
            // at the root it switches the inspector to orb-and-settings mode.
            hubHolder.MouseLeftButtonUp += (s, e) => { if (_activeFolder != null) GoUpLevel(); else { _editingOrb = true; RenderAll(); } };
            innerHolder.Children.Add(hubHolder);

            canvasGrid.Children.Add(innerHolder);

            var toolbar = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, 0, 16),
                Background = new SolidColorBrush(Color.FromArgb(230, 19, 22, 29)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(35, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(6, 5, 6, 5)
            };
            var toolPanel = new StackPanel { Orientation = Orientation.Horizontal };
            _btnAddFolder = new Button { Content = "+ New Folder Slice", Style = _flatBtnStyle, Padding = new Thickness(11, 6, 11, 6), FontSize = 11.5, Margin = new Thickness(0, 0, 6, 0) };
            _btnAddFolder.Click += (s, e) => AddNewFolderSlice();
            _btnAddApp = new Button { Content = "+ App", Style = _flatBtnStyle, Padding = new Thickness(10, 6, 10, 6), FontSize = 11.5, Margin = new Thickness(0, 0, 6, 0), ToolTip = "Browse for .exe, .lnk, or .url files" };
            _btnAddApp.Click += (s, e) => BrowseAndAddApps();
            _btnAddAction = new Button { Content = "+ More ▾", Style = _flatBtnStyle, Padding = new Thickness(10, 6, 10, 6), FontSize = 11.5, Margin = new Thickness(0, 0, 6, 0), ToolTip = "Add Built-in Actions, Live Folder Portals (e.g., Downloads), or Multi-App Workflows" };
            _btnAddAction.Click += (s, e) => ShowAddActionMenu();
            _btnEditOrb = new Button { Content = "Orb & Settings", Style = _flatBtnStyle, Padding = new Thickness(10, 6, 10, 6), FontSize = 11.5, ToolTip = "Customize orb name, size, accent color, hotkey, sounds, and startup" };
            _btnEditOrb.Click += (s, e) => { _editingOrb = true; RenderAll(); };

            // The page controls start collapsed; RenderWheelCanvas shows them only when the
            // current level has more than one page and overwrites the placeholder label then.
            _pageControls = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8,0,0,0), Visibility = Visibility.Collapsed };
            var btnPrev = new Button { Content = "◂", Style = _flatBtnStyle, Width = 26, Height = 26, FontSize = 11, ToolTip = "Previous page" };
            btnPrev.Click += (s, e) => StepStudioPage(-1);
            _pageLabel = new TextBlock { Text = "1 / 2", FontSize = 11.5, FontWeight = FontWeights.SemiBold, Foreground = TextPrimary, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
            var btnNext = new Button { Content = "▸", Style = _flatBtnStyle, Width = 26, Height = 26, FontSize = 11, ToolTip = "Next page" };
            btnNext.Click += (s, e) => StepStudioPage(1);
            _pageControls.Children.Add(btnPrev);
            _pageControls.Children.Add(_pageLabel);
            _pageControls.Children.Add(btnNext);

            toolPanel.Children.Add(_btnAddFolder);
            toolPanel.Children.Add(_btnAddApp);
            toolPanel.Children.Add(_btnAddAction);
            toolPanel.Children.Add(_btnEditOrb);
            toolPanel.Children.Add(_pageControls);
            toolbar.Child = toolPanel;
            canvasGrid.Children.Add(toolbar);

            // Mouse wheel navigation on canvas to step pages
            canvasArea.PreviewMouseWheel += (s, e) =>
            {
                // Scrolling pages the wheel only when there are several pages; otherwise the event
                // is left unhandled. Scrolling down (negative delta) goes to the next page and
                // scrolling up to the previous one, and StepStudioPage wraps at either end.
                if (GetStudioTotalPages() <= 1) return;
                StepStudioPage(e.Delta < 0 ? 1 : -1);
                e.Handled = true;
            };

            var hint = new TextBlock
            {
                Text = "Click a slice to edit  ·  Double-click a folder to dive in  ·  Drop shortcuts anywhere",
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromArgb(145, 148, 163, 184)),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(16, 12, 0, 0),
                IsHitTestVisible = false
            };
            canvasGrid.Children.Add(hint);

            canvasArea.Child = canvasGrid;
            Grid.SetColumn(canvasArea, 0);
            main.Children.Add(canvasArea);

            // Sidebar
            var sidebar = new Border
            {
                Background = new SolidColorBrush(BgChrome),
                BorderBrush = new SolidColorBrush(BorderHairline),
                BorderThickness = new Thickness(1, 0, 0, 0),
                CornerRadius = new CornerRadius(0, 0, 14, 0),
                Padding = new Thickness(18, 16, 18, 16)
            };

            var sidebarRoot = new DockPanel();

            // The footer is docked to the bottom before the scroll area is added, so Delete and
            // Apply stay visible while the inspector content fills the rest.
            var footerGrid = new Grid { Margin = new Thickness(0, 14, 0, 0) };
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            
            _btnDelete = new Button { Content = "Delete", Style = _dangerBtnStyle, Padding = new Thickness(12, 8, 12, 8), FontSize = 12 };
            _btnDelete.Click += (s, e) => DeleteSelectedSlice();
            Grid.SetColumn(_btnDelete, 0);
            _btnApply = new Button { Content = "Apply Live", Style = _primaryBtnStyle, Padding = new Thickness(14, 8, 14, 8), FontSize = 12, FontWeight = FontWeights.SemiBold };
            _btnApply.Click += (s, e) => ApplyLive();
            Grid.SetColumn(_btnApply, 2);
            footerGrid.Children.Add(_btnDelete);
            footerGrid.Children.Add(_btnApply);
            DockPanel.SetDock(footerGrid, Dock.Bottom);
            sidebarRoot.Children.Add(footerGrid);

            var scroller = new StackPanel();

            var headerRow = new DockPanel { Margin = new Thickness(0, 0, 0, 14) };
            _inspBadge = new TextBlock { Text = "Folder Slice", FontSize = 10.5, FontWeight = FontWeights.SemiBold, Foreground = TextMuted, VerticalAlignment = VerticalAlignment.Center };
            var badgeBorder = new Border { Background = new SolidColorBrush(Color.FromArgb(24, 255, 255, 255)), CornerRadius = new CornerRadius(5), Padding = new Thickness(7, 3, 7, 3), Child = _inspBadge };
            DockPanel.SetDock(badgeBorder, Dock.Right);
            headerRow.Children.Add(badgeBorder);
            headerRow.Children.Add(new TextBlock { Text = "INSPECTOR", FontSize = 11, FontWeight = FontWeights.Bold, Foreground = TextMuted, VerticalAlignment = VerticalAlignment.Center });
            scroller.Children.Add(headerRow);

            var iconPreviewBox = new Border {
                Background = new SolidColorBrush(BgInput),
                BorderBrush = new SolidColorBrush(BorderHairline),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(10),
                Margin = new Thickness(0, 0, 0, 14)
            };
            var iconRow = new DockPanel();

            var iconBtnStack = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(iconBtnStack, Dock.Right);
            _btnPickIcon = new Button { Content = "Icon…", Style = _flatBtnStyle, Padding = new Thickness(8, 4, 8, 4), FontSize = 11, ToolTip = "Pick a custom .png, .jpg, or .ico icon for this slice" };
            _btnPickIcon.Click += (s, e) => BrowseCustomIcon();
            // The reset button is shown only when the selected slice has a custom icon;
            // RenderInspector sets that on each pass.
            _btnResetIcon = new Button { Content = "↺", Style = _flatBtnStyle, Width = 24, Height = 24, Margin = new Thickness(4, 0, 0, 0), FontSize = 11, ToolTip = "Reset to default icon", Visibility = Visibility.Collapsed };
            // Setting CustomIconPath to an empty string makes BuildSliceVisualIcon skip the custom
            // branch and use its default icon chain on the next render.
            _btnResetIcon.Click += (s, e) => { var sel = SelectedItem(); if (sel != null) { sel.CustomIconPath = ""; RenderAll(); } };
            iconBtnStack.Children.Add(_btnPickIcon);
            iconBtnStack.Children.Add(_btnResetIcon);
            iconRow.Children.Add(iconBtnStack);

            var iconHost = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            _inspIconHost = new Border { Width = 38, Height = 38, CornerRadius = new CornerRadius(8), Background = new SolidColorBrush(Color.FromRgb(22, 26, 34)), BorderBrush = new SolidColorBrush(BorderHairline), BorderThickness = new Thickness(1), Margin = new Thickness(0, 0, 10, 0) };
            iconHost.Children.Add(_inspIconHost);
            iconHost.Children.Add(new TextBlock { Text = "Selected\nPreview", FontSize = 11, Foreground = TextMuted, VerticalAlignment = VerticalAlignment.Center });
            iconRow.Children.Add(iconHost);

            iconPreviewBox.Child = iconRow;
            scroller.Children.Add(iconPreviewBox);

            scroller.Children.Add(MakeLabel("Display Name"));
            _tbLabel = new TextBox { Style = _darkInputStyle, Margin = new Thickness(0, 0, 0, 10) };
            // All three text boxes share OnFieldEdited, which writes their text into the model on
            // every keystroke.
            _tbLabel.TextChanged += OnFieldEdited;
            scroller.Children.Add(_tbLabel);

            scroller.Children.Add(MakeLabel("Subtitle"));
            _tbSubtitle = new TextBox { Style = _darkInputStyle, Margin = new Thickness(0, 0, 0, 12) };
            _tbSubtitle.TextChanged += OnFieldEdited;
            scroller.Children.Add(_tbSubtitle);

            // Shown only for folder slices. Its button opens the selected folder, as a
            // double-click on the slice does.
            _folderSection = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };
            var diveBtn = new Button { Content = "Open Folder Slices  ▸", Style = _flatBtnStyle, Padding = new Thickness(10, 8, 10, 8), FontSize = 12, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6) };
            diveBtn.Click += (s, e) => DiveIntoSelectedFolder();
            _folderSection.Children.Add(diveBtn);
            scroller.Children.Add(_folderSection);

            // Covers every non-folder slice: plain shortcuts, live portals and workflows share one
            // target box, and RenderInspector switches what that box means for each kind.
            _appSection = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };
            _appSection.Children.Add(MakeLabel("Target App / Shortcut"));
            var targetRow = new Grid { Margin = new Thickness(0, 0, 0, 8) };
            targetRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            targetRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6) });
            targetRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _tbTarget = new TextBox { Style = _darkInputStyle };
            _tbTarget.TextChanged += OnFieldEdited;
            Grid.SetColumn(_tbTarget, 0);
            var targetBrowse = new Button { Content = "…", Style = _flatBtnStyle, Width = 32, FontSize = 13, ToolTip = "Browse for .exe, .lnk, or .url" };
            targetBrowse.Click += (s, e) => BrowseSingleTarget();
            Grid.SetColumn(targetBrowse, 2);
            targetRow.Children.Add(_tbTarget);
            targetRow.Children.Add(targetBrowse);
            _appSection.Children.Add(targetRow);

            _btnMoveFolder = new Button { Content = "Move to Another Folder  ▾", Style = _flatBtnStyle, Padding = new Thickness(10, 7, 10, 7), FontSize = 11.5 };
            _btnMoveFolder.Click += (s, e) => ShowMoveToFolderMenu();
            _appSection.Children.Add(_btnMoveFolder);
            scroller.Children.Add(_appSection);

            // The orb settings start hidden and are shown only while _editingOrb is set.
            _orbSettingsSection = new StackPanel { Margin = new Thickness(0, 0, 0, 8), Visibility = Visibility.Collapsed };

            _orbSettingsSection.Children.Add(MakeLabel("Wheel Size"));
            var sizeRow = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            sizeRow.ColumnDefinitions.Add(new ColumnDefinition());
            sizeRow.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(6) });
            sizeRow.ColumnDefinitions.Add(new ColumnDefinition());
            sizeRow.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(6) });
            sizeRow.ColumnDefinitions.Add(new ColumnDefinition());

            _btnSizeSmall = new Button { Content = "Small", Style = _flatBtnStyle, Padding = new Thickness(4, 5, 4, 5), FontSize = 11 };
            // The size buttons store a scale factor and re-render only the inspector, which moves
            // the accent border to the chosen button. The wheel drawn in this window does not read
            // OrbScale.
            _btnSizeSmall.Click += (s, e) => { _config.OrbScale = 0.82; RenderInspector(); };
            _btnSizeMed = new Button { Content = "Normal", Style = _flatBtnStyle, Padding = new Thickness(4, 5, 4, 5), FontSize = 11 };
            _btnSizeMed.Click += (s, e) => { _config.OrbScale = 1.0; RenderInspector(); };
            _btnSizeLarge = new Button { Content = "Large", Style = _flatBtnStyle, Padding = new Thickness(4, 5, 4, 5), FontSize = 11 };
            _btnSizeLarge.Click += (s, e) => { _config.OrbScale = 1.16; RenderInspector(); };
            Grid.SetColumn(_btnSizeSmall, 0);
            Grid.SetColumn(_btnSizeMed, 2);
            Grid.SetColumn(_btnSizeLarge, 4);
            sizeRow.Children.Add(_btnSizeSmall);
            sizeRow.Children.Add(_btnSizeMed);
            sizeRow.Children.Add(_btnSizeLarge);
            _orbSettingsSection.Children.Add(sizeRow);

            _orbSettingsSection.Children.Add(MakeLabel("Custom Accent Color"));
            var accentPanel = new WrapPanel { Margin = new Thickness(0, 0, 0, 8) };
            // The empty entry stands for the theme default accent, shown with a reset glyph and
            // tooltip. The other entries are parsed into swatch colors.
            string[] presets = new[] { "", "#DC2626", "#3B82F6", "#10B981", "#A855F7", "#F59E0B", "#06B6D4", "#EC4899" };
            foreach (var hex in presets)
            {
                var btn = new Button
                {
                    Width = 22, Height = 22, Margin = new Thickness(0, 0, 5, 4),
                    Style = _pillBtnStyle,
                    ToolTip = string.IsNullOrEmpty(hex) ? "Theme Default Accent" : hex,
                    Content = string.IsNullOrEmpty(hex) ? "↺" : "",
                    FontSize = 11,
                    Foreground = TextPrimary,
                    Background = string.IsNullOrEmpty(hex) ? new SolidColorBrush(Color.FromRgb(36, 40, 50)) : new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex))
                };
                // Each button's lambda captures its own hex from the foreach variable, so a click
                // stores the swatch that was pressed. RenderAll then resolves the theme again with
                // that accent.
                btn.Click += (s, e) => { _config.CustomAccentHex = hex; RenderAll(); };
                accentPanel.Children.Add(btn);
            }
            _orbSettingsSection.Children.Add(accentPanel);

            var btnAutoMatch = new Button
            {
                Content = "Auto-Match My Screen Color",
                Style = _flatBtnStyle,
                Padding = new Thickness(8, 6, 8, 6),
                FontSize = 11,
                Margin = new Thickness(0, 0, 0, 10)
            };
            btnAutoMatch.Click += (s, e) => AutoMatchScreenColor();
            _orbSettingsSection.Children.Add(btnAutoMatch);

            _cbAutoFade = MakeDarkCheckBox("Auto-fade orb when idle");
            // Checkbox handlers write straight into _config on click. RenderInspector sets
            // IsChecked from the config, and setting IsChecked in code raises Checked and
            // Unchecked but not Click, so rendering does not feed back into the config.
            _cbAutoFade.Click += (s, e) => _config.AutoFadeOrb = _cbAutoFade.IsChecked == true;
            _cbShowClock = MakeDarkCheckBox("Show live clock on idle orb");
            _cbShowClock.Click += (s, e) => _config.ShowClockOnOrb = _cbShowClock.IsChecked == true;

            var hotkeyRow = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
            _btnRecordHotkey = new Button { Content = "Alt + Space", Style = _flatBtnStyle, Padding = new Thickness(8, 3, 8, 3), FontSize = 11, ToolTip = "Click, then press any key combo to change the global hotkey" };
            // Toggles recording mode; a second click stops recording without changing the stored
            // hotkey.
            _btnRecordHotkey.Click += (s, e) => { _recordingHotkey = !_recordingHotkey; UpdateHotkeyButtonVisual(); };
            DockPanel.SetDock(_btnRecordHotkey, Dock.Right);
            _cbHotkey = MakeDarkCheckBox("Global hotkey");
            _cbHotkey.Margin = new Thickness(0);
            _cbHotkey.VerticalAlignment = VerticalAlignment.Center;
            _cbHotkey.Click += (s, e) => _config.EnableHotkey = _cbHotkey.IsChecked == true;
            hotkeyRow.Children.Add(_btnRecordHotkey);
            hotkeyRow.Children.Add(_cbHotkey);

            _cbSounds = MakeDarkCheckBox("Tactile hover & click sounds");
            _cbSounds.Click += (s, e) => _config.EnableSounds = _cbSounds.IsChecked == true;
            _cbStartup = MakeDarkCheckBox("Start with Windows");
            // Startup is applied to the system at once through SystemActions rather than stored in
            // the config, and it is read back from the system each time the orb settings render.
            _cbStartup.Click += (s, e) => SystemActions.SetStartupEnabled(_cbStartup.IsChecked == true);

            _orbSettingsSection.Children.Add(_cbAutoFade);
            _orbSettingsSection.Children.Add(_cbShowClock);
            _orbSettingsSection.Children.Add(hotkeyRow);
            _orbSettingsSection.Children.Add(_cbSounds);
            _orbSettingsSection.Children.Add(_cbStartup);
            scroller.Children.Add(_orbSettingsSection);

            _positionSection = new StackPanel();
            _positionSection.Children.Add(MakeLabel("Position on Wheel"));
            var posRow = new Grid { Margin = new Thickness(0, 0, 0, 8) };
            posRow.ColumnDefinitions.Add(new ColumnDefinition());
            posRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
            posRow.ColumnDefinitions.Add(new ColumnDefinition());
            var btnLeft = new Button { Content = "↺  Counter-CW", Style = _flatBtnStyle, Padding = new Thickness(6, 7, 6, 7), FontSize = 11.5 };
            // Both rotation buttons swap the selected slice with a neighbor; see RotateSelected.
            btnLeft.Click += (s, e) => RotateSelected(-1);
            var btnRight = new Button { Content = "↻  Clockwise", Style = _flatBtnStyle, Padding = new Thickness(6, 7, 6, 7), FontSize = 11.5 };
            btnRight.Click += (s, e) => RotateSelected(1);
            Grid.SetColumn(btnLeft, 0);
            Grid.SetColumn(btnRight, 2);
            posRow.Children.Add(btnLeft);
            posRow.Children.Add(btnRight);
            _positionSection.Children.Add(posRow);
            scroller.Children.Add(_positionSection);

            // The inspector scrolls vertically with its scroll bar hidden. Horizontal scrolling is
            // disabled, so the content is sized to the sidebar width.
            var scrollViewer = new ScrollViewer { Content = scroller, VerticalScrollBarVisibility = ScrollBarVisibility.Hidden, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
            sidebarRoot.Children.Add(scrollViewer);

            sidebar.Child = sidebarRoot;
            Grid.SetColumn(sidebar, 1);
            main.Children.Add(sidebar);

            border.Child = outer;
            Content = border;

            // This is the first draw. It runs last because RenderAll touches most of the named
            // controls, which all exist by this point.
            RenderAll();
        }

        /// <summary>
        /// Replaces the working config with a clone of a config changed elsewhere while keeping the
        /// user's place. The open folder is found again by matching its label, ignoring case, among
        /// root items, and the selection is clamped to the new list. The orb-editing mode is left
        /// as it was.
        /// </summary>
        public void ReloadExternalConfig(HubConfig updated)
        {
            // The folder is remembered by label because the old WheelItem object does not exist in
            // the new clone.
            string oldFolder = _activeFolder != null ? _activeFolder.Label : null;
            _config = CloneConfig(updated);
            _activeFolder = null;
            if (!string.IsNullOrWhiteSpace(oldFolder))
            {
                foreach (var item in _config.Items)
                {
                    // The first matching root folder wins. If none matches, the view stays on the
                    // main wheel.
                    if (item.IsFolder && oldFolder.Equals(item.Label, StringComparison.OrdinalIgnoreCase))
                    {
                        _activeFolder = item;
                        break;
                    }
                }
            }
            // Example: selection 5 with a new list of 3 items becomes 2; with an empty list it
            // becomes 0.
            if (_selectedIndex >= CurrentList().Count) _selectedIndex = Math.Max(0, CurrentList().Count - 1);
            RenderAll();
        }

        /// <summary>
        /// Returns the items of the level being viewed: the root list, or the open folder's
        /// children. A folder with null Children gets an empty list assigned, so callers can always
        /// add to the returned list and have the addition kept in the model.
        /// </summary>
        private List<WheelItem> CurrentList()
        {
            if (_activeFolder == null) return _config.Items;
            return _activeFolder.Children ?? (_activeFolder.Children = new List<WheelItem>());
        }

        /// <summary>
        /// Returns the selected slice, or null for an empty level. An out-of-range index is reset
        /// to 0 as a side effect rather than clamped to the end.
        /// </summary>
        private WheelItem SelectedItem()
        {
            var list = CurrentList();
            if (list.Count == 0) return null;
            if (_selectedIndex >= list.Count || _selectedIndex < 0) _selectedIndex = 0;
            return list[_selectedIndex];
        }

        /// <summary>
        /// Full redraw from state. The profiles are first brought in line with the root config
        /// (EnsureProfilesSynced when none exist, otherwise SyncActiveProfileFromRoot). The theme
        /// is then resolved again, so the brand dot, the Apply button, the dropdown captions and
        /// everything drawn after them use the current accent.
        /// </summary>
        private void RenderAll()
        {
            if (_config.Profiles == null || _config.Profiles.Count == 0)
                _config.EnsureProfilesSynced();
            else
                _config.SyncActiveProfileFromRoot();

            _theme = ThemeManager.Get(_config.Theme, _config.CustomAccentHex);
            _brandDot.Fill = new SolidColorBrush(_theme.AccentColor);
            _btnApply.Background = new SolidColorBrush(_theme.AccentColor);
            _btnApply.BorderBrush = new SolidColorBrush(_theme.AccentColor);
            _btnProfileDropdown.Content = "Profile: " + (_config.ActiveProfile ?? "Main") + "  ▾";
            _btnThemeDropdown.Content = "Theme: " + _theme.Name + "  ▾";
            // Breadcrumbs, canvas, then inspector. The inspector reads the selection after the
            // canvas pass has synced the page to it.
            RenderBreadcrumbs();
            RenderWheelCanvas();
            RenderInspector();
        }

        // ==================== PROFILE DROPDOWN ====================
        private void ShowProfileDropdown()
        {
            // Builds the profile menu fresh on each open. It has one checkable entry per profile
            // with the active one checked, a custom-name entry, create entries for preset names
            // not yet used, and a delete entry when more than one profile exists.
            var menu = ThemeManager.CreateDarkContextMenu();

            foreach (var prof in _config.Profiles)
            {
                // The name is copied into a local so each menu item's lambda captures its own
                // profile name.
                string pName = prof.Name;
                var mi = new MenuItem { Header = pName, IsCheckable = true, IsChecked = pName.Equals(_config.ActiveProfile, StringComparison.OrdinalIgnoreCase) };
                mi.Click += (s, e) => {
                    // Switching resets all navigation state, because folders and indices refer to
                    // the old profile's items. It then saves to disk and notifies the callback at
                    // once rather than waiting for Apply Live.
                    _config.SwitchProfile(pName);
                    _activeFolder = null;
                    _selectedIndex = 0;
                    _currentPage = 0;
                    _editingOrb = false;
                    RenderAll();
                    ConfigManager.Save(_config);
                    if (_onSave != null) _onSave(CloneConfig(_config));
                };
                menu.Items.Add(mi);
            }

            menu.Items.Add(ThemeManager.CreateDarkSeparator());
            var newCustom = new MenuItem { Header = "+ New Custom Profile..." };
            newCustom.Click += (s, e) => {
                string name = PromptForProfileName();
                if (!string.IsNullOrWhiteSpace(name))
                    CreateAndSwitchProfile(name.Trim());
            };
            menu.Items.Add(newCustom);

            // Preset entries appear only for names that no profile has yet, compared ignoring
            // case.
            var presetNames = new[] { "Gaming", "Work", "Creative" };
            foreach (var pName in presetNames)
            {
                bool exists = false;
                foreach (var prof in _config.Profiles)
                    if (prof.Name.Equals(pName, StringComparison.OrdinalIgnoreCase)) { exists = true; break; }

                if (!exists)
                {
                    var mi = new MenuItem { Header = "+ Create \"" + pName + "\" Profile" };
                    mi.Click += (s, e) => CreateAndSwitchProfile(pName);
                    menu.Items.Add(mi);
                }
            }

            // The last remaining profile cannot be deleted. The entry is hidden when only one
            // exists, and the click checks the count again.
            if (_config.Profiles.Count > 1)
            {
                menu.Items.Add(ThemeManager.CreateDarkSeparator());
                var delCurrent = new MenuItem { Header = "Delete Current Profile" };
                delCurrent.Click += (s, e) => {
                    var prof = _config.GetActiveProfile();
                    if (prof != null && _config.Profiles.Count > 1)
                    {
                        // The editor switches away before removing. If the active profile is first
                        // in the list the target is index 1, otherwise index 0. With profiles A,
                        // B, C and B active, the switch goes to A and then B is removed.
                        _config.SwitchProfile(_config.Profiles[_config.Profiles[0] == prof ? 1 : 0].Name);
                        _config.Profiles.Remove(prof);
                        _activeFolder = null;
                        _selectedIndex = 0;
                        RenderAll();
                        ConfigManager.Save(_config);
                        if (_onSave != null) _onSave(CloneConfig(_config));
                    }
                };
                menu.Items.Add(delCurrent);
            }

            menu.PlacementTarget = _btnProfileDropdown;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Creates a profile with the given name and makes it active, or, if a profile with that
        /// name already exists (ignoring case), just switches to it. Either way navigation resets,
        /// and the config is saved and passed to onSave at once.
        /// </summary>
        private void CreateAndSwitchProfile(string name)
        {
            foreach (var prof in _config.Profiles)
            {
                if (prof.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    // The stored profile name is used, so the existing casing wins over the typed
                    // one.
                    _config.SwitchProfile(prof.Name);
                    _activeFolder = null;
                    _selectedIndex = 0;
                    _editingOrb = false;
                    RenderAll();
                    ConfigManager.Save(_config);
                    if (_onSave != null) _onSave(CloneConfig(_config));
                    return;
                }
            }

            // Runs before the new profile is added and SwitchProfile is called; RenderAll and the
            // export path make the same call before they read profiles.
            _config.SyncActiveProfileFromRoot();

            // A new profile inherits the current theme and accent. It starts with a single slice
            // whose Target is the "__OPEN_EDITOR__" marker, so the new wheel is not empty.
            var newProf = new HubProfile
            {
                Name = name,
                Theme = _config.Theme,
                CustomAccentHex = _config.CustomAccentHex,
                Items = new List<WheelItem>
                {
                    new WheelItem { Label = "Settings", Subtitle = "Edit Hub", Target = "__OPEN_EDITOR__" }
                }
            };
            _config.Profiles.Add(newProf);
            _config.SwitchProfile(name);
            _activeFolder = null;
            _selectedIndex = 0;
            _editingOrb = false;
            RenderAll();
            ConfigManager.Save(_config);
            if (_onSave != null) _onSave(CloneConfig(_config));
        }

        /// <summary>
        /// Shows a small modal name prompt styled like this window. It returns the typed text, or
        /// null when closed by Cancel or Escape. Enter and Create both return the raw text, which
        /// may be blank; the caller trims it and rejects whitespace.
        /// </summary>
        private string PromptForProfileName()
        {
            string result = null;
            var dlg = new Window
            {
                Title = "New Profile", Width = 380, SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this,
                WindowStyle = WindowStyle.None, AllowsTransparency = true,
                Background = Brushes.Transparent, ResizeMode = ResizeMode.NoResize,
                FontFamily = new FontFamily("Segoe UI")
            };

            var tb = new TextBox { Style = _darkInputStyle, Margin = new Thickness(0, 8, 0, 12) };
            var btnCancel = new Button { Content = "Cancel", Style = _flatBtnStyle, Padding = new Thickness(12, 6, 12, 6), FontSize = 11.5, Margin = new Thickness(0, 0, 6, 0) };
            var btnOk = new Button { Content = "Create", Style = _primaryBtnStyle, Padding = new Thickness(14, 6, 14, 6), FontSize = 11.5, FontWeight = FontWeights.SemiBold };

            btnCancel.Click += (s, e) => dlg.Close();
            btnOk.Click += (s, e) => { result = tb.Text; dlg.Close(); };
            // Enter works like the Create button and Escape like Cancel, so the prompt can be used
            // from the keyboard alone.
            tb.KeyDown += (s, e) => { if (e.Key == Key.Return) { result = tb.Text; dlg.Close(); } else if (e.Key == Key.Escape) { dlg.Close(); } };

            var footer = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            footer.Children.Add(btnCancel);
            footer.Children.Add(btnOk);

            var stack = new StackPanel { Margin = new Thickness(18) };
            stack.Children.Add(new TextBlock { Text = "Create New Profile", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = TextPrimary });
            stack.Children.Add(new TextBlock { Text = "Name your wheel (e.g., Streaming, School, Music):", FontSize = 11.5, Foreground = TextMuted, Margin = new Thickness(0, 2, 0, 0) });
            stack.Children.Add(tb);
            stack.Children.Add(footer);

            dlg.Content = new Border
            {
                Margin = new Thickness(10), CornerRadius = new CornerRadius(12),
                Background = new SolidColorBrush(BgChrome),
                BorderBrush = new SolidColorBrush(Color.FromArgb(48, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 20, ShadowDepth = 6, Opacity = 0.65 },
                Child = stack
            };
            // The text box is focused once the window has loaded, so typing starts at once.
            dlg.Loaded += (s, e) => tb.Focus();
            // ShowDialog blocks until the prompt closes, so result holds its final value when
            // returned.
            dlg.ShowDialog();
            return result;
        }

        /// <summary>
        /// Stores the chosen file path as the selected slice's custom icon and redraws. Cancelling
        /// the dialog leaves the slice unchanged, and nothing happens on an empty level.
        /// </summary>
        private void BrowseCustomIcon()
        {
            var sel = SelectedItem();
            if (sel == null) return;
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Select Custom Icon (.png, .jpg, .ico, .exe)",
                Filter = "Images & Icons (*.png;*.ico;*.jpg;*.jpeg;*.exe)|*.png;*.ico;*.jpg;*.jpeg;*.exe|All Files (*.*)|*.*"
            };
            if (dialog.ShowDialog(this) == true)
            {
                sel.CustomIconPath = dialog.FileName;
                RenderAll();
            }
        }

        // ==================== TOOLS DROPDOWN ====================
        private void ShowToolsDropdown()
        {
            // Tools menu, rebuilt on each open.
            var menu = ThemeManager.CreateDarkContextMenu();

            // The desktop-icons entry is labeled from the visibility at the moment the menu opens.
            // The toggle does not change any editor state.
            bool areVisible = DesktopHelper.AreDesktopIconsVisible();
            var toggleIcons = new MenuItem { Header = areVisible ? "Hide Desktop Icons" : "Show Desktop Icons" };
            toggleIcons.Click += (s, e) => DesktopHelper.ToggleDesktopIcons();
            menu.Items.Add(toggleIcons);

            var autoImport = new MenuItem { Header = "Auto-Import Desktop Shortcuts" };
            autoImport.Click += (s, e) => DoAutoImport();
            menu.Items.Add(autoImport);

            var cleanShortcuts = new MenuItem { Header = "Clean Missing Shortcuts" };
            cleanShortcuts.Click += (s, e) => {
                // CleanMissingShortcuts works on the editor's copy and returns how many entries it
                // removed. The result is redrawn but not saved here.
                int removed = ConfigManager.CleanMissingShortcuts(_config);
                RenderAll();
                MessageBox.Show(removed > 0 ? "Removed " + removed + " broken shortcut(s)." : "All shortcuts are valid — nothing to clean!",
                                "Clean Missing Shortcuts", MessageBoxButton.OK, MessageBoxImage.Information);
            };
            menu.Items.Add(cleanShortcuts);

            menu.Items.Add(ThemeManager.CreateDarkSeparator());

            var exportJson = new MenuItem { Header = "Export Setup & Theme (.json)..." };
            exportJson.Click += (s, e) => {
                var dialogSave = new Microsoft.Win32.SaveFileDialog { Title = "Export DialDock Setup", Filter = "JSON Config (*.json)|*.json", FileName = "dialdock-backup.json" };
                if (dialogSave.ShowDialog(this) == true) { 
                    // Export runs SyncActiveProfileFromRoot first, as RenderAll does, then writes
                    // the working config only to the chosen path; the normally saved config is not
                    // touched.
                    _config.SyncActiveProfileFromRoot(); 
                    ConfigManager.SaveToFile(_config, dialogSave.FileName); 
                    MessageBox.Show("Exported setup successfully!", "Radial Studio", MessageBoxButton.OK, MessageBoxImage.Information); 
                }
            };
            menu.Items.Add(exportJson);

            var importJson = new MenuItem { Header = "Import Setup & Theme (.json)..." };
            importJson.Click += (s, e) => {
                var dialogLoad = new Microsoft.Win32.OpenFileDialog { Title = "Import Radial Hub Setup", Filter = "JSON Config (*.json)|*.json" };
                if (dialogLoad.ShowDialog(this) == true) {
                    try { 
                        var loaded = ConfigManager.LoadFromFile(dialogLoad.FileName); 
                        // An import applies only if the file loaded and has a root item list;
                        // otherwise nothing changes and no message is shown. Exceptions from
                        // loading are caught and reported in a warning box.
                        if (loaded != null && loaded.Items != null) { 
                            _config.Theme = loaded.Theme; 
                            _config.CustomAccentHex = loaded.CustomAccentHex; 
                            // Profiles and items are taken from the loaded object as they are.
                            // Only theme, accent, profiles, active profile and items are replaced;
                            // hotkey, sounds and other root settings keep their values. Nothing is
                            // saved until a later save.
                            _config.Profiles = loaded.Profiles;
                            _config.ActiveProfile = loaded.ActiveProfile;
                            _config.Items = loaded.Items;
                            _activeFolder = null;
                            _selectedIndex = 0;
                            RenderAll(); 
                        } 
                    }
                    catch (Exception ex) { MessageBox.Show("Could not import file:\n" + ex.Message, "Radial Studio", MessageBoxButton.OK, MessageBoxImage.Warning); }
                }
            };
            menu.Items.Add(importJson);

            menu.Items.Add(ThemeManager.CreateDarkSeparator());
            // The caption shows the running version with three components (major.minor.build).
            var checkUpdate = new MenuItem { Header = "Check for Updates (v" + Updater.CurrentVersion.ToString(3) + ")" };
            checkUpdate.Click += (s, e) => Updater.CheckInBackground(null, true);
            menu.Items.Add(checkUpdate);

            menu.PlacementTarget = _btnToolsDropdown;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Lists every theme with the current one checked, followed by the screen-color auto-match
        /// entry.
        /// </summary>
        private void ShowThemeDropdown()
        {
            var menu = ThemeManager.CreateDarkContextMenu();
            foreach (var theme in ThemeManager.All)
            {
                bool isCur = theme.Id.Equals(_theme.Id, StringComparison.OrdinalIgnoreCase);
                var mi = new MenuItem { Header = theme.Name, IsCheckable = true, IsChecked = isCur };
                // Picking a theme sets its id and empties the custom accent, then RenderAll
                // resolves the theme again.
                mi.Click += (s, e) => { _config.Theme = theme.Id; _config.CustomAccentHex = ""; RenderAll(); };
                menu.Items.Add(mi);
            }
            menu.Items.Add(ThemeManager.CreateDarkSeparator());
            var autoMatchMi = new MenuItem { Header = "✦ Auto-Match My Screen Color" };
            autoMatchMi.Click += (s, e) => AutoMatchScreenColor();
            menu.Items.Add(autoMatchMi);
            menu.PlacementTarget = _btnThemeDropdown;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Samples the screen within this window's bounds for an accent and stores it as the custom
        /// accent hex.
        /// </summary>
        private void AutoMatchScreenColor()
        {
            // Before layout, ActualWidth and ActualHeight are 0, so the requested Width and Height
            // are used instead.
            var rect = new System.Windows.Rect(this.Left, this.Top, this.ActualWidth > 0 ? this.ActualWidth : this.Width, this.ActualHeight > 0 ? this.ActualHeight : this.Height);
            string hex = ThemeManager.SampleScreenAccentHex(rect);
            _config.CustomAccentHex = hex;
            RenderAll();
        }

        /// <summary>
        /// Menu of extra slice kinds, opened upward from the toolbar: a Downloads portal, a portal
        /// for any folder, a multi-app workflow, and one entry per built-in system action. Each
        /// adds its slice to the current level and selects it.
        /// </summary>
        private void ShowAddActionMenu()
        {
            var menu = ThemeManager.CreateDarkContextMenu();

            // Pre-made Live Portal option for Downloads folder
            var downloadsPortalMi = new MenuItem { Header = "📂  Live Portal: Downloads" };
            downloadsPortalMi.Click += (s, e) => {
                // The Downloads path is built as the user profile folder plus "Downloads", not
                // looked up as a known folder.
                string downloadsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                AddPortalSlice("Downloads", downloadsPath);
            };
            menu.Items.Add(downloadsPortalMi);

            var customPortalMi = new MenuItem { Header = "📂  Live Portal: Pick Any Folder..." };
            customPortalMi.Click += (s, e) => {
                using (var fb = new Forms.FolderBrowserDialog { Description = "Pick a folder to mirror live on your wheel" })
                {
                    if (fb.ShowDialog() == Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(fb.SelectedPath))
                    {
                        // TrimEnd removes a trailing backslash so GetFileName returns the last
                        // folder name. For a drive root such as D:\ that gives an empty name,
                        // which falls back to "Folder".
                        string folderName = System.IO.Path.GetFileName(fb.SelectedPath.TrimEnd('\\'));
                        if (string.IsNullOrWhiteSpace(folderName)) folderName = "Folder";
                        AddPortalSlice(folderName, fb.SelectedPath);
                    }
                }
            };
            menu.Items.Add(customPortalMi);

            var multiAppMi = new MenuItem { Header = "⚡  Multi-App Workflow (Pick 2+ Apps)..." };
            multiAppMi.Click += (s, e) => {
                // DereferenceLinks = false keeps .lnk paths as the shortcut file itself rather
                // than its target.
                var dialog = new Microsoft.Win32.OpenFileDialog { Title = "Select 2 or more Apps/Shortcuts to launch together", Filter = "Apps & Shortcuts (*.exe;*.lnk;*.url;*.bat)|*.exe;*.lnk;*.url;*.bat|All Files (*.*)|*.*", Multiselect = true, DereferenceLinks = false };
                if (dialog.ShowDialog(this) == true && dialog.FileNames.Length > 0)
                {
                    var list = CurrentList();
                    // A workflow has an empty Target and keeps every chosen path in LaunchTargets;
                    // its subtitle records how many there are.
                    list.Add(new WheelItem { 
                        Label = "Workflow", 
                        Subtitle = dialog.FileNames.Length + " apps", 
                        Target = "", 
                        LaunchTargets = new List<string>(dialog.FileNames) 
                    });
                    _editingOrb = false;
                    _selectedIndex = list.Count - 1;
                    RenderAll();
                    // The label is focused and fully selected, so a name can be typed over
                    // "Workflow" straight away.
                    _tbLabel.Focus();
                    _tbLabel.SelectAll();
                }
            };
            menu.Items.Add(multiAppMi);

            menu.Items.Add(ThemeManager.CreateDarkSeparator());

            // Each catalog entry becomes a menu item that adds a slice copying the action's label,
            // subtitle and target. The glyph is not stored, because BuildSliceVisualIcon looks the
            // action up by Target when drawing.
            foreach (var def in SystemActions.Catalog)
            {
                var mi = new MenuItem { Header = def.Glyph + "  " + def.Label };
                mi.Click += (s, e) => { var list = CurrentList(); list.Add(new WheelItem { Label = def.Label, Subtitle = def.Subtitle, Target = def.Target }); _editingOrb = false; _selectedIndex = list.Count - 1; RenderAll(); };
                menu.Items.Add(mi);
            }
            menu.PlacementTarget = _btnAddAction;
            // The menu opens above the button because the toolbar sits at the bottom of the
            // canvas.
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Adds a live-portal slice with an empty Target, the folder path in PortalPath and a label
        /// shortened to fit a slice, then selects it.
        /// </summary>
        private void AddPortalSlice(string name, string folderPath)
        {
            var list = CurrentList();
            // Names longer than 13 characters keep their first 12 plus an ellipsis:
            // "ProjectArchives" (15) becomes "ProjectArchi…". A name of exactly 13 characters is
            // kept whole.
            var shortName = name.Length > 13 ? name.Substring(0, 12).TrimEnd() + "…" : name;
            list.Add(new WheelItem { 
                Label = shortName, 
                Subtitle = "Live Portal", 
                Target = "", 
                PortalPath = folderPath 
            });
            _editingOrb = false;
            _selectedIndex = list.Count - 1;
            RenderAll();
        }

        /// <summary>
        /// Rebuilds the title-bar trail: a "Main Wheel" button, bold at the root, plus a separator
        /// and the folder name when inside a folder.
        /// </summary>
        private void RenderBreadcrumbs()
        {
            _breadcrumbPanel.Children.Clear();
            var rootBtn = new Button { Content = "Main Wheel", Style = _pillBtnStyle, Padding = new Thickness(6, 2, 6, 2), FontSize = 12.0, FontWeight = _activeFolder == null ? FontWeights.SemiBold : FontWeights.Normal, Foreground = _activeFolder == null ? TextPrimary : TextMuted };
            rootBtn.Click += (s, e) => GoUpLevel();
            _breadcrumbPanel.Children.Add(rootBtn);
            if (_activeFolder != null)
            {
                _breadcrumbPanel.Children.Add(new TextBlock { Text = "›", Foreground = TextMuted, Margin = new Thickness(4, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center });
                _breadcrumbPanel.Children.Add(new TextBlock { Text = _activeFolder.Label ?? "Folder", FontSize = 12.0, FontWeight = FontWeights.SemiBold, Foreground = TextPrimary, VerticalAlignment = VerticalAlignment.Center });
            }
            // The new-folder button is hidden inside a folder, matching AddNewFolderSlice, which
            // only adds at the root.
            _btnAddFolder.Visibility = _activeFolder == null ? Visibility.Visible : Visibility.Collapsed;
        }

        // ==================== PAGE LOGIC ====================
        private int GetStudioTotalPages()
        {
            // Number of pages for the level currently viewed.
            return CountPages(CurrentList().Count);
        }

        /// <summary>
        /// Page count for a list size: up to 8 items fit on one page, and beyond that it is
        /// ceil(total / 7). For example, 0 or 8 give 1, 9 gives 2, 14 gives 2 and 15 gives 3.
        /// </summary>
        internal static int CountPages(int total)
        {
            if (total <= StudioMaxDirect) return 1;
            return (int)Math.Ceiling(total / (double)StudioItemsPerPage);
        }

        /// <summary>
        /// Moves by delta pages with wrap-around and selects the first item of the new page. Adding
        /// totalPages before the modulo keeps the result non-negative: with 3 pages, page 0 and
        /// delta -1 give (0 - 1 + 3) % 3 = 2, and the selection becomes 2 * 7 = 14.
        /// </summary>
        private void StepStudioPage(int delta)
        {
            int totalPages = GetStudioTotalPages();
            if (totalPages <= 1) return;
            _currentPage = (_currentPage + delta + totalPages) % totalPages;
            _selectedIndex = _currentPage * StudioItemsPerPage;
            RenderAll();
        }

        /// <summary>
        /// Derives the page from the selection, so selecting an item always shows the page that
        /// holds it. With 15 items (3 pages), selection 8 maps to page 8 / 7 = 1; the Min guard
        /// keeps a large stale index on the last page.
        /// </summary>
        private void SyncPageToSelection()
        {
            int totalPages = GetStudioTotalPages();
            if (totalPages <= 1) { _currentPage = 0; return; }
            if (_selectedIndex < 0) _selectedIndex = 0;
            _currentPage = Math.Min(totalPages - 1, _selectedIndex / StudioItemsPerPage);
        }

        /// <summary>
        /// Redraws the wheel: clears the canvas, syncs the page, updates the page controls and the
        /// hub's look and text, draws the ring, then adds one slice per display slot. Text edits
        /// and rotation call it alone so the inspector is not rebuilt during an edit.
        /// </summary>
        private void RenderWheelCanvas()
        {
            _wheelCanvas.Children.Clear();
            var list = CurrentList();
            int totalPages = GetStudioTotalPages();
            // Must run before BuildDisplaySlots, so the slots come from the page that contains the
            // selection.
            SyncPageToSelection();

            _pageControls.Visibility = totalPages > 1 ? Visibility.Visible : Visibility.Collapsed;
            // The page label and the hub subtitle both show the page 1-based, as in "Page 2 / 3".
            if (totalPages > 1) _pageLabel.Text = $"Page {_currentPage + 1} / {totalPages}";

            var displaySlots = BuildDisplaySlots(list, _currentPage);

            int slotCount = displaySlots.Count;
            double outerR = BaseOuterR;

            _hubCircle.Fill = ThemeManager.CreateHubBrush(_theme);
            // While the hub's settings are being edited, it is outlined with the hover stroke and
            // a thicker line to mark it as the selected element.
            _hubCircle.Stroke = new SolidColorBrush(_editingOrb ? _theme.WedgeHoverStroke : _theme.HubBorderColor);
            _hubCircle.StrokeThickness = _editingOrb ? 2.8 : 2.2;

            string t = !string.IsNullOrWhiteSpace(_config.HubTitle) ? _config.HubTitle : _theme.DefaultHubLabel;
            string sub = _config.HubSubtitle ?? "OPEN";
            _hubTitle.Text = _activeFolder != null ? "← BACK" : t;
            // Hub subtitle priority: the page indicator when paged, otherwise the open folder's
            // name, otherwise the configured subtitle.
            _hubSub.Text = totalPages > 1 ? $"Page {_currentPage + 1}/{totalPages}" : (_activeFolder != null ? (_activeFolder.Label ?? "Folder") : sub);

            DrawWheelRing(_wheelCanvas, _theme, outerR);

            // An empty level still shows the ring and hub, just without slices.
            if (slotCount == 0) return;

            for (int i = 0; i < slotCount; i++)
            {
                int realIdx = displaySlots[i].Key;
                WheelItem item = displaySlots[i].Value;
                bool isNextBtn = (realIdx == -1);
                // The next-page slot is never drawn as selected, and in orb mode no slice is.
                bool isSelected = !_editingOrb && !isNextBtn && (realIdx == _selectedIndex);

                System.Windows.Shapes.Path path;
                var slice = BuildSlice(_theme, item, i, slotCount, outerR, isSelected, isNextBtn, out path);

                // Each lambda captures this iteration's realIdx, item and isNextBtn. The next slot
                // only turns the page. Any other click selects the slice by its absolute index,
                // and a double-click on a folder also opens it at its first item and page 0.
                path.MouseLeftButtonDown += (s, e) => {
                    if (isNextBtn) { StepStudioPage(1); e.Handled = true; return; }
                    _editingOrb = false;
                    _selectedIndex = realIdx;
                    if (e.ClickCount == 2 && item.IsFolder) { _activeFolder = item; _selectedIndex = 0; _currentPage = 0; }
                    RenderAll();
                    e.Handled = true;
                };

                _wheelCanvas.Children.Add(slice);
            }
        }

        /// <summary>
        /// Pairs each slot on a page with its absolute index in the list. An unpaged list returns
        /// every item. A paged list returns up to 7 items starting at page * 7, plus a synthetic
        /// slot with index -1 labelled "Next ▸", or "Page 1 ↺" on the last page. With 9 items, page
        /// 1 gives indices 7 and 8 plus that slot.
        /// </summary>
        internal static List<KeyValuePair<int, WheelItem>> BuildDisplaySlots(List<WheelItem> list, int page)
        {
            int totalCount = list.Count;
            int totalPages = CountPages(totalCount);
            var displaySlots = new List<KeyValuePair<int, WheelItem>>();
            if (totalPages <= 1)
            {
                for (int i = 0; i < totalCount; i++) displaySlots.Add(new KeyValuePair<int, WheelItem>(i, list[i]));
            }
            else
            {
                int start = page * StudioItemsPerPage;
                int count = Math.Min(StudioItemsPerPage, totalCount - start);
                for (int i = 0; i < count; i++) displaySlots.Add(new KeyValuePair<int, WheelItem>(start + i, list[start + i]));
                // The synthetic slot is a new WheelItem that is not stored in the list. It carries
                // the "__NEXT_PAGE__" target marker and a "page/total" subtitle.
                displaySlots.Add(new KeyValuePair<int, WheelItem>(-1, new WheelItem { Label = (page + 1 < totalPages) ? "Next ▸" : "Page 1 ↺", Subtitle = $"{page + 1}/{totalPages}", Target = "__NEXT_PAGE__" }));
            }
            return displaySlots;
        }

        /// <summary>
        /// Draws the ring just outside the slices at outerR + 5: at the base radius that is 149, or
        /// 298 across, placed at 46,46. For themes with tach ticks it also draws 60 ticks, one
        /// every 6 degrees.
        /// </summary>
        internal static void DrawWheelRing(Canvas canvas, WheelTheme theme, double outerR)
        {
            var outerRing = new Ellipse { Width = (outerR + 5) * 2, Height = (outerR + 5) * 2, Stroke = new SolidColorBrush(theme.OuterRingColor), StrokeThickness = theme.DashedOuterRing ? 1.3 : 1.0, IsHitTestVisible = false };
            // Dashed themes also get a slightly thicker stroke.
            if (theme.DashedOuterRing) outerRing.StrokeDashArray = new DoubleCollection { 6, 4 };
            Canvas.SetLeft(outerRing, WheelCenter - (outerR + 5));
            Canvas.SetTop(outerRing, WheelCenter - (outerR + 5));
            canvas.Children.Add(outerRing);

            if (theme.ShowTachTicks)
            {
                for (int d = 0; d < 360; d += 6)
                {
                    bool major = d % 30 == 0;
                    // Every fifth tick (each 30 degrees) is a long, bright major tick. The ticks
                    // from 36 to 90 degrees, ten in all, use the accent color whether major or
                    // minor, because the accent check comes first.
                    bool rpm = d >= 35 && d <= 95;
                    var p1 = Polar(WheelCenter, WheelCenter, outerR + 5, d);
                    var p2 = Polar(WheelCenter, WheelCenter, outerR + (major ? 12 : 9), d);
                    canvas.Children.Add(new Line { X1 = p1.X, Y1 = p1.Y, X2 = p2.X, Y2 = p2.Y, Stroke = new SolidColorBrush(rpm ? theme.AccentColor : (major ? Color.FromRgb(248, 250, 252) : Color.FromArgb(100, 255, 255, 255))), StrokeThickness = major ? 1.8 : 1.0, IsHitTestVisible = false });
                }
            }
        }

        /// <summary>
        /// Builds one slice as its own 390-square canvas layered over the wheel. It holds a
        /// hit-testable path for the wedge and a clipped, non-hit-testable canvas with the icon and
        /// text. The wedge path is also returned through path, so the caller can attach click
        /// handlers.
        /// </summary>
        internal static Canvas BuildSlice(WheelTheme theme, WheelItem item, int i, int slotCount, double outerR, bool isSelected, bool isNextBtn, out System.Windows.Shapes.Path path)
        {
            double sweep = 360.0 / slotCount;
            // Gap in degrees between neighboring slices; a lone slice gets an almost closed ring.
            double gap = slotCount == 1 ? 0.2 : 2.6;

            // Slot i spans i*sweep to (i+1)*sweep, shrunk by half the gap at each end. With 8
            // slots the sweep is 45, and slot 0 covers 1.3 to 43.7 degrees, centered on 22.5.
            double a1 = i * sweep + gap / 2, a2 = (i + 1) * sweep - gap / 2, mid = (a1 + a2) / 2.0;
            var slice = new Canvas { Width = WheelCanvasSize, Height = WheelCanvasSize, RenderTransformOrigin = new Point(0.5, 0.5) };
            // Scaling about the canvas center, which is also the wheel center, pushes a selected
            // slice slightly outward rather than sideways.
            if (isSelected) slice.RenderTransform = new ScaleTransform(1.036, 1.036);

            var shape = DonutSlice(WheelCenter, WheelCenter, InnerR, outerR, a1, a2);
            path = new System.Windows.Shapes.Path { Data = shape, Fill = ThemeManager.CreateWedgeBrush(theme, isSelected), Stroke = new SolidColorBrush(isSelected ? theme.WedgeHoverStroke : theme.WedgeStroke), StrokeThickness = isSelected ? 1.9 : (theme.IsLiquidGlass ? 1.4 : 1.2), Cursor = Cursors.Hand };

            // Content sits 56% of the way from the inner to the outer radius: 50 + 94 * 0.56 =
            // 102.64 at the base radius.
            double rContent = InnerR + (outerR - InnerR) * 0.56;
            // The available width is the chord across the slice's sweep at 13 inside the content
            // radius. For 8 slots that is 2 * 89.64 * sin(22.5°) ≈ 68.6; minus 12 gives about
            // 56.6, inside the 44 to 78 clamp. With one or two slots the width is set to 96 before
            // clamping, so it ends up as 78.
            double chord = 2 * (rContent - 13) * Math.Sin((sweep * Math.PI / 180.0) / 2.0);
            double wrapW = Math.Max(44.0, Math.Min(78.0, slotCount <= 2 ? 96.0 : chord - 12));

            Point center = Polar(WheelCenter, WheelCenter, rContent, mid);
            var contentStack = new StackPanel { Width = wrapW, MaxWidth = wrapW, HorizontalAlignment = HorizontalAlignment.Center, IsHitTestVisible = false };

            // The next-page slot gets no icon. Compact icons are used once seven or more slots
            // share the ring.
            UIElement visualIcon = isNextBtn ? null : BuildSliceVisualIcon(item, slotCount >= 7);
            if (visualIcon != null) contentStack.Children.Add(visualIcon);

            contentStack.Children.Add(new TextBlock
            {
                Text = string.IsNullOrWhiteSpace(item.Label) ? "Untitled" : item.Label,
                Foreground = new SolidColorBrush(isSelected ? theme.HoverTitleColor : theme.TitleColor),
                FontSize = slotCount >= 7 ? 9.5 : 11,
                FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = wrapW,
                Margin = new Thickness(0, (visualIcon != null ? 2 : 0), 0, 0)
            });
            // A second line is added for folders, showing ▸ and the child count, and for any slice
            // without an icon, showing its subtitle or "App".
            if (item.IsFolder || visualIcon == null) contentStack.Children.Add(new TextBlock { Text = item.IsFolder ? ("▸ " + (item.Children != null ? item.Children.Count : 0)) : (item.Subtitle ?? "App"), Foreground = new SolidColorBrush(isSelected ? theme.HoverSubColor : theme.SubColor), FontSize = 9, TextAlignment = TextAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = wrapW });

            // Measuring first gives the stack's height, so it can be centered vertically on the
            // content point as well as horizontally.
            contentStack.Measure(new Size(wrapW, double.PositiveInfinity));
            Canvas.SetLeft(contentStack, center.X - wrapW / 2.0);
            Canvas.SetTop(contentStack, center.Y - contentStack.DesiredSize.Height / 2.0);

            // Clipping the content to the wedge geometry keeps long labels out of neighboring
            // slices. The layer is not hit-testable, so clicks fall through to the path beneath.
            var clipped = new Canvas { Width = WheelCanvasSize, Height = WheelCanvasSize, Clip = shape, IsHitTestVisible = false };
            clipped.Children.Add(contentStack);

            slice.Children.Add(path);
            slice.Children.Add(clipped);
            return slice;
        }

        /// <summary>
        /// Fills the sidebar for one of three states: orb settings, an empty level, or a selected
        /// slice whose kind decides the visible sections and what the target box holds. All writes
        /// happen while _updatingFields is set, so TextChanged events do not reach the model.
        /// </summary>
        private void RenderInspector()
        {
            _updatingFields = true;

            if (_editingOrb)
            {
                _inspBadge.Text = "Orb & Settings";
                _inspIconHost.Child = new Ellipse {
                    Width = 22, Height = 22,
                    Fill = new RadialGradientBrush(_theme.HubInnerColor, _theme.HubOuterColor),
                    Stroke = new SolidColorBrush(_theme.HubBorderColor),
                    StrokeThickness = 2.0
                };
                _tbLabel.IsEnabled = _tbSubtitle.IsEnabled = true;
                _tbLabel.Text = !string.IsNullOrWhiteSpace(_config.HubTitle) ? _config.HubTitle : _theme.DefaultHubLabel;
                _tbSubtitle.Text = _config.HubSubtitle ?? "OPEN";
                _folderSection.Visibility = Visibility.Collapsed;
                _appSection.Visibility = Visibility.Collapsed;
                _positionSection.Visibility = Visibility.Collapsed;
                _orbSettingsSection.Visibility = Visibility.Visible;
                _btnDelete.Visibility = Visibility.Collapsed;

                // Scales of 0.4 or below count as unset and show as Normal. The bands are: below
                // 0.9 Small, 0.9 to 1.08 Normal, above 1.08 Large, so the stored 0.82, 1.0 and
                // 1.16 each light up one button.
                double curScale = _config.OrbScale > 0.4 ? _config.OrbScale : 1.0;
                _btnSizeSmall.BorderBrush = curScale < 0.9 ? new SolidColorBrush(_theme.AccentColor) : new SolidColorBrush(Color.FromRgb(48, 54, 68));
                _btnSizeMed.BorderBrush = (curScale >= 0.9 && curScale <= 1.08) ? new SolidColorBrush(_theme.AccentColor) : new SolidColorBrush(Color.FromRgb(48, 54, 68));
                _btnSizeLarge.BorderBrush = curScale > 1.08 ? new SolidColorBrush(_theme.AccentColor) : new SolidColorBrush(Color.FromRgb(48, 54, 68));

                _cbAutoFade.IsChecked = _config.AutoFadeOrb;
                _cbShowClock.IsChecked = _config.ShowClockOnOrb;
                _cbHotkey.IsChecked = _config.EnableHotkey;
                _cbSounds.IsChecked = _config.EnableSounds;
                // The startup state is read from the system, not from the config.
                _cbStartup.IsChecked = SystemActions.IsStartupEnabled();

                _btnPickIcon.Visibility = Visibility.Collapsed;
                _btnResetIcon.Visibility = Visibility.Collapsed;

                UpdateHotkeyButtonVisual();
                // Each early return clears the flag itself.
                _updatingFields = false;
                return;
            }

            _orbSettingsSection.Visibility = Visibility.Collapsed;
            _positionSection.Visibility = Visibility.Visible;
            _btnDelete.Visibility = Visibility.Visible;

            var sel = SelectedItem();
            // On an empty level the fields are cleared and disabled, while the position section
            // and Delete button stay visible. RotateSelected and DeleteSelectedSlice return early
            // when there are too few items.
            if (sel == null)
            {
                _inspBadge.Text = "Empty"; _inspIconHost.Child = null;
                _btnPickIcon.Visibility = Visibility.Collapsed;
                _btnResetIcon.Visibility = Visibility.Collapsed;
                _tbLabel.Text = ""; _tbSubtitle.Text = ""; _tbTarget.Text = "";
                _tbLabel.IsEnabled = _tbSubtitle.IsEnabled = false;
                _folderSection.Visibility = Visibility.Collapsed; _appSection.Visibility = Visibility.Collapsed;
                _updatingFields = false;
                return;
            }

            bool isFolder = sel.IsFolder;
            // The badge checks run in order: folder, then portal, then workflow; anything else is
            // shown as an app shortcut.
            _inspBadge.Text = isFolder ? "Folder Slice" : (sel.IsPortal ? "Live Portal" : (sel.IsWorkflow ? "Workflow" : "App Shortcut"));
            _inspIconHost.Child = BuildSliceVisualIcon(sel, false);

            _btnPickIcon.Visibility = Visibility.Visible;
            _btnResetIcon.Visibility = !string.IsNullOrWhiteSpace(sel.CustomIconPath) ? Visibility.Visible : Visibility.Collapsed;

            _tbLabel.IsEnabled = _tbSubtitle.IsEnabled = true;
            _tbLabel.Text = sel.Label ?? ""; _tbSubtitle.Text = sel.Subtitle ?? "";

            _folderSection.Visibility = isFolder ? Visibility.Visible : Visibility.Collapsed;
            _appSection.Visibility = isFolder ? Visibility.Collapsed : Visibility.Visible;
            
            if (!isFolder)
            {
                // One target box holds a different field per kind: PortalPath for portals, a
                // read-only count for workflows, and Target for plain shortcuts. OnFieldEdited
                // writes back to the matching field and skips workflows, whose bundle is changed
                // only through the browse button.
                if (sel.IsPortal)
                {
                    _tbTarget.IsReadOnly = false;
                    _tbTarget.Text = sel.PortalPath ?? "";
                }
                else if (sel.IsWorkflow)
                {
                    _tbTarget.IsReadOnly = true;
                    _tbTarget.Text = (sel.LaunchTargets != null ? sel.LaunchTargets.Count : 0) + " apps in bundle (click … to edit)";
                }
                else
                {
                    _tbTarget.IsReadOnly = false;
                    _tbTarget.Text = sel.Target ?? "";
                }
                
                // Move is offered only if some root-level folder other than the open one exists.
                _btnMoveFolder.Visibility = HasOtherFolders() ? Visibility.Visible : Visibility.Collapsed;
            }

            _updatingFields = false;
        }

        /// <summary>
        /// Writes the inspector text into the model on every change. In orb mode it sets the hub
        /// title and subtitle, trimmed. Otherwise it sets the selected slice's label and subtitle
        /// untrimmed, plus the target field that matches its kind. Only the canvas and breadcrumbs
        /// redraw, because RenderAll would rewrite the text boxes being typed into.
        /// </summary>
        private void OnFieldEdited(object sender, TextChangedEventArgs e)
        {
            // Ignores changes made by RenderInspector itself.
            if (_updatingFields) return;

            if (_editingOrb)
            {
                _config.HubTitle = _tbLabel.Text.Trim();
                _config.HubSubtitle = _tbSubtitle.Text.Trim();
                RenderWheelCanvas();
                return;
            }

            var sel = SelectedItem();
            if (sel == null) return;
            sel.Label = _tbLabel.Text; sel.Subtitle = _tbSubtitle.Text;
            if (!sel.IsFolder)
            {
                if (sel.IsPortal)
                    sel.PortalPath = _tbTarget.Text;
                else if (!sel.IsWorkflow)
                    sel.Target = _tbTarget.Text;

                // The preview icon is rebuilt so that a typed target path shows its icon at once.
                _inspIconHost.Child = BuildSliceVisualIcon(sel, false);
            }
            RenderWheelCanvas(); RenderBreadcrumbs();
        }

        /// <summary>
        /// Opens the selected folder at its first item; it does nothing for non-folders or an empty
        /// level. The page is not reset here, but SyncPageToSelection recomputes it from index 0.
        /// </summary>
        private void DiveIntoSelectedFolder()
        {
            var sel = SelectedItem();
            if (sel != null && sel.IsFolder) { _activeFolder = sel; _selectedIndex = 0; RenderAll(); }
        }

        /// <summary>
        /// Returns to the main wheel and selects the folder just left, found by reference in the
        /// root list. If it is not a root item, the selection falls back to 0.
        /// </summary>
        private void GoUpLevel()
        {
            if (_activeFolder == null) return;
            int parentIdx = _config.Items.IndexOf(_activeFolder); _activeFolder = null; _selectedIndex = (parentIdx >= 0) ? parentIdx : 0; RenderAll(); 
        }

        /// <summary>
        /// Adds an empty folder at the root only and selects it, with its label focused and
        /// selected so it can be typed over. Inside a folder it does nothing.
        /// </summary>
        private void AddNewFolderSlice()
        {
            if (_activeFolder != null) return;
            var folder = new WheelItem { Label = "New Folder", Subtitle = "Folder", Target = "", Children = new List<WheelItem>() };
            _config.Items.Add(folder); _selectedIndex = _config.Items.Count - 1; RenderAll(); _tbLabel.Focus(); _tbLabel.SelectAll();
        }

        /// <summary>
        /// Multi-select file picker; each chosen path becomes one app slice on the current level.
        /// </summary>
        private void BrowseAndAddApps()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Title = "Select Apps, Games, or Shortcuts (Multi-select supported)", Filter = "Apps & Shortcuts (*.exe;*.lnk;*.url;*.bat)|*.exe;*.lnk;*.url;*.bat|All Files (*.*)|*.*", Multiselect = true, DereferenceLinks = false };
            if (dialog.ShowDialog(this) == true) AddFilesToCurrentLevel(dialog.FileNames);
        }

        /// <summary>
        /// Opens the picker that suits the selected slice. Portals get a folder browser, workflows
        /// a multi-select file picker that replaces the whole bundle and its subtitle, and
        /// shortcuts a single-file picker. Folders and empty levels are ignored.
        /// </summary>
        private void BrowseSingleTarget()
        {
            var sel = SelectedItem();
            if (sel == null || sel.IsFolder) return;

            if (sel.IsPortal)
            {
                using (var fb = new Forms.FolderBrowserDialog { SelectedPath = sel.PortalPath ?? "" })
                {
                    if (fb.ShowDialog() == Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(fb.SelectedPath))
                    {
                        sel.PortalPath = fb.SelectedPath;
                        RenderAll();
                    }
                }
                return;
            }

            if (sel.IsWorkflow)
            {
                var dialog = new Microsoft.Win32.OpenFileDialog { Title = "Select 2+ Apps/Shortcuts for this Workflow", Filter = "Apps & Shortcuts (*.exe;*.lnk;*.url;*.bat)|*.exe;*.lnk;*.url;*.bat|All Files (*.*)|*.*", Multiselect = true, DereferenceLinks = false };
                if (dialog.ShowDialog(this) == true && dialog.FileNames.Length > 0)
                {
                    sel.LaunchTargets = new List<string>(dialog.FileNames);
                    sel.Subtitle = dialog.FileNames.Length + " apps";
                    RenderAll();
                }
                return;
            }

            var singleDialog = new Microsoft.Win32.OpenFileDialog { Title = "Select App, Game, or Shortcut", Filter = "Apps & Shortcuts (*.exe;*.lnk;*.url;*.bat)|*.exe;*.lnk;*.url;*.bat|All Files (*.*)|*.*", DereferenceLinks = false };
            if (singleDialog.ShowDialog(this) == true)
            {
                // For shortcuts the path goes through the text box, whose TextChanged handler
                // stores it in Target, rather than being written to the model directly.
                _tbTarget.Text = singleDialog.FileName;
                // The label is filled from the file name only when it is blank or still the "New
                // App" placeholder, so a name already chosen is kept.
                if (string.IsNullOrWhiteSpace(_tbLabel.Text) || _tbLabel.Text == "New App") _tbLabel.Text = System.IO.Path.GetFileNameWithoutExtension(singleDialog.FileName);
            }
        }

        // ==================== HOTKEY RECORDING ====================
        private void UpdateHotkeyButtonVisual()
        {
            if (_btnRecordHotkey == null) return;
            // While recording, the button asks for keys and gets an accent border. Otherwise it
            // shows the stored hotkey text, falling back to "Alt + Space".
            if (_recordingHotkey)
            {
                _btnRecordHotkey.Content = "Press keys...";
                _btnRecordHotkey.BorderBrush = new SolidColorBrush(_theme.AccentColor);
            }
            else
            {
                _btnRecordHotkey.Content = !string.IsNullOrWhiteSpace(_config.HotkeyDisplay) ? _config.HotkeyDisplay : "Alt + Space";
                _btnRecordHotkey.BorderBrush = new SolidColorBrush(Color.FromRgb(48, 54, 68));
            }
        }

        /// <summary>
        /// Records a global hotkey while recording is on, and Escape cancels. Pressing only a
        /// modifier waits for the main key. A combination is accepted if it has at least one
        /// modifier or is F1 to F12. It is stored as modifier flags, a virtual-key code and display
        /// text, and the hotkey is switched on.
        /// </summary>
        private void Studio_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!_recordingHotkey) return;

            // With Alt held, WPF reports Key.System and puts the real key in SystemKey.
            Key key = (e.Key == Key.System) ? e.SystemKey : e.Key;
            if (key == Key.Escape)
            {
                _recordingHotkey = false;
                UpdateHotkeyButtonVisual();
                e.Handled = true;
                return;
            }

            // Modifier-only presses are marked handled and recording continues until a
            // non-modifier key arrives with the modifiers held.
            if (key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftAlt || key == Key.RightAlt ||
                key == Key.LeftShift || key == Key.RightShift || key == Key.LWin || key == Key.RWin)
            {
                e.Handled = true;
                return;
            }

            ModifierKeys mods = Keyboard.Modifiers;
            uint modFlags = 0;
            List<string> keyNames = new List<string>();

            // Each modifier sets its own bit (Alt 1, Ctrl 2, Shift 4, Win 8) and adds its name.
            // The names are always listed Ctrl, Alt, Shift, Win, whatever the order of pressing.
            if ((mods & ModifierKeys.Control) != 0) { modFlags |= 0x0002; keyNames.Add("Ctrl"); }
            if ((mods & ModifierKeys.Alt) != 0)     { modFlags |= 0x0001; keyNames.Add("Alt"); }
            if ((mods & ModifierKeys.Shift) != 0)   { modFlags |= 0x0004; keyNames.Add("Shift"); }
            if ((mods & ModifierKeys.Windows) != 0) { modFlags |= 0x0008; keyNames.Add("Win"); }

            bool isFunctionKey = key >= Key.F1 && key <= Key.F12;

            // A bare key such as a letter is rejected and the press marked handled, which keeps
            // recording on. F1 to F12 are allowed alone.
            if (modFlags == 0 && !isFunctionKey)
            {
                e.Handled = true;
                return;
            }

            // A key with no virtual-key code leaves recording on and the event unhandled.
            int vk = KeyInterop.VirtualKeyFromKey(key);
            if (vk <= 0) return;

            string namePart = key.ToString();
            // WPF names digit keys D0 to D9, so "D5" is shown as "5"; Oem3 is shown as a backtick.
            if (namePart.Length == 2 && namePart[0] == 'D' && char.IsDigit(namePart[1])) namePart = namePart.Substring(1);
            if (key == Key.Oem3) namePart = "`";

            keyNames.Add(namePart);

            // Example: Ctrl+Shift+K stores modifiers 2 | 4 = 6, the key's virtual-key code and the
            // text "Ctrl + Shift + K".
            _config.HotkeyModifiers = modFlags;
            _config.HotkeyKey = (uint)vk;
            _config.HotkeyDisplay = string.Join(" + ", keyNames.ToArray());
            _config.EnableHotkey = true;
            _cbHotkey.IsChecked = true;

            _recordingHotkey = false;
            UpdateHotkeyButtonVisual();
            e.Handled = true;
        }

        // ==================== DROP & RENDER HELPERS ====================
        private void Studio_Drop(object sender, DragEventArgs e)
        {
            // Only file drops are handled; other data formats are ignored.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (files != null && files.Length > 0) AddFilesToCurrentLevel(files);
        }

        /// <summary>
        /// Adds one app slice per path to the current level, with the path as Target, then selects
        /// the last one added. Labels drop the extension and a trailing " - Shortcut" suffix, then
        /// are shortened like portal names.
        /// </summary>
        private void AddFilesToCurrentLevel(string[] paths)
        {
            var list = CurrentList();
            foreach (var path in paths)
            {
                string name = System.IO.Path.GetFileNameWithoutExtension(path);
                // Example: "Editor - Shortcut.lnk" gives "Editor".
                if (name.EndsWith(" - Shortcut", StringComparison.OrdinalIgnoreCase)) name = name.Substring(0, name.Length - " - Shortcut".Length).Trim();
                var shortName = name.Length > 13 ? name.Substring(0, 12).TrimEnd() + "…" : name;
                list.Add(new WheelItem { Label = shortName, Subtitle = "App", Target = path });
            }
            _selectedIndex = list.Count - 1; RenderAll();
        }

        /// <summary>
        /// Swaps the selected slice with its neighbor, wrapping at the ends, and keeps it selected,
        /// so repeated presses walk it around the ring. With 5 items, moving index 0 by -1 swaps it
        /// with index 4. Only the canvas redraws because the inspector content does not change.
        /// </summary>
        private void RotateSelected(int delta)
        {
            var list = CurrentList(); if (list.Count < 2) return;
            int next = (_selectedIndex + delta + list.Count) % list.Count;
            var tmp = list[_selectedIndex]; list[_selectedIndex] = list[next]; list[next] = tmp;
            _selectedIndex = next; RenderWheelCanvas();
        }

        /// <summary>
        /// Deletes the selected slice. A non-empty folder is deleted only after confirmation, when
        /// confirmation is enabled. Ticking the dialog's don't-ask option turns confirmation off
        /// even if the delete is then cancelled.
        /// </summary>
        private void DeleteSelectedSlice()
        {
            var list = CurrentList(); if (list.Count == 0) return;
            var item = list[_selectedIndex];
            if (item.IsFolder && item.Children != null && item.Children.Count > 0 && _config.ConfirmFolderDelete)
            {
                bool dontAsk; bool ok = GuideWindow.ConfirmFolderDelete(this, _theme, item.Label, item.Children.Count, out dontAsk);
                if (dontAsk) _config.ConfirmFolderDelete = false;
                if (!ok) return;
            }
            list.RemoveAt(_selectedIndex);
            // The selection stays on the slice that now occupies the same position, or moves to
            // the new last item if the last one was removed.
            if (_selectedIndex >= list.Count) _selectedIndex = Math.Max(0, list.Count - 1);
            RenderAll();
        }

        /// <summary>
        /// True if any root-level folder other than the open one exists; nested folders are not
        /// counted.
        /// </summary>
        private bool HasOtherFolders()
        {
            int count = 0; foreach (var item in _config.Items) if (item.IsFolder && item != _activeFolder) count++;
            return count > 0;
        }

        /// <summary>
        /// Lists the root-level folders other than the open one as move targets for the selected
        /// non-folder slice.
        /// </summary>
        private void ShowMoveToFolderMenu()
        {
            var sel = SelectedItem(); if (sel == null || sel.IsFolder) return;
            var menu = ThemeManager.CreateDarkContextMenu();
            
            foreach (var item in _config.Items)
            {
                if (item.IsFolder && item != _activeFolder)
                {
                    var mi = new MenuItem { Header = "Move to  " + (item.Label ?? "Folder") };
                    // Moving removes the slice from the current level by reference and appends it
                    // to the target folder's children, creating that list if needed. The selection
                    // is then clamped to the shorter list.
                    mi.Click += (s, e) => { CurrentList().Remove(sel); if (item.Children == null) item.Children = new List<WheelItem>(); item.Children.Add(sel); _selectedIndex = Math.Max(0, Math.Min(_selectedIndex, CurrentList().Count - 1)); RenderAll(); };
                    menu.Items.Add(mi);
                }
            }
            menu.PlacementTarget = _btnMoveFolder; menu.IsOpen = true;
        }

        /// <summary>
        /// After a Yes answer, replaces all root items with those built from the desktop. Existing
        /// root items, folders included, are discarded.
        /// </summary>
        private void DoAutoImport()
        {
            var res = MessageBox.Show("Scan your Desktop and auto-sort shortcuts into Games, Launchers, Apps, System, and Files?", "Radial Studio — Auto-Import", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (res == MessageBoxResult.Yes)
            {
                var imported = DesktopImporter.BuildFromDesktop(_config);
                // Clear and AddRange keep the same list object, so _config.Items is not swapped
                // for the imported config's list.
                _config.Items.Clear(); _config.Items.AddRange(imported.Items);
                _activeFolder = null; _selectedIndex = 0; RenderAll();
            }
        }

        /// <summary>
        /// Saves the working config and hands a clone to the callback, then shows a check mark on
        /// the button for 1.2 seconds.
        /// </summary>
        private void ApplyLive()
        {
            ConfigManager.Save(_config);
            if (_onSave != null) _onSave(CloneConfig(_config));
            _btnApply.Content = "Applied  ✓";
            // Each press starts its own timer, which stops itself after restoring the caption.
            var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1200) };
            timer.Tick += (s, e) => { timer.Stop(); _btnApply.Content = "Apply Live"; };
            timer.Start();
        }

        // ==================== ICONS ====================
        internal static UIElement BuildSliceVisualIcon(WheelItem item, bool compact)
        {
            // Picks a slice icon in this order: a custom icon file if it loads; for a folder with
            // children, a 2×2 mosaic of up to four child icons; a folder glyph for portals; a
            // lightning glyph for workflows; a system action's glyph when Target matches one; the
            // target file's icon. It returns null when none applies, and callers then show a
            // subtitle line instead.
            if (!string.IsNullOrWhiteSpace(item.CustomIconPath))
            {
                var custIcon = IconHelper.GetCustomIcon(item.CustomIconPath);
                if (custIcon != null)
                {
                    double s = compact ? 22 : 26;
                    var img = new Image { Source = custIcon, Width = s, Height = s, HorizontalAlignment = HorizontalAlignment.Center };
                    RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);
                    return img;
                }
            }

            // A folder with children but no loadable child icons returns null; it does not fall
            // through to the glyph checks below.
            if (item.IsFolder && item.Children != null && item.Children.Count > 0)
            {
                var images = new List<ImageSource>();
                foreach (var child in item.Children)
                {
                    // Stops after four icons. Children without an icon are skipped, so the mosaic
                    // can hold fewer than four.
                    if (images.Count >= 4) break;
                    var ic = IconHelper.GetIconForTarget(child.Target);
                    if (ic != null) images.Add(ic);
                }
                if (images.Count > 0)
                {
                    var grid = new Grid { Width = 28, Height = 28 };
                    grid.RowDefinitions.Add(new RowDefinition());
                    grid.RowDefinitions.Add(new RowDefinition());
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                    for (int i = 0; i < images.Count; i++)
                    {
                        var subImg = new Image { Source = images[i], Width = 12, Height = 12, Margin = new Thickness(0.8) };
                        RenderOptions.SetBitmapScalingMode(subImg, BitmapScalingMode.HighQuality);
                        // Index i maps to row i / 2 and column i % 2: 0 top-left, 1 top-right, 2
                        // bottom-left, 3 bottom-right.
                        Grid.SetRow(subImg, i / 2); Grid.SetColumn(subImg, i % 2); grid.Children.Add(subImg);
                    }
                    return new Border { Width = 32, Height = 32, CornerRadius = new CornerRadius(7), Background = new SolidColorBrush(Color.FromArgb(30, 255, 255, 255)), BorderBrush = new SolidColorBrush(Color.FromArgb(55, 255, 255, 255)), BorderThickness = new Thickness(0.8), HorizontalAlignment = HorizontalAlignment.Center, Child = grid };
                }
            }
            else 
            {
                if (item.IsPortal)
                {
                    return new TextBlock { Text = "📂", FontSize = compact ? 16 : 19, HorizontalAlignment = HorizontalAlignment.Center };
                }
                if (item.IsWorkflow)
                {
                    return new TextBlock { Text = "⚡", FontSize = compact ? 16 : 20, Foreground = new SolidColorBrush(Color.FromRgb(250,204,21)), HorizontalAlignment = HorizontalAlignment.Center };
                }
                if (!item.IsFolder)
                {
                    // System actions are matched by Target and drawn as their catalog glyph
                    // instead of a file icon.
                    var def = SystemActions.FindAction(item.Target);
                    if (def != null) return new TextBlock { Text = def.Glyph, FontSize = compact ? 16 : 20, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, TextAlignment = TextAlignment.Center };
                    
                    var ic = IconHelper.GetIconForTarget(item.Target);
                    if (ic != null) { double s = compact ? 22 : 26; var img = new Image { Source = ic, Width = s, Height = s, HorizontalAlignment = HorizontalAlignment.Center }; RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality); return img; }
                }
            }
            return null;
        }

        /// <summary>
        /// Checkbox styled for the dark sidebar; callers attach their own Click handlers.
        /// </summary>
        private static CheckBox MakeDarkCheckBox(string text)
        {
            return new CheckBox { Content = text, Foreground = TextPrimary, FontSize = 11.5, Margin = new Thickness(0, 0, 0, 6), Cursor = Cursors.Hand };
        }

        private static TextBlock MakeLabel(string text)
        {
            return new TextBlock { Text = text, FontSize = 11.5, Foreground = TextMuted, Margin = new Thickness(0, 0, 0, 5) };
        }

        /// <summary>
        /// Tiled background: an 18-pixel square in the canvas color with a faint dot of radius 0.9
        /// at its center. The tile is sized in absolute pixels, so the dots stay 18 apart whatever
        /// the size of the area.
        /// </summary>
        private static Brush BuildDotGridBrush()
        {
            var group = new DrawingGroup();
            group.Children.Add(new GeometryDrawing(new SolidColorBrush(BgCanvas), null, new RectangleGeometry(new Rect(0, 0, 18, 18))));
            group.Children.Add(new GeometryDrawing(new SolidColorBrush(Color.FromArgb(24, 255, 255, 255)), null, new EllipseGeometry(new Point(9, 9), 0.9, 0.9)));
            return new DrawingBrush(group) { TileMode = TileMode.Tile, Viewport = new Rect(0, 0, 18, 18), ViewportUnits = BrushMappingMode.Absolute };
        }

        /// <summary>
        /// Builds a flat Button style from XAML text. In the format string, {0} to {4} are filled
        /// from the arguments, while doubled braces produce literal {TemplateBinding …} markup.
        /// Hover swaps the inner border's background and pressing lowers its opacity to 0.82. Each
        /// color argument must be text XAML accepts as a brush, such as #RRGGBB or a named color,
        /// or XamlReader.Parse throws.
        /// </summary>
        private static Style BuildButtonStyle(string bg, string hoverBg, string fg, string border, int radius)
        {
            string xaml = string.Format(@"
                <Style xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
                       xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' TargetType='Button'>
                    <Setter Property='Background' Value='{0}'/>
                    <Setter Property='Foreground' Value='{2}'/>
                    <Setter Property='BorderBrush' Value='{3}'/>
                    <Setter Property='BorderThickness' Value='1'/>
                    <Setter Property='Cursor' Value='Hand'/>
                    <Setter Property='Template'>
                        <Setter.Value>
                            <ControlTemplate TargetType='Button'>
                                <Border x:Name='bd' Background='{{TemplateBinding Background}}'
                                        BorderBrush='{{TemplateBinding BorderBrush}}'
                                        BorderThickness='{{TemplateBinding BorderThickness}}'
                                        CornerRadius='{4}'
                                        Padding='{{TemplateBinding Padding}}'>
                                    <ContentPresenter HorizontalAlignment='Center' VerticalAlignment='Center'/>
                                </Border>
                                <ControlTemplate.Triggers>
                                    <Trigger Property='IsMouseOver' Value='True'>
                                        <Setter TargetName='bd' Property='Background' Value='{1}'/>
                                    </Trigger>
                                    <Trigger Property='IsPressed' Value='True'>
                                        <Setter TargetName='bd' Property='Opacity' Value='0.82'/>
                                    </Trigger>
                                </ControlTemplate.Triggers>
                            </ControlTemplate>
                        </Setter.Value>
                    </Setter>
                </Style>", bg, hoverBg, fg, border, radius);
            return (Style)XamlReader.Parse(xaml);
        }

        /// <summary>
        /// Dark TextBox style. The TextBox shows its editable text in the template's ScrollViewer
        /// named PART_ContentHost. The border turns #DC2626 while the box has keyboard focus,
        /// whatever the theme accent.
        /// </summary>
        private static Style BuildTextBoxStyle()
        {
            string xaml = @"
                <Style xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
                       xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' TargetType='TextBox'>
                    <Setter Property='Background' Value='#0B0D11'/>
                    <Setter Property='Foreground' Value='#F1F5F9'/>
                    <Setter Property='CaretBrush' Value='#F1F5F9'/>
                    <Setter Property='BorderBrush' Value='#262B36'/>
                    <Setter Property='BorderThickness' Value='1'/>
                    <Setter Property='Padding' Value='9,7,9,7'/>
                    <Setter Property='FontSize' Value='12'/>
                    <Setter Property='Template'>
                        <Setter.Value>
                            <ControlTemplate TargetType='TextBox'>
                                <Border x:Name='bd' Background='{TemplateBinding Background}'
                                        BorderBrush='{TemplateBinding BorderBrush}'
                                        BorderThickness='{TemplateBinding BorderThickness}'
                                        CornerRadius='7'>
                                    <ScrollViewer x:Name='PART_ContentHost' Margin='0'/>
                                </Border>
                                <ControlTemplate.Triggers>
                                    <Trigger Property='IsKeyboardFocused' Value='True'>
                                        <Setter TargetName='bd' Property='BorderBrush' Value='#DC2626'/>
                                    </Trigger>
                                </ControlTemplate.Triggers>
                            </ControlTemplate>
                        </Setter.Value>
                    </Setter>
                </Style>";
            return (Style)XamlReader.Parse(xaml);
        }

        /// <summary>
        /// Converts a polar angle to canvas coordinates. Because 90 is subtracted and canvas y
        /// grows downward, 0 degrees is at the top and angles grow clockwise on screen. Example:
        /// center (195,195) and r 100 give (195, 95) at 0° and (295, 195) at 90°.
        /// </summary>
        internal static Point Polar(double cx, double cy, double r, double deg)
        {
            double rad = (deg - 90) * Math.PI / 180.0;
            return new Point(cx + r * Math.Cos(rad), cy + r * Math.Sin(rad));
        }

        /// <summary>
        /// Builds a closed ring segment between angles a1 and a2, in clockwise degrees from the
        /// top. It runs along the outer arc from a2 back to a1, inward along a line, along the
        /// inner arc from a1 to a2, then closes back to the start.
        /// </summary>
        internal static System.Windows.Media.Geometry DonutSlice(double cx, double cy, double rIn, double rOut, double a1, double a2)
        {
            // A full 360-degree arc would start and end at the same point and draw nothing, so the
            // sweep is capped at 359.5. A lone slice from 0.1 to 359.9 becomes 0.1 to 359.6.
            if (a2 - a1 >= 359.5) a2 = a1 + 359.5;
            Point p1 = Polar(cx, cy, rOut, a2), p2 = Polar(cx, cy, rOut, a1), p3 = Polar(cx, cy, rIn, a1), p4 = Polar(cx, cy, rIn, a2);
            // Sweeps over 180 degrees need the large-arc flag; without it the shorter arc between
            // the same endpoints would be drawn.
            bool large = (a2 - a1) > 180;
            var fig = new PathFigure { StartPoint = p1, IsClosed = true, IsFilled = true };
            fig.Segments.Add(new ArcSegment(p2, new Size(rOut, rOut), 0, large, SweepDirection.Counterclockwise, true));
            fig.Segments.Add(new LineSegment(p3, true));
            fig.Segments.Add(new ArcSegment(p4, new Size(rIn, rIn), 0, large, SweepDirection.Clockwise, true));
            return new PathGeometry { Figures = { fig } };
        }

        /// <summary>
        /// Deep-copies a config: root settings with defaults filled in, and each profile with its
        /// items cloned recursively. Scales of 0.4 or less become 1.0, and missing strings become
        /// empty or "OPEN", "Main" or "Alt + Space". When no hotkey key is stored, both key and
        /// modifiers take fixed defaults. EnsureProfilesSynced is called on the source before
        /// anything is read from it.
        /// </summary>
        private static HubConfig CloneConfig(HubConfig src)
        {
            src.EnsureProfilesSynced();
            var copy = new HubConfig
            {
                HasCompletedOnboarding = src.HasCompletedOnboarding, HasCustomPosition = src.HasCustomPosition,
                OrbX = src.OrbX, OrbY = src.OrbY, OrbScale = src.OrbScale > 0.4 ? src.OrbScale : 1.0,
                AutoFadeOrb = src.AutoFadeOrb, ShowClockOnOrb = src.ShowClockOnOrb, EnableHotkey = src.EnableHotkey,
                HotkeyModifiers = (src.HotkeyKey > 0) ? src.HotkeyModifiers : 1u,
                HotkeyKey = (src.HotkeyKey > 0) ? src.HotkeyKey : 0x20u,
                HotkeyDisplay = !string.IsNullOrWhiteSpace(src.HotkeyDisplay) ? src.HotkeyDisplay : "Alt + Space",
                EnableSounds = src.EnableSounds, AlwaysOnTop = src.AlwaysOnTop, CollapseOnLaunch = src.CollapseOnLaunch,
                AutoWatchDesktop = src.AutoWatchDesktop, ConfirmFolderDelete = src.ConfirmFolderDelete,
                Theme = string.IsNullOrWhiteSpace(src.Theme) ? "gt3" : src.Theme,
                CustomAccentHex = src.CustomAccentHex ?? "", HubTitle = src.HubTitle ?? "",
                HubSubtitle = src.HubSubtitle ?? "OPEN", ActiveProfile = src.ActiveProfile ?? "Main",
                Profiles = new List<HubProfile>(), Items = new List<WheelItem>()
            };

            foreach (var p in src.Profiles)
            {
                var pCopy = new HubProfile
                {
                    Name = p.Name, Theme = p.Theme, CustomAccentHex = p.CustomAccentHex ?? "", HubTitle = p.HubTitle ?? "",
                    HubSubtitle = p.HubSubtitle ?? "OPEN", OrbScale = p.OrbScale > 0.4 ? p.OrbScale : 1.0,
                    AutoFadeOrb = p.AutoFadeOrb, ShowClockOnOrb = p.ShowClockOnOrb, EnableHotkey = p.EnableHotkey,
                    HotkeyModifiers = (p.HotkeyKey > 0) ? p.HotkeyModifiers : 1u,
                    HotkeyKey = (p.HotkeyKey > 0) ? p.HotkeyKey : 0x20u,
                    HotkeyDisplay = !string.IsNullOrWhiteSpace(p.HotkeyDisplay) ? p.HotkeyDisplay : "Alt + Space",
                    EnableSounds = p.EnableSounds,
                    Items = new List<WheelItem>()
                };
                if (p.Items != null)
                    foreach (var it in p.Items) pCopy.Items.Add(CloneItem(it));
                copy.Profiles.Add(pCopy);
            }
            // Called on the copy only after every profile has been added; at this point the copy's
            // root Items list is still the empty list created above.
            copy.EnsureProfilesSynced();
            return copy;
        }

        /// <summary>
        /// Clones a slice and its children recursively. LaunchTargets gets a new list of the same
        /// strings, and a null Children or LaunchTargets stays null.
        /// </summary>
        private static WheelItem CloneItem(WheelItem it)
        {
            var copy = new WheelItem
            {
                Label = it.Label, Subtitle = it.Subtitle, Target = it.Target, CustomIconPath = it.CustomIconPath,
                PortalPath = it.PortalPath,
                LaunchTargets = it.LaunchTargets != null ? new List<string>(it.LaunchTargets) : null,
                Children = it.Children != null ? new List<WheelItem>() : null
            };
            if (it.Children != null) foreach (var ch in it.Children) copy.Children.Add(CloneItem(ch));
            return copy;
        }
    }
}
