/*
 * Checks that CrmLogonSettingsCollection saves profiles under the current user's registry key at
 * SettingsKey, one subkey per profile, and that a new collection reads them back. The values
 * checked are name, server, user, domain, a saved password, an unsaved password and the current
 * profile. Profile names carry a fresh GUID so repeated runs do not collide. The finally block
 * deletes both profile keys and restores the previous Current Profile value.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Ralviro.Crm.Tools;
using Xunit;

namespace Ralviro.Tests
{
    public class CrmLogonSettingsTests
    {
        private const string SettingsKey = @"Software\Ralviro\Crm Logon Settings";

        [Fact]
        public void SavesProfilesAndReadsThemBack()
        {
            // Mono keeps registry key names in lower case.
            string first = "test " + Guid.NewGuid().ToString("N");
            string second = "test " + Guid.NewGuid().ToString("N");
            RegistryKey root = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(SettingsKey);
            // Saved first because SaveSettings below overwrites this value in the user's own
            // settings.
            object savedCurrent = root.GetValue("Current Profile");
            try
            {
                var profiles = new CrmLogonSettingsCollection();
                CrmLogonSettings a = profiles.Create(first);
                a.CrmServer = "crm1";
                a.UserName = "alice";
                a.Domain = "corp";
                a.IsPasswordSaved = true;
                a.Password = "secret";
                CrmLogonSettings b = profiles.Create(second);
                b.CrmServer = "crm2";
                // b leaves IsPasswordSaved unset, so its password is expected back as empty, both
                // from the collection and as the stored registry value.
                b.Password = "hidden";
                profiles.SaveAll();
                profiles.CurrentProfile = b;
                profiles.SaveSettings();

                var loaded = new CrmLogonSettingsCollection();
                // The lookup uses the upper-case name, so the test requires the collection's name
                // lookup to ignore case.
                CrmLogonSettings la = loaded[first.ToUpperInvariant()];
                Assert.Equal(first, la.Name);
                Assert.Equal("crm1", la.CrmServer);
                Assert.Equal("alice", la.UserName);
                Assert.Equal("corp", la.Domain);
                Assert.Equal("secret", la.Password);
                Assert.Equal(string.Empty, loaded[second].Password);
                Assert.Equal(string.Empty, root.OpenSubKey(second).GetValue("Password"));
                Assert.Equal(second, loaded.CurrentProfile.Name);
                Assert.Null(loaded["no such profile"]);
                // The metadata cache path is expected to end in a folder named after the server,
                // followed by metadata.cache.
                Assert.EndsWith(Path.Combine("crm1", "metadata.cache"), la.CrmMetadataCacheFile);

                // A new, unnamed profile has an empty name, and saving it must throw.
                loaded.CurrentProfile = new CrmLogonSettings();
                Assert.Equal(string.Empty, loaded.CurrentProfile.Name);
                Assert.Throws<InvalidOperationException>(() => loaded.CurrentProfile.Save());
            }
            finally
            {
                // Passing false means a missing key is not an error, so cleanup also works when
                // the test failed before SaveAll.
                root.DeleteSubKeyTree(first, false);
                root.DeleteSubKeyTree(second, false);
                if (savedCurrent == null)
                    root.DeleteValue("Current Profile", false);
                else
                    root.SetValue("Current Profile", savedCurrent);
                root.Close();
            }
        }
    }
}
