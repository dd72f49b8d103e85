/*
 * Defines the serialized configuration model. It holds wheel entries that may nest, named profiles
 * carrying their own settings and item list, and a root configuration whose fields hold the live
 * copy of the active profile. EnsureProfilesSynced runs after deserialization to guarantee at
 * least one profile and to load the active one into the root. SyncActiveProfileFromRoot copies
 * root edits back before saving, and SwitchProfile does both in turn. Copies in either direction
 * replace a blank hotkey display, an orb scale of 0.4 or less and a zero hotkey key with defaults.
 */
using System;
using System.Collections.Generic;

namespace IxleLin
{
    /// <summary>
    /// An entry's kind is derived, not stored. A non-blank PortalPath makes it a portal and a
    /// non-empty LaunchTargets makes it a workflow, and both take precedence over Children.
    /// </summary>
    public class WheelItem
    {
        public string Label { get; set; }
        public string Subtitle { get; set; }
        public string Target { get; set; }
        public string CustomIconPath { get; set; }
        public string PortalPath { get; set; }
        public List<string> LaunchTargets { get; set; }
        public List<WheelItem> Children { get; set; }

        public bool IsPortal { get { return !string.IsNullOrWhiteSpace(PortalPath); } }
        public bool IsWorkflow { get { return LaunchTargets != null && LaunchTargets.Count > 0; } }
        /// <summary>
        /// Portal and workflow win over children. Otherwise an item is a folder if it has children,
        /// or if it has a blank Target and a non-null Children list. Example: Target "" with an
        /// empty Children list is a folder, while Target "" with Children null is not.
        /// </summary>
        public bool IsFolder
        {
            get
            {
                if (IsPortal || IsWorkflow) return false;
                return (Children != null && Children.Count > 0) || (string.IsNullOrWhiteSpace(Target) && Children != null);
            }
        }
    }

    /// <summary>
    /// JavaScriptSerializer creates instances through this parameterless constructor, so fields
    /// absent from the JSON keep these defaults.
    /// </summary>
    public class HubProfile
    {
        public string Name { get; set; }
        public string Theme { get; set; }
        public string CustomAccentHex { get; set; }
        public string HubTitle { get; set; }
        public string HubSubtitle { get; set; }
        public double OrbScale { get; set; }
        public bool AutoFadeOrb { get; set; }
        public bool ShowClockOnOrb { get; set; }
        public bool EnableHotkey { get; set; }
        public uint HotkeyModifiers { get; set; }
        public uint HotkeyKey { get; set; }
        public string HotkeyDisplay { get; set; }
        public bool EnableSounds { get; set; }
        public List<WheelItem> Items { get; set; }

        public HubProfile()
        {
            Name = "Main";
            Theme = "gt3";
            CustomAccentHex = "";
            HubTitle = "";
            HubSubtitle = "OPEN";
            OrbScale = 1.0;
            AutoFadeOrb = false;
            ShowClockOnOrb = false;
            EnableHotkey = false;
            HotkeyModifiers = 0x1;
            HotkeyKey = 0x20;
            HotkeyDisplay = "Alt + Space";
            EnableSounds = true;
            Items = new List<WheelItem>();
        }
    }

    /// <summary>
    /// Root fields mirror the active profile and are the ones the program edits. OrbX, OrbY,
    /// HasCustomPosition, AlwaysOnTop, CollapseOnLaunch, AutoWatchDesktop, ConfirmFolderDelete and
    /// HasCompletedOnboarding exist only here, so they are shared by every profile.
    /// </summary>
    public class HubConfig
    {
        public bool HasCompletedOnboarding { get; set; }
        public bool HasCustomPosition { get; set; }
        public double OrbX { get; set; }
        public double OrbY { get; set; }
        public double OrbScale { get; set; }
        public bool AutoFadeOrb { get; set; }
        public bool ShowClockOnOrb { get; set; }
        public bool EnableHotkey { get; set; }
        public uint HotkeyModifiers { get; set; }
        public uint HotkeyKey { get; set; }
        public string HotkeyDisplay { get; set; }
        public bool EnableSounds { get; set; }
        public bool AlwaysOnTop { get; set; }
        public bool CollapseOnLaunch { get; set; }
        public bool AutoWatchDesktop { get; set; }
        public bool ConfirmFolderDelete { get; set; }
        public string Theme { get; set; }
        public string CustomAccentHex { get; set; }
        public string HubTitle { get; set; }
        public string HubSubtitle { get; set; }
        public string ActiveProfile { get; set; }
        public List<HubProfile> Profiles { get; set; }
        public List<WheelItem> Items { get; set; }

        public HubConfig()
        {
            HasCompletedOnboarding = false;
            HasCustomPosition = false;
            OrbX = -1;
            OrbY = -1;
            OrbScale = 1.0;
            AutoFadeOrb = false;
            ShowClockOnOrb = false;
            EnableHotkey = false;
            HotkeyModifiers = 0x1;
            HotkeyKey = 0x20;
            HotkeyDisplay = "Alt + Space";
            EnableSounds = true;
            AlwaysOnTop = false;
            CollapseOnLaunch = true;
            AutoWatchDesktop = true;
            ConfirmFolderDelete = true;
            Theme = "gt3";
            CustomAccentHex = "";
            HubTitle = "";
            HubSubtitle = "OPEN";
            ActiveProfile = "Main";
            Profiles = new List<HubProfile>();
            Items = new List<WheelItem>();
        }

