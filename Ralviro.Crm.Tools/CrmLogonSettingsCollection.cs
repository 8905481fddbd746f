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
            _root = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Ralviro\Crm Logon Settings");
            _regHelper = new RegistryHelper(_root);

            string lastProfileName = _regHelper.GetString("Current Profile");

            string[] profiles = _root.GetSubKeyNames();
            if (profiles != null)
            {
                foreach (string profile in profiles)
                {
                    RegistryKey k = _root.OpenSubKey(profile, true);
                    CrmLogonSettings s = new CrmLogonSettings(k);
                    Add(s);

                    if (s.Name.Equals(lastProfileName, StringComparison.CurrentCultureIgnoreCase))
                        _lastUsedProfile = s.Name;
                }
            }
        }

        public CrmLogonSettings Create(string profile)
        {
            RegistryKey k = _root.CreateSubKey(profile);
            CrmLogonSettings settings = new CrmLogonSettings(k);
            Add(settings);

            return settings;
        }

        public CrmLogonSettings this[string profile]
        {
            get
            {
                foreach (CrmLogonSettings c in this)
                {
                    if (c.Name.Equals(profile, StringComparison.CurrentCultureIgnoreCase))
                        return c;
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
            foreach (CrmLogonSettings s in this)
                s.Save();
        }
    }
}
