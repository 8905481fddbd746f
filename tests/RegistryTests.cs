/*
 * Tests RegistryHelper against the real registry. ScratchKey creates a uniquely named key under
 * the current user for each test and deletes its tree on dispose. The tests write typed values
 * through one helper and read them back through a second. They also check how missing values,
 * cleared values and absent subkeys read.
 */
using System;
using Microsoft.Win32;
using Ralviro.Registry;
using Xunit;

namespace Ralviro.Tests
{
    /// <summary>
    /// A scratch key under HKEY_CURRENT_USER for one test, removed again when the test ends.
    /// </summary>
    public sealed class ScratchKey : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance keeps parallel tests, and keys left over from earlier runs,
        /// apart.
        /// </summary>
        private readonly string _path = @"Software\RalviroTests\" + Guid.NewGuid().ToString("N");

        public ScratchKey()
        {
            Key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(_path);
        }

        public RegistryKey Key { get; private set; }

        public void Dispose()
        {
            // The handle is closed before the tree is deleted. Passing false means a key that is
            // already gone does not throw.
            Key.Close();
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(_path, false);
        }
    }

    public class RegistryTests
    {
        [Fact]
        public void WritesAndReadsValuesBack()
        {
            using (var scratch = new ScratchKey())
            {
                var helper = new RegistryHelper(scratch.Key);
                // Passing true creates the settings subkey if it does not exist, so the writes
                // below land in it.
                helper.NavigateToSubKey("settings", true);
                Guid guid = Guid.NewGuid();
                helper.SetBool("flag", true);
                helper.SetInt("count", 42);
                helper.SetString("text", "hello");
                helper.SetGuid("id", guid);

                // A second helper, navigated without create, reads the values back from the key
                // the first helper wrote.
                var reader = new RegistryHelper(scratch.Key);
                reader.NavigateToSubKey("settings", false);
                Assert.True(reader.Exists);
                Assert.Equal("settings", reader.Name);
                Assert.True(reader.GetBool("flag", false));
                Assert.Equal(42, reader.GetInt("count"));
                Assert.Equal("hello", reader.GetString("text"));
                Assert.Equal(guid, reader.GetGuid("id"));
            }
        }

        [Fact]
        public void MissingValuesAndKeysReadAsAbsent()
        {
            using (var scratch = new ScratchKey())
            {
                var helper = new RegistryHelper(scratch.Key);
                // Setting a Guid or int to null clears the value, so a later read gives null, just
                // as for a name never written.
                helper.SetGuid("cleared", null);
                Assert.Null(helper.GetInt("none"));
                Assert.Null(helper.GetGuid("none"));
                Assert.Null(helper.GetGuid("cleared"));
                helper.SetInt("count", 5);
                helper.SetInt("count", null);
                Assert.Null(helper.GetInt("count"));
                // GetBool returns the caller's default when the value is missing.
                Assert.True(helper.GetBool("none", true));
                Assert.False(helper.GetBool("none", false));

                // Navigating with create set to false to a missing subkey leaves Exists false.
                helper.NavigateToSubKey("absent", false);
                Assert.False(helper.Exists);
            }
        }
    }
}