        /// <summary>
        /// When no profile exists, as in a file with items only at the root, this builds Main from
        /// the root fields. A non-empty root list then fills an active profile whose list is null
        /// or empty. Finally the root is reloaded from that profile, so afterwards Items and the
        /// active profile's Items are the same list object.
        /// </summary>
        public void EnsureProfilesSynced()
        {
            if (Profiles == null) Profiles = new List<HubProfile>();
            if (Profiles.Count == 0)
            {
                Profiles.Add(new HubProfile
                {
                    Name = "Main",
                    Theme = string.IsNullOrWhiteSpace(Theme) ? "gt3" : Theme,
                    CustomAccentHex = CustomAccentHex ?? "",
                    HubTitle = HubTitle ?? "",
                    HubSubtitle = HubSubtitle ?? "OPEN",
                    OrbScale = OrbScale > 0.4 ? OrbScale : 1.0,
                    AutoFadeOrb = AutoFadeOrb,
                    ShowClockOnOrb = ShowClockOnOrb,
                    EnableHotkey = EnableHotkey,
                    HotkeyModifiers = HotkeyKey > 0 ? HotkeyModifiers : 0x1u,
                    HotkeyKey = HotkeyKey > 0 ? HotkeyKey : 0x20,
                    HotkeyDisplay = !string.IsNullOrWhiteSpace(HotkeyDisplay) ? HotkeyDisplay : "Alt + Space",
                    EnableSounds = EnableSounds,
                    Items = Items ?? new List<WheelItem>()
                });
                // Any earlier ActiveProfile name is discarded, since Main is now the only profile.
                ActiveProfile = "Main";
            }

            HubProfile active = GetActiveProfile();
            if (active != null)
            {
                // Rewrites the name with the profile's own casing. An unknown name becomes the
                // first profile's name, because GetActiveProfile fell back to that profile.
                ActiveProfile = active.Name;
                bool rootHasItems = Items != null && Items.Count > 0;
                if (rootHasItems)
                {
                    if (active.Items == null || active.Items.Count == 0)
                        active.Items = Items;
                }
                LoadRootFromProfile(active);
            }
        }

        /// <summary>
        /// Points the root at the profile's own list object, creating and storing an empty one on
        /// the profile if needed, so edits to Items change the profile directly. Example: a stored
        /// OrbScale of 0.3 loads as 1.0, while 0.5 is kept.
        /// </summary>
        private void LoadRootFromProfile(HubProfile p)
        {
            Items = p.Items ?? (p.Items = new List<WheelItem>());
            Theme = string.IsNullOrWhiteSpace(p.Theme) ? "gt3" : p.Theme;
            CustomAccentHex = p.CustomAccentHex ?? "";
            HubTitle = p.HubTitle ?? "";
            HubSubtitle = p.HubSubtitle ?? "OPEN";
            OrbScale = p.OrbScale > 0.4 ? p.OrbScale : 1.0;
            AutoFadeOrb = p.AutoFadeOrb;
            ShowClockOnOrb = p.ShowClockOnOrb;
            EnableHotkey = p.EnableHotkey;
            HotkeyModifiers = p.HotkeyKey > 0 ? p.HotkeyModifiers : 0x1u;
            HotkeyKey = p.HotkeyKey > 0 ? p.HotkeyKey : 0x20;
            HotkeyDisplay = !string.IsNullOrWhiteSpace(p.HotkeyDisplay) ? p.HotkeyDisplay : "Alt + Space";
            EnableSounds = p.EnableSounds;
        }

        /// <summary>
        /// Returns the first profile whose name matches ActiveProfile, ignoring case. A blank or
        /// unmatched name falls back to the first profile, and null is returned only when there are
        /// no profiles.
        /// </summary>
        public HubProfile GetActiveProfile()
        {
            if (Profiles == null || Profiles.Count == 0) return null;
            if (!string.IsNullOrWhiteSpace(ActiveProfile))
            {
                foreach (var p in Profiles)
                    if (ActiveProfile.Equals(p.Name, StringComparison.OrdinalIgnoreCase))
                        return p;
            }
            return Profiles[0];
        }

        /// <summary>
        /// Copies the root's settings and item list into the active profile. Theme is copied as is,
        /// while the other fields get the same defaults as on load.
        /// </summary>
        public void SyncActiveProfileFromRoot()
        {
            var active = GetActiveProfile();
            if (active == null) return;
            active.Items = Items;
            active.Theme = Theme;
            active.CustomAccentHex = CustomAccentHex ?? "";
            active.HubTitle = HubTitle ?? "";
            active.HubSubtitle = HubSubtitle ?? "OPEN";
            active.OrbScale = OrbScale > 0.4 ? OrbScale : 1.0;
            active.AutoFadeOrb = AutoFadeOrb;
            active.ShowClockOnOrb = ShowClockOnOrb;
            active.EnableHotkey = EnableHotkey;
            active.HotkeyModifiers = HotkeyKey > 0 ? HotkeyModifiers : 0x1u;
            active.HotkeyKey = HotkeyKey > 0 ? HotkeyKey : 0x20;
            active.HotkeyDisplay = !string.IsNullOrWhiteSpace(HotkeyDisplay) ? HotkeyDisplay : "Alt + Space";
            active.EnableSounds = EnableSounds;
        }

        /// <summary>
        /// Saves root edits into the current profile before the lookup, so switching away keeps
        /// them. Returns false when nothing matches, leaving the root as it was after that sync.
        /// When profiles exist, profileName must not be null, as Equals is called on it.
        /// </summary>
        public bool SwitchProfile(string profileName)
        {
            SyncActiveProfileFromRoot();
            if (Profiles == null) return false;
            foreach (var p in Profiles)
            {
                if (profileName.Equals(p.Name, StringComparison.OrdinalIgnoreCase))
                {
                    ActiveProfile = p.Name;
                    LoadRootFromProfile(p);
                    return true;
                }
            }
            return false;
        }
    }
}
