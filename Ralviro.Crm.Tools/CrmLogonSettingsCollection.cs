/*
 * Loads every logon profile stored under the current user's registry key, one subkey per profile,
 * and remembers which profile was last used. The current-profile name is kept in the root key and
 * written by SaveSettings, while the profile values are written by SaveAll; the two are saved
 * separately. Lookups by name ignore case.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using Ralviro.Registry;

namespace Ralviro.Crm.Tools
{
    public class CrmLogonSettingsCollection : List<CrmLogonSettings>
    {
        private RegistryKey _root;
        private RegistryHelper _regHelper;

        private string _lastUsedProfile;

        public CrmLogonSettingsCollection()
        {
            // CreateSubKey opens the key if it exists and creates it otherwise, so a first run
            // starts with an empty list.
            _root = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Ralviro\Crm Logon Settings");
            _regHelper = new RegistryHelper(_root);

            string lastProfileName = _regHelper.GetString("Current Profile");

            string[] profiles = _root.GetSubKeyNames();
            if (profiles != null)
            {
                foreach (string profile in profiles)
                {
                    // Opened writable so that each profile's Save can write back to it.
                    RegistryKey key = _root.OpenSubKey(profile, true);
                    CrmLogonSettings settings = new CrmLogonSettings(key);
                    Add(settings);

                    // A stored name is kept only if it matches a loaded profile; otherwise
                    // _lastUsedProfile stays null and CurrentProfile returns null.
                    if (settings.Name.Equals(lastProfileName, StringComparison.CurrentCultureIgnoreCase))
                        _lastUsedProfile = settings.Name;
                }
            }
        }

        public CrmLogonSettings Create(string profile)
        {
            RegistryKey key = _root.CreateSubKey(profile);
            CrmLogonSettings settings = new CrmLogonSettings(key);
            Add(settings);

            return settings;
        }

        public CrmLogonSettings this[string profile]
        {
            get
            {
                // Linear scan that returns the first case-insensitive match, or null if there is
                // none.
                foreach (CrmLogonSettings settings in this)
                {
                    if (settings.Name.Equals(profile, StringComparison.CurrentCultureIgnoreCase))
                        return settings;
                }
                return null;
            }
        }

        public CrmLogonSettings CurrentProfile
        {
            get
            {
                return this[_lastUsedProfile];
            }
            set
            {
                if (this[value.Name] == null)
                    Add(value);
                // Changes only the choice held in memory; SaveSettings writes it to the registry.
                _lastUsedProfile = value.Name;
            }
        }

        public void SaveSettings()
        {
            // save profile
            _regHelper.SetString("Current Profile", _lastUsedProfile);
        }

        public void SaveAll()
        {
            foreach (CrmLogonSettings settings in this)
                settings.Save();
        }
    }
}
