/*
 * Holds one named wheel appearance: WPF colors for wedges, hub and rings in normal and hover
 * states, plus a few style flags and a default hub label.
 */
using System.Windows.Media;

namespace IxleLin
{
    public class WheelTheme
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public Color WedgeFill { get; set; }
        public Color WedgeHoverFill { get; set; }
        public Color WedgeStroke { get; set; }
        public Color WedgeHoverStroke { get; set; }
        public Color TitleColor { get; set; }
        public Color HoverTitleColor { get; set; }
        public Color SubColor { get; set; }
        public Color HoverSubColor { get; set; }

        public Color HubInnerColor { get; set; }
        public Color HubOuterColor { get; set; }
        public Color HubBorderColor { get; set; }
        public Color HubInnerRingColor { get; set; }
        public Color AccentColor { get; set; }
        public Color OuterRingColor { get; set; }

        public bool ShowTachTicks { get; set; }
        public bool DashedOuterRing { get; set; }
        public bool IsLiquidGlass { get; set; }
        public string DefaultHubLabel { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, but every property is a string, a Color struct or
        /// a bool, so changing the copy's properties leaves the source theme unchanged.
        /// </summary>
        public WheelTheme Clone()
        {
            return (WheelTheme)this.MemberwiseClone();
        }
    }
}
