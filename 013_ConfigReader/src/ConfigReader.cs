using System.Configuration;

namespace ConfigReader
{
    /// <summary>
    /// Reads the host's own configuration file (web.config or app.config).
    /// </summary>
    public static class ConfigReader
    {
        /// <summary>
        /// The appSettings value of the key, or null when the key is absent.
        /// </summary>
        public static string fnReadWebConfigData(string strKey)
        {
            return ConfigurationManager.AppSettings[strKey];
        }

        /// <summary>
        /// The connectionStrings entry of the name, or null when it is absent.
        /// </summary>
        public static string fnReadConnectionString(string strName)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[strName];
            return settings == null ? null : settings.ConnectionString;
        }
    }
}
