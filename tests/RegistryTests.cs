/*
 * Exercises the registry wrapper against the real hives. Each test instance uses its own subkey
 * named with a fresh GUID, so tests never share keys and Dispose can remove that tree from both
 * hives. The tests cover writing, reading, enumerating and deleting values, the lookup order when
 * both hives are asked, and the calls that are refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElriBex;
using Microsoft.Win32;
using Xunit;

namespace DittoDirector.Tests
{
    public class RegistryTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so each test instance gets a fresh
        /// key under a common parent.
        /// </summary>
        private readonly string subDirectory = @"SOFTWARE\DittoDirectorTests\" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(subDirectory, false);
            Registry.LocalMachine.DeleteSubKeyTree(subDirectory, false);
        }

        [Fact]
        public void WrittenValueIsReadEnumeratedAndDeleted()
        {
            Assert.True(ZaltefenWindowsRegistry.Write(RegistryRootKeys.HKEY_CURRENT_USER, subDirectory, "Name", "Ditto", RegistryValueKind.String, true));
            // The DWord is read back below as the int 3.
            Assert.True(ZaltefenWindowsRegistry.Write(RegistryRootKeys.HKEY_CURRENT_USER, subDirectory, "Count", 3, RegistryValueKind.DWord));
            Assert.True(ZaltefenWindowsRegistry.Write(RegistryRootKeys.HKEY_CURRENT_USER, subDirectory + @"\AutoUpdate", "DidRunOnce", "True", RegistryValueKind.String, true));

            RegistryRootKeys foundIn;
            // The out argument names the hive the value was found in.
            Assert.Equal("Ditto", ZaltefenWindowsRegistry.Read(RegistryRootKeys.HKEY_CURRENT_USER, subDirectory, "Name", out foundIn));
            Assert.Equal(RegistryRootKeys.HKEY_CURRENT_USER, foundIn);

            // The returned dictionary holds stored values and, for a subkey such as AutoUpdate, a
            // nested dictionary of that subkey's values, which the OfType filter picks out.
            var values = ZaltefenWindowsRegistry.GetAllValues(RegistryRootKeys.HKEY_CURRENT_USER, subDirectory);
            Assert.Equal("Ditto", values["Name"]);
            Assert.Equal(3, values["Count"]);
            Assert.Equal("True", values.Values.OfType<Dictionary<string, object>>().Single()["DidRunOnce"]);

            Assert.True(ZaltefenWindowsRegistry.Delete(RegistryRootKeys.HKEY_CURRENT_USER, subDirectory, "Name"));
            // After Delete the value is gone, and Read returns null.
            Assert.Null(ZaltefenWindowsRegistry.Read(RegistryRootKeys.HKEY_CURRENT_USER, subDirectory, "Name"));
        }

        [Fact]
        public void CurrentUserIsReadBeforeLocalMachine()
        {
            // The combined root reads the current user first and falls back to the local machine.
            // With only a machine value it returns that value and reports that hive; once a user
            // value exists, the user value wins.
            Assert.True(ZaltefenWindowsRegistry.Write(RegistryRootKeys.HKEY_LOCAL_MACHINE, subDirectory, "Setting", "machine", RegistryValueKind.String, true));

            RegistryRootKeys foundIn;
            Assert.Equal("machine", ZaltefenWindowsRegistry.Read(RegistryRootKeys.HKEY_CURRENT_USER_AND_LOCAL_MACHINE, subDirectory, "Setting", out foundIn));
            Assert.Equal(RegistryRootKeys.HKEY_LOCAL_MACHINE, foundIn);

            Assert.True(ZaltefenWindowsRegistry.Write(RegistryRootKeys.HKEY_CURRENT_USER, subDirectory, "Setting", "user", RegistryValueKind.String, true));
            Assert.Equal("user", ZaltefenWindowsRegistry.Read(RegistryRootKeys.HKEY_CURRENT_USER_AND_LOCAL_MACHINE, subDirectory, "Setting", out foundIn));
            Assert.Equal(RegistryRootKeys.HKEY_CURRENT_USER, foundIn);
        }

        [Fact]
        public void WritesThatNameNoSingleHiveAreRefused()
        {
            // The combined root and the unknown root name no single hive to write to, so both
            // writes return false.
            Assert.False(ZaltefenWindowsRegistry.Write(RegistryRootKeys.HKEY_CURRENT_USER_AND_LOCAL_MACHINE, subDirectory, "Setting", "both"));
            Assert.False(ZaltefenWindowsRegistry.Write(RegistryRootKeys.UNKNONWN, subDirectory, "Setting", "none"));
            // Nothing was ever written under the local machine in this test, so deleting the value
            // returns false.
            Assert.False(ZaltefenWindowsRegistry.Delete(RegistryRootKeys.HKEY_LOCAL_MACHINE, subDirectory, "Setting"));
        }
    }
}
