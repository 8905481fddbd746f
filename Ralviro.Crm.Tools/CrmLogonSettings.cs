/*
 * Holds one CRM logon profile: server, user, domain, secure-connection flag and an optional saved
 * password. A profile built from a registry key reads every value when it is constructed and
 * writes them back through Save. One built with the parameterless constructor exists only in
 * memory and cannot be saved. Changes made through the properties stay in memory until Save is
 * called.
 */
using System;
using System.Text;
using Ralviro.Registry;
using System.IO;

namespace Ralviro.Crm.Tools
{
    public class CrmLogonSettings
    {
        /// <summary>
        /// Null for profiles made with the parameterless constructor; Save and Name both test for
        /// this.
        /// </summary>
        private RegistryHelper _regHelper;
        private string _crmServer;
        private string _userName;
        private string _domain;
        private bool _isPasswordSaved;
        private bool _useSecureConnection;
        private string _password;

        internal CrmLogonSettings(Microsoft.Win32.RegistryKey root)
        {
            _regHelper = new RegistryHelper(root);

            _crmServer = _regHelper.GetString("CRM Server");
            _userName = _regHelper.GetString("UserName");
            _domain = _regHelper.GetString("Domain");
            _isPasswordSaved = _regHelper.GetBool("SavePassword", false);
            _useSecureConnection = _regHelper.GetBool("UseSecureConnection", false);
            // Must come after the SavePassword read above, since it tests the flag that read sets;
            // a password that is not to be saved is never loaded.
            _password = IsPasswordSaved ? _regHelper.GetString("Password") : string.Empty;
        }

        public CrmLogonSettings()
        {
        }

        public void Save()
        {
            // Stops in-memory profiles, which have no key to write to.
            if (_regHelper == null)
                throw new InvalidOperationException("The profile has no registry key; create it with CrmLogonSettingsCollection.Create.");
            _regHelper.SetString("CRM Server", _crmServer);
            _regHelper.SetString("UserName", _userName);
            _regHelper.SetString("Domain", _domain);
            _regHelper.SetBool("SavePassword", _isPasswordSaved);
            _regHelper.SetBool("UseSecureConnection", _useSecureConnection);
            // The password is written only when it is to be saved; otherwise an earlier one is cleared.
            _regHelper.SetString("Password", _isPasswordSaved ? _password : string.Empty);
        }

        public string Name
        {
            // A profile made with the parameterless constructor has no registry key and no name.
            get { return _regHelper != null ? _regHelper.Name : string.Empty; }
        }

        public string CrmServer { get { return _crmServer; } set { _crmServer = value; } }

        public string UserName { get { return _userName; } set { _userName = value; } }

        public string Domain { get { return _domain; } set { _domain = value; } }

        public bool IsPasswordSaved { get { return _isPasswordSaved; } set { _isPasswordSaved = value; } }

        public bool UseSecureConnection { get { return _useSecureConnection; } set { _useSecureConnection = value; } }

        public string Password { get { return _password; } set { _password = value; } }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Each server gets its own cache folder, so profiles that share a server also share one
        /// cache file.
        /// </summary>
        public string CrmMetadataCacheFile
        {
            get
            {
                // For example, server crm01 gives the common folder plus
                // Ralviro\Crm\Cache\crm01\metadata.cache; Path.Combine throws if CrmServer is
                // null.
                string metadataCacheDir = Path.Combine(CrmCacheSettings.CommonApplicationDataPath, CrmServer);

                // create cache filename
                return Path.Combine(metadataCacheDir, "metadata.cache");
            }
        }

    }
}
