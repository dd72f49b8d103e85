/*
 * Supplies how the dial wheel looks and sounds. ThemeManager holds a fixed list of color themes,
 * and Get picks one by id; unknown or blank ids fall back to the first. Get works on a clone of
 * the chosen theme and can recolor it around a custom accent hex, which SampleScreenAccentHex can
 * derive from the desktop. The brush factories turn a theme into WPF brushes, giving liquid-glass
 * themes gradients instead of flat fills, and two more factories build dark context menus from
 * XAML styles parsed once at type initialization. SoundEffects synthesizes three short swept tones
 * into in-memory WAV data when the class initializes and plays them on demand. BuiltInActionDef is
 * a plain holder for a dial action's target, texts and glyph.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace IxleLin
{
    /// <summary>
    /// Stateless apart from the read-only theme list and the two parsed menu styles, so every
    /// method can be called from anywhere that already has WPF types loaded.
    /// </summary>
    public static class ThemeManager
    {
        /// <summary>
        /// Order matters: Get treats index 0 as the default for null, blank or unmatched ids. Ids
        /// are matched case-insensitively, so two entries differing only in case would make the
        /// later one unreachable.
        /// </summary>
        public static readonly List<WheelTheme> All = new List<WheelTheme>()
        {
            new WheelTheme()
            {
                // Ids are the lookup keys used by Get, and Name is the display label. Alpha in
                // FromArgb is the first argument, so a low first value such as 46 gives a mostly
                // transparent stroke over the wallpaper.
                Id = "redline", Name = "Redline",
                WedgeFill = Color.FromArgb(236, 20, 22, 26),
                WedgeHoverFill = Color.FromArgb(235, 185, 28, 28),
                WedgeStroke = Color.FromArgb(46, 255, 255, 255),
                WedgeHoverStroke = Color.FromRgb(250, 204, 21),
                TitleColor = Color.FromRgb(241, 245, 249),
                HoverTitleColor = Colors.White,
                SubColor = Color.FromRgb(148, 163, 184),
                HoverSubColor = Color.FromRgb(254, 240, 138),
                HubInnerColor = Color.FromRgb(30, 34, 42),
                HubOuterColor = Color.FromRgb(14, 16, 20),
                HubBorderColor = Color.FromRgb(220, 38, 38),
                HubInnerRingColor = Color.FromArgb(80, 250, 204, 21),
                AccentColor = Color.FromRgb(220, 38, 38),
                OuterRingColor = Color.FromArgb(45, 255, 255, 255),
                ShowTachTicks = true, DashedOuterRing = false, DefaultHubLabel = "DIAL"
            },
            new WheelTheme()
            {
                Id = "obsidian", Name = "Obsidian",
                WedgeFill = Color.FromArgb(238, 24, 27, 34),
                WedgeHoverFill = Color.FromArgb(245, 55, 62, 76),
                WedgeStroke = Color.FromArgb(42, 255, 255, 255),
                WedgeHoverStroke = Color.FromRgb(241, 245, 249),
                TitleColor = Color.FromRgb(229, 231, 235),
                HoverTitleColor = Colors.White,
                SubColor = Color.FromRgb(156, 163, 175),
                HoverSubColor = Color.FromRgb(226, 232, 240),
                HubInnerColor = Color.FromRgb(32, 36, 44),
                HubOuterColor = Color.FromRgb(15, 17, 22),
                HubBorderColor = Color.FromArgb(150, 255, 255, 255),
                HubInnerRingColor = Color.FromArgb(45, 255, 255, 255),
                AccentColor = Color.FromRgb(148, 163, 184),
                OuterRingColor = Color.FromArgb(38, 255, 255, 255),
                ShowTachTicks = false, DashedOuterRing = false, DefaultHubLabel = "HUB"
            },
            new WheelTheme()
            {
                Id = "cyber", Name = "Cyber HUD",
                WedgeFill = Color.FromArgb(228, 7, 24, 38),
                WedgeHoverFill = Color.FromArgb(215, 8, 145, 178),
                WedgeStroke = Color.FromArgb(115, 34, 211, 238),
                WedgeHoverStroke = Color.FromRgb(165, 243, 252),
                TitleColor = Color.FromRgb(207, 250, 254),
                HoverTitleColor = Colors.White,
                SubColor = Color.FromRgb(103, 232, 249),
                HoverSubColor = Color.FromRgb(236, 254, 255),
                HubInnerColor = Color.FromRgb(8, 32, 50),
                HubOuterColor = Color.FromRgb(4, 15, 26),
                HubBorderColor = Color.FromRgb(34, 211, 238),
                HubInnerRingColor = Color.FromArgb(90, 34, 211, 238),
                AccentColor = Color.FromRgb(6, 182, 212),
                OuterRingColor = Color.FromArgb(95, 34, 211, 238),
                ShowTachTicks = false, DashedOuterRing = true, DefaultHubLabel = "HUD"
            },
            new WheelTheme()
            {
                Id = "liquidglass", Name = "Liquid Glass",
                WedgeFill = Color.FromArgb(74, 245, 250, 255),
                WedgeHoverFill = Color.FromArgb(132, 255, 255, 255),
                WedgeStroke = Color.FromArgb(155, 255, 255, 255),
                WedgeHoverStroke = Colors.White,
                TitleColor = Colors.White,
                HoverTitleColor = Colors.White,
                SubColor = Color.FromArgb(225, 241, 245, 249),
                HoverSubColor = Colors.White,
                HubInnerColor = Color.FromArgb(125, 255, 255, 255),
                HubOuterColor = Color.FromArgb(62, 215, 232, 250),
                HubBorderColor = Color.FromArgb(195, 255, 255, 255),
                HubInnerRingColor = Color.FromArgb(110, 255, 255, 255),
                AccentColor = Color.FromRgb(125, 211, 252),
                OuterRingColor = Color.FromArgb(115, 255, 255, 255),
                ShowTachTicks = false, DashedOuterRing = false, IsLiquidGlass = true, DefaultHubLabel = "HUB"
            },
            new WheelTheme()
            {
                Id = "glass", Name = "Frosted Glass",
                WedgeFill = Color.FromArgb(182, 28, 35, 50),
                WedgeHoverFill = Color.FromArgb(215, 56, 189, 248),
                WedgeStroke = Color.FromArgb(88, 255, 255, 255),
                WedgeHoverStroke = Color.FromRgb(255, 255, 255),
                TitleColor = Colors.White,
                HoverTitleColor = Colors.White,
                SubColor = Color.FromArgb(200, 226, 232, 240),
                HoverSubColor = Colors.White,
                HubInnerColor = Color.FromArgb(215, 34, 42, 60),
                HubOuterColor = Color.FromArgb(215, 18, 24, 38),
                HubBorderColor = Color.FromArgb(165, 255, 255, 255),
                HubInnerRingColor = Color.FromArgb(70, 56, 189, 248),
                AccentColor = Color.FromRgb(56, 189, 248),
                OuterRingColor = Color.FromArgb(75, 255, 255, 255),
                ShowTachTicks = false, DashedOuterRing = false, DefaultHubLabel = "HUB"
            },
            new WheelTheme()
            {
                Id = "light", Name = "Light Minimal",
                WedgeFill = Color.FromArgb(236, 242, 245, 249),
                WedgeHoverFill = Color.FromArgb(245, 37, 99, 235),
                WedgeStroke = Color.FromArgb(55, 15, 23, 42),
                WedgeHoverStroke = Color.FromRgb(147, 197, 253),
                TitleColor = Color.FromRgb(15, 23, 42),
                HoverTitleColor = Colors.White,
                SubColor = Color.FromRgb(100, 116, 139),
                HoverSubColor = Color.FromRgb(219, 234, 254),
                HubInnerColor = Color.FromRgb(255, 255, 255),
                HubOuterColor = Color.FromRgb(230, 235, 242),
                HubBorderColor = Color.FromRgb(37, 99, 235),
                HubInnerRingColor = Color.FromArgb(65, 37, 99, 235),
                AccentColor = Color.FromRgb(37, 99, 235),
                OuterRingColor = Color.FromArgb(65, 15, 23, 42),
                ShowTachTicks = false, DashedOuterRing = false, DefaultHubLabel = "HUB"
            },
            new WheelTheme()
            {
                Id = "synthwave", Name = "Synthwave",
                WedgeFill = Color.FromArgb(232, 24, 14, 42),
                WedgeHoverFill = Color.FromArgb(228, 219, 39, 119),
                WedgeStroke = Color.FromArgb(100, 236, 72, 153),
                WedgeHoverStroke = Color.FromRgb(34, 211, 238),
                TitleColor = Color.FromRgb(253, 242, 248),
                HoverTitleColor = Colors.White,
                SubColor = Color.FromRgb(244, 114, 182),
                HoverSubColor = Color.FromRgb(165, 243, 252),
                HubInnerColor = Color.FromRgb(42, 18, 68),
                HubOuterColor = Color.FromRgb(18, 8, 34),
                HubBorderColor = Color.FromRgb(236, 72, 153),
                HubInnerRingColor = Color.FromArgb(95, 34, 211, 238),
                AccentColor = Color.FromRgb(236, 72, 153),
                OuterRingColor = Color.FromArgb(85, 34, 211, 238),
                ShowTachTicks = false, DashedOuterRing = true, DefaultHubLabel = "WAVE"
            },
            new WheelTheme()
            {
                Id = "espresso", Name = "Espresso Gold",
                WedgeFill = Color.FromArgb(238, 30, 24, 18),
                WedgeHoverFill = Color.FromArgb(235, 180, 83, 9),
                WedgeStroke = Color.FromArgb(85, 245, 198, 122),
                WedgeHoverStroke = Color.FromRgb(253, 224, 71),
                TitleColor = Color.FromRgb(254, 243, 199),
                HoverTitleColor = Colors.White,
                SubColor = Color.FromRgb(217, 155, 78),
                HoverSubColor = Color.FromRgb(254, 249, 195),
                HubInnerColor = Color.FromRgb(44, 34, 24),
                HubOuterColor = Color.FromRgb(20, 16, 12),
                HubBorderColor = Color.FromRgb(217, 119, 6),
                HubInnerRingColor = Color.FromArgb(80, 251, 191, 36),
                AccentColor = Color.FromRgb(217, 119, 6),
                OuterRingColor = Color.FromArgb(65, 245, 198, 122),
                ShowTachTicks = false, DashedOuterRing = false, DefaultHubLabel = "HUB"
            }
        };

        /// <summary>
        /// Returns a theme for the given id, optionally recolored around a custom accent. Lookup is
        /// case-insensitive, and a null, blank or unknown id yields the first entry in All. A
        /// custom accent replaces four colors and leaves the rest of the base theme as it is.
        /// </summary>
        public static WheelTheme Get(string id, string customAccentHex = null)
        {
            // Migration alias: the legacy GT3 Hub preset's content ids map to Redline
            if (string.Equals(id, "gt3", StringComparison.OrdinalIgnoreCase)) id = "redline";
            // Default chosen before the search so a failed match or a blank id still returns a
            // usable theme.
            WheelTheme baseTheme = All[0];
            if (!string.IsNullOrWhiteSpace(id))
            {
                // Linear scan with early exit: the first case-insensitive match wins.
                foreach (WheelTheme candidate in All)
                {
                    if (candidate.Id.Equals(id, StringComparison.OrdinalIgnoreCase))
                    {
                        baseTheme = candidate;
                        break;
                    }
                }
            }
            // The accent overrides below are written to the Clone result, never to the entry in
            // All, so repeated calls with different accents each start from the preset colors.
            WheelTheme theme = baseTheme.Clone();
            // Null, empty or whitespace accent strings skip recoloring entirely and return the
            // plain preset.
            if (!string.IsNullOrWhiteSpace(customAccentHex))
            {
                try
                {
                    // ColorConverter accepts the usual WPF color strings such as "#RRGGBB",
                    // "#AARRGGBB" or named colors. It throws on text it cannot parse, and the
                    // empty catch then returns the unmodified clone, because the throw happens
                    // before any field is assigned.
                    Color c = (Color)ColorConverter.ConvertFromString(customAccentHex);
                    theme.AccentColor = c;
                    theme.HubBorderColor = c;
                    // Liquid glass keeps the accent hue but at a fixed alpha of 138 so the
                    // wallpaper still shows through. Other themes darken each channel to 85% at
                    // alpha 232. For example, accent #3366CC (51,102,204) becomes (43,86,173)
                    // after truncation.
                    theme.WedgeHoverFill = theme.IsLiquidGlass
                        ? Color.FromArgb(138, c.R, c.G, c.B)
                        : Color.FromArgb(232, (byte)Math.Max(0, c.R * 0.85), (byte)Math.Max(0, c.G * 0.85), (byte)Math.Max(0, c.B * 0.85));
                    // The hover stroke brightens each channel by 55, clamped at 255. For #3366CC
                    // this gives (106,157,255), since 204+55=259 is capped.
                    theme.WedgeHoverStroke = Color.FromRgb(
                        (byte)Math.Min(255, c.R + 55),
                        (byte)Math.Min(255, c.G + 55),
                        (byte)Math.Min(255, c.B + 55));
                }
                catch { }
            }
            return theme;
        }

        /// <summary>
        /// Samples the dominant accent color across the desktop wallpaper — but NOT behind
        /// the Dock's own window rect (otherwise the Dock would paint itself from its own
        /// background and produce a flat grey-blue instead of a wallpaper-matched accent).
        /// Returns a hex color string, or "#DC2626" as the fallback (Redline red).
        /// </summary>
        public static string SampleScreenAccentHex(Rect? excludeWindowRect = null)
        {
            // Any failure in capture or analysis (no primary screen, GDI errors, no session
            // desktop) falls through the empty catch to the fixed fallback at the end.
            try
            {
                // The capture is in pixels; SystemParameters and the window rect are in DPI-scaled units.
                int width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                // PrimaryScreen bounds are in physical pixels, matching the bitmap that
                // CopyFromScreen fills.
                int height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
                // A degenerate screen size would make both the Bitmap constructor and the scale
                // division meaningless, so it returns early.
                if (width <= 0 || height <= 0) return "#DC2626";
                // Converts pixels to WPF device-independent units. For example, a 2880-pixel-wide
                // screen reporting 1920 units gives scale 1.5, so pixel x=300 is tested against
                // the exclusion rect at 200.
                double scale = width / SystemParameters.PrimaryScreenWidth;

                // Both the bitmap and the Graphics wrap GDI handles, so the using blocks release
                // them even when sampling throws.
                using (System.Drawing.Bitmap screenshot = new System.Drawing.Bitmap(width, height))
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(screenshot))
                {
                    // Copies the whole primary screen, which includes any windows on top of the
                    // wallpaper, not only the wallpaper itself.
                    g.CopyFromScreen(0, 0, 0, 0, new System.Drawing.Size(width, height));

                    // Four maps keyed by the same hue bucket. hueCount holds a saturation-weighted
                    // score used to pick the winner, and the sum maps hold unweighted channel
                    // totals used to build the output color.
                    Dictionary<int, int> hueCount = new Dictionary<int, int>();
                    Dictionary<int, long> sumRed = new Dictionary<int, long>();
                    Dictionary<int, long> sumGreen = new Dictionary<int, long>();
                    Dictionary<int, long> sumBlue = new Dictionary<int, long>();

                    // Samples on a grid of roughly 56 columns by 36 rows, but never closer than 14
                    // pixels. For example, 1920x1080 gives stepX 34 and stepY 30, so about 1,800
                    // pixels are read.
                    int stepX = Math.Max(14, width / 56);
                    int stepY = Math.Max(14, height / 36);
                    // Starts 30 pixels in from the top, left and right, and stops 55 from the
                    // bottom, so screen edges and the bottom band stay out of the sample.
                    for (int y = 30; y < height - 55; y += stepY)
                    {
                        for (int x = 30; x < width - 30; x += stepX)
                        {
                            // The excluded rect is in WPF units, so the pixel coordinates are
                            // divided by scale before the Contains test.
                            if (excludeWindowRect.HasValue && excludeWindowRect.Value.Contains(x / scale, y / scale)) continue;
                            System.Drawing.Color px = screenshot.GetPixel(x, y);
                            float saturation = px.GetSaturation();
                            float brightness = px.GetBrightness();
                            // Greys and washed-out pixels carry little hue, so only pixels with
                            // saturation of at least 0.35 count.
                            if (saturation < 0.35f) continue;
                            // Near-black and near-white pixels are dropped because their hue is
                            // unstable. Only brightness between 0.2 and 0.85 inclusive passes.
                            if (brightness < 0.2f || brightness > 0.85f) continue;
                            // GetHue returns degrees in [0,360), so dividing by 20 gives buckets 0
                            // to 17. For example, a hue of 215 lands in bucket 10.
                            int hueBucket = (int)(px.GetHue() / 20f);
                            // More saturated pixels add more to a bucket's score. A pixel with
                            // saturation 0.6 adds 60, and one at 0.35 adds 35.
                            int weight = (int)(saturation * 100);
                            // First hit for a bucket initializes all four maps together, so the
                            // keys in the sum maps always match those in hueCount.
                            if (!hueCount.ContainsKey(hueBucket))
                            {
                                hueCount[hueBucket] = 0;
                                sumRed[hueBucket] = 0;
                                sumGreen[hueBucket] = 0;
                                sumBlue[hueBucket] = 0;
                            }
                            hueCount[hueBucket] += weight;
                            sumRed[hueBucket] += px.R;
                            sumGreen[hueBucket] += px.G;
                            sumBlue[hueBucket] += px.B;
                        }
                    }

                    // Starting at -1 with a score of 0 means that if no pixel passed the filters,
                    // no bucket is chosen and the fallback is returned.
                    int bestBucket = -1;
                    int bestScore = 0;
                    foreach (var entry in hueCount)
                    {
                        // A strict greater-than keeps the first bucket seen on a tie. Dictionary
                        // enumeration order decides which one that is.
                        if (entry.Value > bestScore)
                        {
                            bestScore = entry.Value;
                            bestBucket = entry.Key;
                        }
                    }

                    if (bestBucket >= 0)
                    {
                        long totalRed = sumRed[bestBucket];
                        long totalGreen = sumGreen[bestBucket];
                        long totalBlue = sumBlue[bestBucket];
                        // The channels are scaled so the largest total maps to 225 and the others
                        // keep their ratio to it. For example, totals (900,300,150) give
                        // (225,75,37). Max(1, ...) guards the division if all totals were zero.
                        long largestTotal = Math.Max(1, Math.Max(totalRed, Math.Max(totalGreen, totalBlue)));
                        byte red = (byte)Math.Min(235, totalRed * 225 / largestTotal);
                        byte green = (byte)Math.Min(235, totalGreen * 225 / largestTotal);
                        byte blue = (byte)Math.Min(235, totalBlue * 225 / largestTotal);
                        // Formats as uppercase "#RRGGBB", which is a form Get's ColorConverter
                        // call accepts as customAccentHex.
                        return string.Format("#{0:X2}{1:X2}{2:X2}", red, green, blue);
                    }
                }
            }
            catch { }

            return "#DC2626";
        }

        /// <summary>
        /// Builds a fresh brush on every call, so callers get independent instances rather than a
        /// shared brush.
        /// </summary>
        public static Brush CreateWedgeBrush(WheelTheme theme, bool hover)
        {
            // Liquid glass draws a diagonal gradient from a whiter edge to the fill color instead
            // of a flat fill.
            if (theme.IsLiquidGlass)
            {
                Color fill = hover ? theme.WedgeHoverFill : theme.WedgeFill;
                // The edge is white and more opaque than the fill, capped at alpha 230. The
                // resting fill alpha of 74 gives an edge alpha of 132, and the hover alpha of 132
                // gives 190.
                Color edge = Color.FromArgb((byte)Math.Min(230, fill.A + 58), 255, 255, 255);
                // The inner stop keeps the fill's RGB but is slightly more transparent, floored at
                // alpha 34. This gives 56 for the resting fill and 114 for hover.
                Color inner = Color.FromArgb((byte)Math.Max(34, fill.A - 18), fill.R, fill.G, fill.B);
                return new LinearGradientBrush(edge, inner,
                    new Point(0.15, 0.0), new Point(0.85, 1.0));
            }
            // Non-glass themes paint wedges with the plain fill or the hover fill.
            return new SolidColorBrush(hover ? theme.WedgeHoverFill : theme.WedgeFill);
        }

        /// <summary>
        /// Liquid glass gets a diagonal linear gradient for a sheen effect. Other themes get a
        /// radial gradient from the inner color at the center to the outer color at the rim.
        /// </summary>
        public static Brush CreateHubBrush(WheelTheme theme)
        {
            if (theme.IsLiquidGlass)
            {
                return new LinearGradientBrush(theme.HubInnerColor, theme.HubOuterColor,
                    new Point(0.2, 0.0), new Point(0.8, 1.0));
            }
            return new RadialGradientBrush(theme.HubInnerColor, theme.HubOuterColor);
        }

        // ---- Dark-styled ContextMenu factory (replaces the stock white/blue right-click menus) ----
        private static readonly Style DarkContextMenuStyle = (Style)XamlReader.Parse(@"
            <Style xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
                   xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' TargetType='ContextMenu'>
                <Setter Property='Background' Value='#14171E'/>
                <Setter Property='BorderBrush' Value='#2E3442'/>
                <Setter Property='BorderThickness' Value='1'/>
                <Setter Property='Padding' Value='4'/>
                <Setter Property='Template'>
                    <Setter.Value>
                        <ControlTemplate TargetType='ContextMenu'>
                            <Border Background='{TemplateBinding Background}'
                                    BorderBrush='{TemplateBinding BorderBrush}'
                                    BorderThickness='{TemplateBinding BorderThickness}'
                                    CornerRadius='9' Padding='{TemplateBinding Padding}'>
                                <Border.Effect>
                                    <DropShadowEffect Color='Black' BlurRadius='18' ShadowDepth='4' Opacity='0.55'/>
                                </Border.Effect>
                                <StackPanel IsItemsHost='True' KeyboardNavigation.DirectionalNavigation='Cycle'/>
                            </Border>
                        </ControlTemplate>
                    </Setter.Value>
                </Setter>
            </Style>");

        /// <summary>
        /// Replaces the default MenuItem template. The check mark is a separate TextBlock that
        /// appears only through the IsChecked trigger, and highlighting recolors the inner Border
        /// rather than the item's Background.
        /// </summary>
        private static readonly Style DarkMenuItemStyle = (Style)XamlReader.Parse(@"
            <Style xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
                   xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' TargetType='MenuItem'>
                <Setter Property='Foreground' Value='#E2E8F0'/>
                <Setter Property='FontFamily' Value='Segoe UI'/>
                <Setter Property='FontSize' Value='12'/>
                <Setter Property='Padding' Value='10,6,14,6'/>
                <Setter Property='Cursor' Value='Hand'/>
                <Setter Property='Template'>
                    <Setter.Value>
                        <ControlTemplate TargetType='MenuItem'>
                            <Border x:Name='bd' Background='Transparent' CornerRadius='6' Padding='{TemplateBinding Padding}'>
                                <DockPanel>
                                    <TextBlock x:Name='chk' DockPanel.Dock='Left' Text='✓' Width='16'
                                               Foreground='#FACC15' FontWeight='Bold'
                                               Visibility='Collapsed' VerticalAlignment='Center'/>
                                    <ContentPresenter ContentSource='Header' VerticalAlignment='Center'/>
                                </DockPanel>
                            </Border>
                            <ControlTemplate.Triggers>
                                <Trigger Property='IsChecked' Value='True'>
                                    <Setter TargetName='chk' Property='Visibility' Value='Visible'/>
                                </Trigger>
                                <Trigger Property='IsHighlighted' Value='True'>
                                    <Setter TargetName='bd' Property='Background' Value='#252B38'/>
                                    <Setter Property='Foreground' Value='#FFFFFF'/>
                                </Trigger>
                            </ControlTemplate.Triggers>
                        </ControlTemplate>
                    </Setter.Value>
                </Setter>
            </Style>");

        /// <summary>
        /// Registering DarkMenuItemStyle in the menu's Resources under the MenuItem type makes it
        /// the implicit style for every MenuItem inside this menu. Items added later pick it up
        /// without setting Style themselves.
        /// </summary>
        public static ContextMenu CreateDarkContextMenu()
        {
            return new ContextMenu
            {
                Style = DarkContextMenuStyle,
                Resources = { { typeof(MenuItem), DarkMenuItemStyle } }
            };
        }

        /// <summary>
        /// A 1-unit line at low alpha over the dark menu background, inset 6 units on each side to
        /// line up with the rounded item borders.
        /// </summary>
        public static Separator CreateDarkSeparator()
        {
            return new Separator
            {
                Background = new SolidColorBrush(Color.FromArgb(35, 255, 255, 255)),
                Margin = new Thickness(6, 4, 6, 4),
                Height = 1
            };
        }
    }

    /// <summary>Synthesized UI sounds (no external asset files needed). These are
    /// per-control players so each action gets its own distinct sound.</summary>
    public static class SoundEffects
    {
        /// <summary>
        /// Each player is built once when the class initializes. The arguments are start frequency,
        /// end frequency, length in milliseconds and volume, so hover is a short downward chirp and
        /// open is a longer upward sweep.
        /// </summary>
        private static readonly System.Media.SoundPlayer HoverPlayer = CreatePlayer(880, 620, 18, 0.08);
        private static readonly System.Media.SoundPlayer OpenPlayer  = CreatePlayer(340, 680, 52, 0.11);
        private static readonly System.Media.SoundPlayer ClickPlayer = CreatePlayer(560, 420, 32, 0.12);

        /// <summary>
        /// Callers pass their sound setting in directly, so muting needs no state here. A null
        /// player means tone creation failed and the call does nothing.
        /// </summary>
        public static void PlayHover(bool enabled)
        {
            if (!enabled || HoverPlayer == null) return;
            // SoundPlayer.Play returns without waiting for the sound to finish. Any playback
            // exception is swallowed so a sound problem never interrupts the UI action.
            try { HoverPlayer.Play(); } catch { }
        }

        public static void PlayOpen(bool enabled)
        {
            if (!enabled || OpenPlayer == null) return;
            try { OpenPlayer.Play(); } catch { }
        }

        public static void PlayClick(bool enabled)
        {
            if (!enabled || ClickPlayer == null) return;
            try { ClickPlayer.Play(); } catch { }
        }

        /// <summary>
        /// Returns null instead of throwing. A static field initializer that threw would make the
        /// whole class unusable, while a null player only silences that one sound.
        /// </summary>
        private static System.Media.SoundPlayer CreatePlayer(double startFreq, double endFreq, int durationMs, double volume)
        {
            try
            {
                byte[] data = GenerateToneWav(startFreq, endFreq, durationMs, volume);
                // The MemoryStream is created read-only over the generated bytes, and Load reads
                // it now so the first Play does not pay the loading cost.
                System.Media.SoundPlayer player = new System.Media.SoundPlayer(new System.IO.MemoryStream(data, false));
                player.Load();
                return player;
            }
            catch { return null; }
        }

        /// <summary>
        /// Writes a complete 44-byte-header PCM WAV file for 16-bit mono audio, followed by a sine
        /// tone whose frequency glides linearly from startFreq to endFreq.
        /// </summary>
        private static byte[] GenerateToneWav(double startFreq, double endFreq, int durationMs, double volume)
        {
            int sampleRate = 22050;
            // Integer math truncates. For example, 18 ms at 22050 Hz gives 396 samples, so
            // dataSize is 792 bytes.
            int sampleCount = sampleRate * durationMs / 1000;
            int dataSize = sampleCount * 2;
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(44 + dataSize))
            using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms))
            {
                // BinaryWriter writes these ASCII chars as one byte each and the ints and shorts
                // in little-endian order, which is the layout the RIFF/WAVE format expects.
                bw.Write(new char[] { 'R', 'I', 'F', 'F' });
                // RIFF chunk size counts everything after this field: the 36 remaining header
                // bytes plus the sample data.
                bw.Write(36 + dataSize);
                bw.Write(new char[] { 'W', 'A', 'V', 'E' });
                bw.Write(new char[] { 'f', 'm', 't', ' ' });
                // A fmt chunk size of 16 and format tag 1 declare uncompressed PCM. The next short
                // is the channel count of 1.
                bw.Write(16);
                bw.Write((short)1);
                bw.Write((short)1);
                bw.Write(sampleRate);
                // The byte rate and block align follow from one channel of 2-byte samples: byte
                // rate is sampleRate×2 and block align is 2.
                bw.Write(sampleRate * 2);
                bw.Write((short)2);
                bw.Write((short)16);
                bw.Write(new char[] { 'd', 'a', 't', 'a' });
                bw.Write(dataSize);

                // Phase is accumulated from each sample's current frequency rather than computed
                // as freq×time. This keeps the waveform continuous while the frequency sweeps and
                // avoids clicks.
                double phase = 0.0;
                for (int i = 0; i < sampleCount; i++)
                {
                    double progress = (double)i / sampleCount;
                    double freq = startFreq + (endFreq - startFreq) * progress;
                    // The envelope rises along a quarter sine over the first eighth of the tone,
                    // then decays by (1−progress)^2.2. For example, at progress 0.5 the decay
                    // factor is about 0.22.
                    double envelope = Math.Sin(Math.Min(1.0, progress * 8.0) * Math.PI * 0.5) * Math.Pow(1.0 - progress, 2.2);
                    phase += 2.0 * Math.PI * freq / sampleRate;
                    double sample = Math.Sin(phase) * envelope * volume;
                    // The sample is clamped to [-1,1] before scaling to the 16-bit range, so an
                    // oversized volume would clip instead of wrapping around in the short cast.
                    short sampleValue = (short)(Math.Max(-1.0, Math.Min(1.0, sample)) * short.MaxValue);
                    bw.Write(sampleValue);
                }
                // ToArray copies the buffered bytes out before the using blocks dispose the stream
                // and writer.
                return ms.ToArray();
            }
        }
    }

    /// <summary>Canonical definition of a built-in dial action.</summary>
    public class BuiltInActionDef
    {
        /// <summary>
        /// Target identifies what the built-in action acts on. Label, Subtitle and Glyph hold the
        /// texts and symbol shown for it.
        /// </summary>
        public string Target { get; set; }
        public string Label { get; set; }
        public string Subtitle { get; set; }
        public string Glyph { get; set; }
    }
}
