/*
 * Checks three app-level behaviours against the real registry and the native core. The main window
 * position must round-trip through the settings. The auto-update switch must be read with the
 * current user's value winning over the local machine's. Device-list rows must show only the
 * buttons that fit each receiver and connection. Dispose removes the settings key from both hives
 * after each test, and DeleteSubKeyTree with false does not throw when the key is absent, so every
 * test starts with nothing stored.
 */
using System;
using System.Linq;
using ElriBex;
using Microsoft.Win32;
using Xunit;

namespace DittoDirector.Tests
{
    public class AppTests : IDisposable
    {
        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(DittoDirectorSettings.RegistryPath, false);
            Registry.LocalMachine.DeleteSubKeyTree(DittoDirectorSettings.RegistryPath, false);
        }

        [Fact]
        public void MainWindowPositionIsKeptInTheRegistry()
        {
            // This assert relies on the previous test's Dispose having cleared the key, since a
            // value left in the registry would make it non-null.
            Assert.Null(DittoDirectorSettings.MainWindowPos);

            DittoDirectorSettings.MainWindowPos = new WindowPosition(120, 80, 420, 560);
            // SaveSettings must report success before the read-back, which then compares all four
            // numbers: left 120, top 80, width 420 and height 560.
            Assert.True(DittoDirectorSettings.SaveSettings());

            var saved = DittoDirectorSettings.MainWindowPos;
            Assert.Equal(new[] { 120d, 80, 420, 560 }, new[] { saved.Left, saved.Top, saved.Width, saved.Height });
        }

        [Fact]
        public void DisableAutoUpdatesIsReadFromCurrentUserThenLocalMachine()
        {
            Assert.False(DittoDirectorRegistrySettings.DisableAutoUpdates);

            // The value is stored as the string "1" here and as "False" below, so the setting has
            // to parse both digits and words; the user's "False" then overrides the machine's "1".
            ZaltefenWindowsRegistry.Write(RegistryRootKeys.HKEY_LOCAL_MACHINE, DittoDirectorSettings.RegistryPath, "DisableAutoUpdates", "1", RegistryValueKind.String, true);
            Assert.True(DittoDirectorRegistrySettings.DisableAutoUpdates);

            ZaltefenWindowsRegistry.Write(RegistryRootKeys.HKEY_CURRENT_USER, DittoDirectorSettings.RegistryPath, "DisableAutoUpdates", "False", RegistryValueKind.String, true);
            Assert.False(DittoDirectorRegistrySettings.DisableAutoUpdates);
        }

        [Fact]
        public void DeviceRowsOfferTheButtonsThatApply()
        {
            // ConnectedToBoardRoom asserts the whole connect sequence before returning, and
            // disposing the recorder deletes its rooms file.
            using (var recorder = DittoDirectorNativeTests.ConnectedToBoardRoom())
            {
                // Flattens each receiver followed by its own connections into one sequence and
                // renders each row as name, colon and the buttons shown. A Prompt device yields "
                // approve deny", a ConnectAndShow or ConnectAndHide device only " deny", and the
                // receiver marked no in the rooms text yields " not found".
                var rows = recorder.Native.GetDevices()
                    .SelectMany(receiver => new[] { new DeviceListBoxItem(receiver) }.Concat(receiver.Connections.Select(c => new DeviceListBoxItem(c))))
                    .Select(row => row.Name + ":" + (row.ShowReceiverNotFound ? " not found" : "") + (row.ShowApprove ? " approve" : "") + (row.ShowDeny ? " deny" : ""));

                Assert.Equal(new[]
                {
                    "Board Room TV:", "Alice's Laptop: deny", "Bob's Phone: approve deny",
                    "Board Room Projector:", "Carol's Tablet: deny", "Dan's Phone: approve deny",
                    "Lobby Display: not found",
                }, rows);
            }
        }
    }
}
