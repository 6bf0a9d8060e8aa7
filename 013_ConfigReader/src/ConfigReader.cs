using System;
using System.Configuration;

namespace ConfigReader
{
    /// <summary>
    /// Reads the host's own configuration file (web.config or app.config): the file the application
    /// domain was set up with. It is opened directly rather than through ConfigurationManager.AppSettings,
    /// because under Mono the settings provider behind generated Settings classes (003's service URLs)
    /// replaces the process's configuration when the host has no entry assembly, leaving AppSettings empty.
    /// </summary>
    public static class ConfigReader
    {
        private static readonly Lazy<Configuration> m_config = new Lazy<Configuration>(() => ConfigurationManager.OpenMappedExeConfiguration(
            new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile }, ConfigurationUserLevel.None));

        /// <summary>
        /// The appSettings value of the key, or null when the key is absent.
        /// </summary>
        public static string fnReadWebConfigData(string strKey)
        {
            KeyValueConfigurationElement setting = m_config.Value.AppSettings.Settings[strKey];
            return setting == null ? null : setting.Value;
        }

        /// <summary>
        /// The connectionStrings entry of the name, or null when it is absent.
        /// </summary>
        public static string fnReadConnectionString(string strName)
        {
            ConnectionStringSettings settings = m_config.Value.ConnectionStrings.ConnectionStrings[strName];
            return settings == null ? null : settings.ConnectionString;
        }
    }
}
