/*
 * Shows a borderless, draggable guide window that pages through five slides, each with a drawn
 * illustration, a title and a description. It also provides a static confirmation dialog for
 * removing a folder slice. The constructor builds the frame once: the title strip, the bottom
 * button rows, the illustration host, the text blocks and the page dots. It keeps the parts that
 * change per page in readonly fields, then calls RenderSlide, which the Back, Next and dot
 * handlers call again after changing _slideIndex. Per-slide builders assemble their illustrations
 * from shared helpers: a mini wheel drawn with Donut and Polar, feature badges, captions and mock
 * menu rows. Button looks come from styles parsed from XAML text at runtime, and the guide and the
 * dialog both use them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace IxleLin {
    public class GuideWindow : Window {
        /// <summary>
        /// RenderSlide's switch has cases only for indexes 0 through 4, so this count and those
        /// cases must change together. An index with no case leaves the illustration host empty and
        /// keeps the previous title and description text.
        /// </summary>
        private const int TotalSlides = 5;
        private readonly WheelTheme _theme;
        private readonly bool       _isFirstRun;
        /// <summary>
        /// May be null; in that case the constructor never creates the Open Studio button, so the
        /// callback is never invoked.
        /// </summary>
        private readonly Action     _onOpenStudio;

        /// <summary>
        /// Stays within 0..TotalSlides-1. Back decrements only when above 0, Next increments only
        /// when below the last index, and each dot sets it to its own loop index.
        /// </summary>
        private int   _slideIndex = 0;

        /// <summary>
        /// These are assigned once in the constructor, and RenderSlide dereferences all of them.
        /// That is why the constructor's RenderSlide call must stay after every one of them is
        /// built.
        /// </summary>
        private readonly Grid        _visualHost;
        private readonly TextBlock   _slideTitle;
        private readonly TextBlock   _slideDesc;
        private readonly StackPanel  _dotsPanel;
        private readonly Button      _btnPrev;
        private readonly Button      _btnNext;
        /// <summary>
        /// Both styles are built per instance because the primary one embeds this window's theme
        /// accent colour.
        /// </summary>
        private readonly Style       _flatBtnStyle, _primaryBtnStyle;

        public GuideWindow(WheelTheme theme, bool isFirstRun, Action onOpenStudio) {
            _theme        = theme;
            _isFirstRun   = isFirstRun;
            _onOpenStudio = onOpenStudio;

            Title = isFirstRun ? "Welcome — DialDock" : "Quick Guide — DialDock";
            Width = 640; Height = 490;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // WPF rejects AllowsTransparency unless WindowStyle is None. The transparent
            // background, together with the root border's 14px margin, leaves room for the rounded
            // card's drop shadow to show.
            WindowStyle = WindowStyle.None; AllowsTransparency = true;
            Background = Brushes.Transparent; ResizeMode = ResizeMode.NoResize;
            FontFamily = new FontFamily("Segoe UI");

            // Formats the accent as #RRGGBB and drops alpha, so it can be placed straight into the
            // XAML text. For example, R=59, G=130, B=246 gives "#3B82F6". The primary style uses
            // this one value for normal, hover and border, so the Next button keeps its colour on
            // hover.
            string accentHex = string.Format("#{0:X2}{1:X2}{2:X2}", theme.AccentColor.R, theme.AccentColor.G, theme.AccentColor.B);
            _flatBtnStyle    = BuildButtonStyle("#1D212B", "#2A303E", "#F1F5F9", "#303644");
            _primaryBtnStyle = BuildButtonStyle(accentHex, accentHex, "#FFFFFF", accentHex);

            // Outer card with a 14px margin inside the transparent window, so the blur and offset
            // of the shadow are not clipped at the window edge.
            var root = new Border {
                Margin = new Thickness(14), CornerRadius = new CornerRadius(14),
                Background = new SolidColorBrush(Color.FromRgb(15, 17, 23)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(44, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 26, ShadowDepth = 8, Opacity = 0.65 },
            };

            // The top and bottom strips are docked explicitly, and the content stack is added last
            // so it fills the remaining height. Adding another child after it would make that
            // child the filler instead.
            var layout = new DockPanel { Margin = new Thickness(24, 18, 24, 20) };

            // The transparent background makes empty areas of the strip hit-testable. With no
            // background, presses on the gaps would not reach this handler and the window could
            // not be dragged from them.
            var top = new DockPanel { Margin = new Thickness(0, 0, 0, 14), Background = Brushes.Transparent };
            top.MouseLeftButtonDown += (s, e) => {
                // DragMove throws unless the left button is down, so the state check guards the
                // call.
                if (e.ButtonState == MouseButtonState.Pressed) DragMove();
            };

            var closeX = new Button {
                Content = "✕", Style = _flatBtnStyle, Width = 28, Height = 28, FontSize = 11.0
            };
            closeX.Click += (s, e) => Close();
            // The close button is docked right before the title panel is added, so the title panel
            // becomes the last child and takes the remaining width.
            DockPanel.SetDock(closeX, Dock.Right);
            top.Children.Add(closeX);

            var titlePanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            titlePanel.Children.Add(new Ellipse {
                Width = 10, Height = 10,
                Fill = new SolidColorBrush(theme.AccentColor),
                Margin = new Thickness(0, 0, 9, 0)
            });
            titlePanel.Children.Add(new TextBlock {
                Text = isFirstRun ? "WELCOME TO DIALDOCK" : "DIALDOCK QUICK GUIDE",
                FontSize = 12.0, FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184))
            });
            top.Children.Add(titlePanel);
            DockPanel.SetDock(top, Dock.Top);
            layout.Children.Add(top);

            var bottom = new DockPanel { Margin = new Thickness(0, 16, 0, 0) };
            DockPanel.SetDock(bottom, Dock.Bottom);

            var leftButtons = new StackPanel { Orientation = Orientation.Horizontal };
            DockPanel.SetDock(leftButtons, Dock.Left);

            // The label starts from the current icon visibility. The toggle handler treats
            // ToggleDesktopIcons' return value as the state after toggling: when icons are
            // visible, the button offers to hide them.
            bool isIconsVisible = DesktopHelper.AreDesktopIconsVisible();
            var btnHideIcons = new Button {
                Content = isIconsVisible ? "Hide Desktop Icons" : "Show Desktop Icons",
                Style = _flatBtnStyle, Padding = new Thickness(11, 7, 11, 7), FontSize = 11.5,
                Margin = new Thickness(0, 0, 6, 0)
            };
            btnHideIcons.Click += (s, e) => {
                bool currentlyVisible = DesktopHelper.ToggleDesktopIcons();
                btnHideIcons.Content = currentlyVisible ? "Hide Desktop Icons" : "Show Desktop Icons";
            };
            leftButtons.Children.Add(btnHideIcons);

            if (_onOpenStudio != null) {
                var btnOpenStudio = new Button {
                    Content = "Open Studio", Style = _flatBtnStyle, Padding = new Thickness(11, 7, 11, 7), FontSize = 11.5
                };
                // The guide closes first and then the callback runs, so whatever the callback
                // opens does not appear alongside this window.
                btnOpenStudio.Click += (s, e) => { Close(); _onOpenStudio(); };
                leftButtons.Children.Add(btnOpenStudio);
            }
            bottom.Children.Add(leftButtons);

            var rightButtons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            _btnPrev = new Button { Content = "← Back", Style = _flatBtnStyle, Padding = new Thickness(12, 7, 12, 7), FontSize = 11.5, Margin = new Thickness(0, 0, 8, 0) };
            // Back is also collapsed on slide 0 by RenderSlide; the bound check still keeps the
            // index from going negative.
            _btnPrev.Click += (s, e) => { if (_slideIndex > 0) { _slideIndex--; RenderSlide(); } };

            _btnNext = new Button { Content = "Next →", Style = _primaryBtnStyle, Padding = new Thickness(16, 7, 16, 7), FontSize = 11.5, FontWeight = FontWeights.SemiBold };
            // On the last slide Next does not advance; it closes the window. The button's label
            // for that slide is set in RenderSlide.
            _btnNext.Click += (s, e) => { if (_slideIndex < TotalSlides - 1) { _slideIndex++; RenderSlide(); } else { Close(); } };

            rightButtons.Children.Add(_btnPrev);
            rightButtons.Children.Add(_btnNext);
            bottom.Children.Add(rightButtons);
            layout.Children.Add(bottom);

            var content = new StackPanel();

            var visualBox = new Border {
                Height = 232, CornerRadius = new CornerRadius(12),
                Background = new SolidColorBrush(Color.FromRgb(10, 12, 16)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(28, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 0, 14),
                ClipToBounds = true
            };
            // Each page's illustration goes into this grid; RenderSlide clears it before adding
            // the new one, so only one illustration is ever shown.
            _visualHost = new Grid();
            visualBox.Child = _visualHost;
            content.Children.Add(visualBox);

            _slideTitle = new TextBlock {
                FontSize = 16.5, FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(248, 250, 252)),
                TextAlignment = TextAlignment.Center
            };
            _slideDesc = new TextBlock {
                FontSize = 12.2,
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(16, 5, 16, 12)
            };
            
            _dotsPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            content.Children.Add(_slideTitle);
            content.Children.Add(_slideDesc);
            content.Children.Add(_dotsPanel);

            layout.Children.Add(content);
            root.Child = layout;
            Content = root;
            // Fills the first page. Without this call the window would open with an empty host,
            // blank texts and no dots until a button was pressed.
            RenderSlide();
        }

        private void RenderSlide() {
            _visualHost.Children.Clear();
            // Back is hidden on slide 0 and shown everywhere else. Collapsed frees its space, so
            // Next shifts to the right edge.
            _btnPrev.Visibility = _slideIndex > 0 ? Visibility.Visible : Visibility.Collapsed;
            // Slides 0 to 3 show "Next →". Slide 4 shows "Get Started" on a first run and "Done"
            // otherwise.
            _btnNext.Content = _slideIndex < TotalSlides - 1 ? "Next →" : (_isFirstRun ? "Get Started" : "Done");

            // The dots are rebuilt from scratch on each render, so the dot for the current index
            // is always the wide accent pill and the rest are small faded circles.
            _dotsPanel.Children.Clear();
            for (int i = 0; i < TotalSlides; i++) {
                // A C# for loop shares one i across iterations, so a lambda capturing i would see
                // TotalSlides (5) after the loop. Copying it into idx gives each dot its own
                // index.
                int idx = i;
                bool isCurr = i == _slideIndex;
                // The current dot is 20×7 and the others are 7×7. A corner radius of 4 on a 7px
                // height rounds them into a pill and circles.
                var dot = new Border {
                    Width = isCurr ? 20 : 7, Height = 7,
                    CornerRadius = new CornerRadius(4),
                    Margin = new Thickness(3, 0, 3, 0),
                    Background = isCurr ? new SolidColorBrush(_theme.AccentColor) : new SolidColorBrush(Color.FromArgb(60, 255, 255, 255)),
                    Cursor = System.Windows.Input.Cursors.Hand
                };
                // Jumps straight to that page. Clicking the current dot simply re-renders the same
                // page.
                dot.MouseLeftButtonUp += (s, e) => { _slideIndex = idx; RenderSlide(); };
                _dotsPanel.Children.Add(dot);
            }

            switch (_slideIndex) {
                case 0:
                    _slideTitle.Text = "1. Click the Orb · Drag Anywhere";
                    _slideDesc.Text  = "Click the floating orb on your desktop to open your radial wheel. Drag it to any spot on any monitor—it stays behind games & apps and remembers where you put it.";
                    _visualHost.Children.Add(BuildSlide1Visual());
                    break;

                case 1:
                    _slideTitle.Text = "2. Right-Click Any Slice for Quick Edits";
                    _slideDesc.Text  = "Don't need a slice anymore? Right-click any slice right on the live wheel to remove it, reorder it, or move an app into another folder without even opening Settings.";
                    _visualHost.Children.Add(BuildSlide2Visual());
                    break;

                case 2:
                    _slideTitle.Text = "3. Type to Search · Scroll for Pages";
                    _slideDesc.Text  = "With the wheel open, just start typing—your search shows live inside the Center Orb and Enter launches instantly. Press 1–8 for quick picks or scroll your mouse wheel for extra pages.";
                    _visualHost.Children.Add(BuildSlide3Visual());
                    break;

                case 3:
                    _slideTitle.Text = "4. Drag-and-Drop, Live Portals & Workflows";
                    _slideDesc.Text  = "Hide your desktop icons anytime—new Desktop files auto-sync right into your wheel. In Studio, drag-and-drop files onto the wheel, double-click folders, or add Live Portals & Multi-App Workflows.";
                    _visualHost.Children.Add(BuildSlide4Visual());
                    break;

                case 4:
                    _slideTitle.Text = "5. Make It Yours: Orb, Profiles & Backups";
                    _slideDesc.Text  = "Click Orb & Settings in Studio to rename your orb, resize it, enable Auto-Fade, record any Global Hotkey, or Start with Windows. Use Profile ▾ and Tools ▾ to switch setups or export backups.";
                    _visualHost.Children.Add(BuildSlide5Visual());
                    break;
            }
        }

        /// <summary>
        /// Slide 1 illustration: a 64px orb with the theme's default label and a caption, an accent
        /// arrow, then a six-slice mini wheel with slice 0 highlighted.
        /// </summary>
        private UIElement BuildSlide1Visual() {
            var grid = new Grid();
            var container = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

            var hubPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 28, 0) };
            var orbGrid = new Grid { Width = 64, Height = 64, HorizontalAlignment = HorizontalAlignment.Center };
            orbGrid.Children.Add(new Ellipse {
                Fill = ThemeManager.CreateHubBrush(_theme),
                Stroke = new SolidColorBrush(_theme.HubBorderColor),
                StrokeThickness = 2.2
            });
            orbGrid.Children.Add(new TextBlock {
                Text = _theme.DefaultHubLabel, FontSize = 11, FontWeight = FontWeights.Bold,
                Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
            });
            hubPanel.Children.Add(orbGrid);
            hubPanel.Children.Add(MakePillCaption("Click / Drag Orb"));
            container.Children.Add(hubPanel);

            // The arrow's 16px bottom margin lifts it to line up with the graphics rather than
            // with the captions below them.
            container.Children.Add(new TextBlock {
                Text = "→", FontSize = 24, Foreground = new SolidColorBrush(_theme.AccentColor),
                VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 28, 16)
            });

            var wheelPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            wheelPanel.Children.Add(BuildMiniWheel(new string[] { "Games", "Apps", "Launchers", "System", "Files", "Settings" }, 0));
            wheelPanel.Children.Add(MakePillCaption("Expanded Wheel"));
            container.Children.Add(wheelPanel);

            grid.Children.Add(container);
            return grid;
        }

        private UIElement BuildSlide2Visual() {
            var grid = new Grid();
            var container = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

            // Slide 2 illustration: a mini wheel with slice 1 highlighted, next to a mock
            // right-click menu.
            container.Children.Add(BuildMiniWheel(new string[] { "CS2", "Rocket L.", "GTA V", "Steam", "R6 Siege", "Rust" }, 1));

            var menuMock = new Border {
                Width = 175,
                Background = new SolidColorBrush(Color.FromRgb(20, 23, 30)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(52, 58, 72)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(9),
                Padding = new Thickness(6),
                Margin = new Thickness(18, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 16, ShadowDepth = 4, Opacity = 0.6 }
            };
            var menuStack = new StackPanel();
            menuStack.Children.Add(MakeMenuMockRow("Open File Location", false, false));
            menuStack.Children.Add(MakeMenuMockRow("Move to  Apps", false, false));
            menuStack.Children.Add(MakeMenuMockRow("Move Clockwise  ↻", false, false));

            // A 1px faint divider separates the ordinary rows from the destructive one.
            menuStack.Children.Add(new Border { Height = 1, Background = new SolidColorBrush(Color.FromArgb(30, 255, 255, 255)), Margin = new Thickness(4, 4, 4, 4) });
            // Only this row passes true for both flags, giving it the dark red background,
            // semibold weight and red text.
            menuStack.Children.Add(MakeMenuMockRow("Remove Slice", true, true));
            menuMock.Child = menuStack;
            container.Children.Add(menuMock);

            grid.Children.Add(container);
            return grid;
        }

        /// <summary>
        /// Slide 3 illustration: a larger glowing hub showing a search result with an ENTER hint
        /// above three control badges. The glow is a zero-depth accent shadow, so it spreads evenly
        /// around the circle.
        /// </summary>
        private UIElement BuildSlide3Visual() {
            var container = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            var topRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 14) };

            var hubGrid = new Grid { Width = 78, Height = 78 };
            hubGrid.Children.Add(new Ellipse {
                Fill = ThemeManager.CreateHubBrush(_theme),
                Stroke = new SolidColorBrush(_theme.AccentColor), StrokeThickness = 2.4,
                Effect = new DropShadowEffect { Color = _theme.AccentColor, BlurRadius = 14, ShadowDepth = 0, Opacity = 0.45 }
            });
            var hubText = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            hubText.Children.Add(new TextBlock { Text = "CS2", FontSize = 13, FontWeight = FontWeights.Bold, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center });
            hubText.Children.Add(new TextBlock { Text = "ENTER", FontSize = 9.5, FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(_theme.AccentColor), HorizontalAlignment = HorizontalAlignment.Center });
            hubGrid.Children.Add(hubText);

            topRow.Children.Add(hubGrid);

            container.Children.Add(topRow);
            var controlsRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            controlsRow.Children.Add(MakeFeatureBadge("Keys 1 – 8", "Instant slice launch"));
            controlsRow.Children.Add(MakeFeatureBadge("Scroll Wheel", "Flip 8-slice pages"));
            controlsRow.Children.Add(MakeFeatureBadge("Custom Hotkey", "Summon at cursor"));
            container.Children.Add(controlsRow);

            return container;
        }

        private UIElement BuildSlide4Visual() {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            // The embedded \n forces the two-line subtitle break instead of leaving it to wrapping
            // inside the 158px badge.
            panel.Children.Add(MakeFeatureBadge("⇣  Drag & Drop", "Drop shortcuts onto\nStudio wheel canvas"));
            panel.Children.Add(MakeFeatureBadge("📂  Live Portals", "Mirror Downloads\nor any folder live"));
            panel.Children.Add(MakeFeatureBadge("⚡  Workflows", "Launch 2+ apps\nin a single click"));
            return panel;
        }

        private UIElement BuildSlide5Visual() {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            // Same layout as slide 4: three badges in a centred horizontal row.
            panel.Children.Add(MakeFeatureBadge("●  Orb & Settings", "Custom name, size,\nAuto-Fade & Startup"));
            panel.Children.Add(MakeFeatureBadge("◈  Profiles ▾", "Separate Gaming,\nWork & Creative hubs"));
            panel.Children.Add(MakeFeatureBadge("⇪  Tools ▾", "Export/Import .json\n& Clean dead links"));
            return panel;
        }

        // ───────── Visual Builders ─────────

        private UIElement BuildMiniWheel(string[] labels, int highlightIdx) {
            // The canvas is 156px square, with its centre at 78 and the outer radius at 68,
            // leaving a 10px border around the wheel.
            var canvas = new Canvas { Width = 156, Height = 156 };
            double cx = 78, cy = 78, innerR = 24, outerR = 68;
            // Each slice gets an equal share of the circle; six labels give 60°. With an empty
            // array this becomes infinity, the loop body never runs, and only the hub is drawn.
            double sweep = 360.0 / labels.Length;

            for (int i = 0; i < labels.Length; i++) {
                // Each side is trimmed by 2°, which leaves a 4° gap between neighbours. With a 60°
                // sweep, slice 1 spans 62° to 118°.
                double a1 = i * sweep + 2.0;
                double a2 = (i + 1) * sweep - 2.0;
                bool isHov = i == highlightIdx;

                var path = new System.Windows.Shapes.Path {
                    Data = Donut(cx, cy, innerR, outerR, a1, a2),
                    Fill = ThemeManager.CreateWedgeBrush(_theme, isHov),
                    Stroke = new SolidColorBrush(isHov ? _theme.WedgeHoverStroke : _theme.WedgeStroke),
                    StrokeThickness = isHov ? 1.6 : 1.0
                };
                canvas.Children.Add(path);

                double mid = (a1 + a2) / 2.0;
                // Labels sit at radius (24+68)×0.54 = 49.68 along the slice's mid-angle. For slice
                // 1, mid is 90°, and Polar puts the point at (127.68, 78), to the right of centre.
                Point pt = Polar(cx, cy, (innerR + outerR) * 0.54, mid);
                var label = new TextBlock {
                    Text = labels[i], FontSize = 8.5, FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(isHov ? _theme.HoverTitleColor : _theme.TitleColor),
                    Width = 44, TextAlignment = TextAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis
                };
                // The label is 44px wide, so shifting left by 22 centres it on the point. The 6px
                // upward shift roughly centres one line of 8.5pt text.
                Canvas.SetLeft(label, pt.X - 22); Canvas.SetTop(label, pt.Y - 6);
                canvas.Children.Add(label);
            }

            // The hub is added after the wedges so it draws on top. Its radius of 20 is smaller
            // than the inner radius of 24, which leaves a thin dark ring between the hub and the
            // slices.
            var hub = new Ellipse {
                Width = 40, Height = 40,
                Fill = ThemeManager.CreateHubBrush(_theme),
                Stroke = new SolidColorBrush(_theme.HubBorderColor),
                StrokeThickness = 1.6
            };
            Canvas.SetLeft(hub, cx - 20); Canvas.SetTop(hub, cy - 20);
            canvas.Children.Add(hub);

            return canvas;
        }

        /// <summary>
        /// The two flags are independent: highlight controls the background tint and weight, and
        /// danger controls the red text.
        /// </summary>
        private Border MakeMenuMockRow(string text, bool highlight, bool danger) {
            return new Border {
                Background = highlight
                    ? new SolidColorBrush(Color.FromRgb(42, 24, 28))
                    : Brushes.Transparent,
                CornerRadius = new CornerRadius(5),
                Padding = new Thickness(9, 5, 9, 5),
                Child = new TextBlock {
                    Text = text, FontSize = 11.5,
                    FontWeight = highlight ? FontWeights.SemiBold : FontWeights.Normal,
                    Foreground = danger
                        ? new SolidColorBrush(Color.FromRgb(248, 113, 113))
                        : new SolidColorBrush(Color.FromRgb(226, 232, 240))
                }
            };
        }

        /// <summary>
        /// Each badge is a fixed 158px wide plus 6px side margins, so a row of three takes 510px.
        /// </summary>
        private Border MakeFeatureBadge(string title, string sub) {
            return new Border {
                Width = 158,
                Background = new SolidColorBrush(Color.FromRgb(22, 26, 34)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(32, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(12, 14, 12, 14),
                Margin = new Thickness(6, 0, 6, 0),
                Child = new StackPanel {
                    Children = {
                        new TextBlock {
                            Text = title, FontSize = 12.5, FontWeight = FontWeights.Bold,
                            Foreground = Brushes.White, TextAlignment = TextAlignment.Center
                        },
                        new TextBlock {
                            Text = sub, FontSize = 11, Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                            TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap,
                            Margin = new Thickness(0, 6, 0, 0)
                        }
                    }
                }
            };
        }

        private static TextBlock MakePillCaption(string text) {
            return new TextBlock {
                Text = text, FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 8, 0, 0)
            };
        }

        /// <summary>
        /// Angles are measured clockwise from 12 o'clock: subtracting 90° rotates the zero to the
        /// top, and screen y grows downward. For example, deg 0 gives (cx, cy−r), and deg 90 gives
        /// (cx+r, cy).
        /// </summary>
        private static Point Polar(double cx, double cy, double r, double deg) {
            double rad = (deg - 90.0) * Math.PI / 180.0;
            return new Point(cx + r * Math.Cos(rad), cy + r * Math.Sin(rad));
        }

        private static Geometry Donut(double cx, double cy, double rIn, double rOut, double a1, double a2) {
            // The shape is traced from the outer edge at a2, back along the outer arc to a1
            // counterclockwise, in to the inner edge at a1, then along the inner arc to a2
            // clockwise. The figure then closes back to the start.
            Point p1 = Polar(cx, cy, rOut, a2), p2 = Polar(cx, cy, rOut, a1);
            Point p3 = Polar(cx, cy, rIn,  a1), p4 = Polar(cx, cy, rIn,  a2);
            // The large-arc flag is needed once a slice spans more than 180°. A single-label wheel
            // spans 2° to 358°, which is 356°, and would otherwise draw the short arc the wrong
            // way round.
            bool large = a2 - a1 > 180.0;
            var fig = new PathFigure { StartPoint = p1, IsClosed = true, IsFilled = true };
            fig.Segments.Add(new ArcSegment(p2, new Size(rOut, rOut), 0, large, SweepDirection.Counterclockwise, true));
            fig.Segments.Add(new LineSegment(p3, true));
            fig.Segments.Add(new ArcSegment(p4, new Size(rIn, rIn), 0, large, SweepDirection.Clockwise, true));
            return new PathGeometry { Figures = { fig } };
        }

        /// <summary>
        /// The colour strings are pasted into the XAML text, so each must be something WPF's brush
        /// converter accepts. A bad value makes XamlReader.Parse throw. The doubled braces escape
        /// the interpolation so the TemplateBinding markup extensions survive intact.
        /// </summary>
        private static Style BuildButtonStyle(string bg, string hoverBg, string fg, string border) {
            string xaml = $@"
                <Style xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
                       xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' TargetType='Button'>
                    <Setter Property='Background' Value='{bg}'/>
                    <Setter Property='Foreground' Value='{fg}'/>
                    <Setter Property='BorderBrush' Value='{border}'/>
                    <Setter Property='BorderThickness' Value='1'/>
                    <Setter Property='Cursor' Value='Hand'/>
                    <Setter Property='Template'>
                        <Setter.Value>
                            <ControlTemplate TargetType='Button'>
                                <Border x:Name='bd' Background='{{TemplateBinding Background}}'
                                        BorderBrush='{{TemplateBinding BorderBrush}}'
                                        BorderThickness='{{TemplateBinding BorderThickness}}'
                                        CornerRadius='7' Padding='{{TemplateBinding Padding}}'>
                                    <ContentPresenter HorizontalAlignment='Center' VerticalAlignment='Center'/>
                                </Border>
                                <ControlTemplate.Triggers>
                                    <Trigger Property='IsMouseOver' Value='True'>
                                        <Setter TargetName='bd' Property='Background' Value='{hoverBg}'/>
                                    </Trigger>
                                </ControlTemplate.Triggers>
                            </ControlTemplate>
                        </Setter.Value>
                    </Setter>
                </Style>";
            // The hover trigger replaces only the named border's background. The template binds
            // Background, BorderBrush, BorderThickness and Padding, so button-level values such as
            // Padding still apply.
            return (Style)XamlReader.Parse(xaml);
        }

        // ───────── Shared mini confirmation card ─────────
        public static bool ConfirmFolderDelete(
            Window owner,
            WheelTheme theme,
            string folderName,
            int count,
            out bool dontShowAgain) {
            // Blocks in a modal dialog and returns true only when Remove Folder is clicked.
            // Cancel, or any other way of closing, leaves it false.
            bool confirmed = false;
            // The out parameter must be assigned on every path. This early default is then
            // overwritten after the dialog closes.
            dontShowAgain = false;

            var flatBtnStyle = BuildButtonStyle("#1D212B", "#2A303E", "#F1F5F9", "#303644");
            // Red destructive style; unlike the guide's accent style, its hover colour is a
            // lighter red.
            var primaryBtnStyle = BuildButtonStyle("#DC2626", "#EF4444", "#FFFFFF", "#DC2626");

            // Without an owner the dialog centres on screen; it is always topmost so it stays
            // above the wheel and other windows.
            var dlg = new Window {
                Title = "Remove Folder Slice",
                Width = 420,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = owner != null
                    ? WindowStartupLocation.CenterOwner
                    : WindowStartupLocation.CenterScreen,
                Owner = owner,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ResizeMode = ResizeMode.NoResize,
                Topmost = true,
                FontFamily = new FontFamily("Segoe UI")
            };

            var body = new StackPanel { Margin = new Thickness(20) };
            // A null, empty or whitespace-only name falls back to the word "Folder" inside the
            // quotes.
            body.Children.Add(new TextBlock {
                Text = $"Remove \"{(string.IsNullOrWhiteSpace(folderName) ? "Folder" : folderName)}\"?",
                FontSize = 15,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(248, 250, 252))
            });
            // The count is inserted as given, so 1 reads "1 shortcut(s)", and a negative or zero
            // count appears unchanged.
            body.Children.Add(new TextBlock {
                Text = $"This folder has {count} shortcut(s). Removing it only clears them from your wheel — your actual apps and files on disk will not be deleted.",
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 8, 0, 0)
            });

            var check = new CheckBox {
                Content = "Don't show this warning again",
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                FontSize = 11.5,
                Margin = new Thickness(0, 12, 0, 16),
                Cursor = Cursors.Hand
            };
            body.Children.Add(check);

            var btnRow = new StackPanel {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            var btnCancel = new Button {
                Content = "Cancel", Style = flatBtnStyle,
                Padding = new Thickness(14, 7, 14, 7), FontSize = 12,
                Margin = new Thickness(0, 0, 8, 0)
            };
            var btnRemove = new Button {
                Content = "Remove Folder", Style = primaryBtnStyle,
                Padding = new Thickness(14, 7, 14, 7), FontSize = 12,
                FontWeight = FontWeights.SemiBold
            };
            btnCancel.Click += (s, ev) => dlg.Close();
            // The flag is set before Close. It is a captured local, which is how the click result
            // reaches the return statement after ShowDialog.
            btnRemove.Click += (s, ev) => { confirmed = true; dlg.Close(); };
            btnRow.Children.Add(btnCancel);
            btnRow.Children.Add(btnRemove);
            body.Children.Add(btnRow);

            dlg.Content = new Border {
                Margin = new Thickness(12),
                CornerRadius = new CornerRadius(12),
                Background = new SolidColorBrush(Color.FromRgb(18, 21, 28)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(52, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                Effect = new DropShadowEffect {
                    Color = Colors.Black, BlurRadius = 22,
                    ShadowDepth = 6, Opacity = 0.65
                },
                Child = body
            };

            // ShowDialog does not return until the dialog closes. The checkbox object remains
            // readable afterwards.
            dlg.ShowDialog();
            // IsChecked is a nullable bool; comparing with true treats an indeterminate null as
            // unchecked. The choice is reported whether the user confirmed or cancelled.
            dontShowAgain = check.IsChecked == true;
            return confirmed;
        }
    }
}
