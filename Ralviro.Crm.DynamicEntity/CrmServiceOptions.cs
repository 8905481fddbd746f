using System;
using System.Net;

namespace Ralviro.Crm.DynamicEntity
{
    /// <summary>
    /// A configuration class for client authentication with Microsoft CRM web services.
    /// </summary>
    public class CrmServiceOptions
    {
        #region Fields

        string _crmServiceUrl;
        /// <summary>
        /// Starts with the process's default credentials until the caller sets others.
        /// </summary>
        ICredentials _credentials = CredentialCache.DefaultCredentials;
        bool _preAuthenticate;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmServiceOptions" /> class.
        /// </summary>
        /// <param name="crmServiceUrl">The CRM service URL.</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public CrmServiceOptions(string crmServiceUrl)
        {
            if (crmServiceUrl is null)
                throw new ArgumentNullException("crmServiceUrl");

            try
            {
                // Used only to check the format: a relative or malformed address throws and is
                // rethrown below.
                Uri uri = new Uri(crmServiceUrl);
            }
            catch (Exception ex)
            {
                // The first argument becomes the message, not the parameter name.
                throw new ArgumentException("crmServiceUrl", ex);
            }

            // The original string is kept as given, not the normalized form from Uri.
            _crmServiceUrl = crmServiceUrl;
        }

        #endregion

        /// <summary>
        /// Gets the CRM service URL.
        /// </summary>
        /// <value>The CRM service URL.</value>
        public string CrmServiceUrl
        {
            get 
            { 
                return _crmServiceUrl; 
            }
        }

        /// <summary>
        /// Gets or sets the credentials.
        /// </summary>
        /// <value>The credentials.</value>
        public ICredentials Credentials
        {
            get 
            { 
                return _credentials; 
            }
            set 
            { 
                _credentials = value; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to send pre-authentication headers with the service.
        /// </summary>
        /// <value><c>true</c> to pre-authenticate; otherwise, <c>false</c>.</value>
        public bool PreAuthenticate
        {
            get 
            { 
                return _preAuthenticate; 
            }
            set 
            { 
                _preAuthenticate = value; 
            }
        }
    }
}
