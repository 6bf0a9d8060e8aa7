/*
 * Carries one set of settings between Configuration and its callers; the password property holds
 * decrypted text, and encryption happens only when Configuration writes the file.
 */
using System.Collections.Generic;

namespace DaldeRen
{
    public class ConfigurationDetails
    {
        public string quatefenloginid { get; set; }
        public string quatefenpassword { get; set; }
        public string quatefensharefolderroot { get; set; }
        public string defaultidentity { get; set; }
        public bool deleteOriginalOnSecure { get; set; }
        public bool deleteSecuredOnRestore { get; set; }
        public bool showBaloonTips { get; set; }
        public string quatefenvault { get; set; }
        public bool rememberMe { get; set; }
        public string editFolder { get; set; }
        public bool purgeOnLogout { get; set; }
        public string authLoginID { get; set; }

        /// <summary>
        /// Initialized here, so a new object always has a list; the reader fills it only when vault
        /// elements exist.
        /// </summary>
        public List<string> lstAdditionalVaults = new List<string>();
        
        /// <summary>
        /// These defaults remain whenever the file lacks an element or leaves it empty.
        /// </summary>
        public ConfigurationDetails()
        {
            this.quatefenloginid = "";
            this.quatefenpassword = "";
            this.quatefensharefolderroot = "";
            this.defaultidentity = "";
            this.deleteOriginalOnSecure = true;
            this.deleteSecuredOnRestore = true;
            this.showBaloonTips = true;
            this.quatefenvault = "";
            this.rememberMe = false;
            this.editFolder = "";
            this.purgeOnLogout = true;
            this.authLoginID = "";
        }
    }
}
