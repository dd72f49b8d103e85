/*
 * Tests the system-action catalog lookup, that Execute declines targets it does not carry out
 * itself, and the run-at-startup switch stored in the current user's Run registry key.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using Xunit;

namespace IxleLin.Tests
{
    public class SystemActionsTests
    {
        [Fact]
        public void FindActionFindsCatalogTargetsOnly()
        {
            Assert.Equal("Settings", SystemActions.FindAction("__OPEN_EDITOR__").Label);
            // The lookup ignores case, and the target keeps the catalog's spelling.
            Assert.Equal("__LOCK_PC__", SystemActions.FindAction("__lock_pc__").Target);
            Assert.Null(SystemActions.FindAction("notepad.exe"));
            Assert.Null(SystemActions.FindAction(null));
            Assert.All(SystemActions.Catalog, def => Assert.StartsWith("__", def.Target));
        }

        [Fact]
        public void ExecuteLeavesTargetsItDoesNotCarryOutToTheWheel()
        {
            // The editor action is left for the wheel to handle, so Execute reports false, as it
            // does for an unknown target.
            Assert.False(SystemActions.Execute("__OPEN_EDITOR__"));
            Assert.False(SystemActions.Execute("__UNKNOWN__"));
        }

        [Fact]
        public void StartupSwitchWritesAndRemovesTheRunValue()
        {
            bool before = SystemActions.IsStartupEnabled();
            try
            {
                // This writes the real registry value, and the finally block restores whatever
                // state was there before the test.
                SystemActions.SetStartupEnabled(true);
                Assert.True(SystemActions.IsStartupEnabled());
                using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                    Assert.Equal("\"" + Process.GetCurrentProcess().MainModule.FileName + "\"", run.GetValue("DialDock"));

                SystemActions.SetStartupEnabled(false);
                Assert.False(SystemActions.IsStartupEnabled());
                // Disabling a second time, when no value exists, must not throw.
                SystemActions.SetStartupEnabled(false);
                Assert.False(SystemActions.IsStartupEnabled());
            }
            finally
            {
                SystemActions.SetStartupEnabled(before);
            }
        }
    }
}
