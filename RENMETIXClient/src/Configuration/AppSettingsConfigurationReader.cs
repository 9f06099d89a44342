using System;
using System.Configuration;
using System.Globalization;

namespace RENMETIX.Client.Configuration
{
    /// <summary>
    /// Reads the client's appSettings, converted with the invariant culture; a missing key gives
    /// default(T).
    /// </summary>
    public class AppSettingsConfigurationReader : IConfigurationReader
    {
        public T GetSetting<T>(string settingKey)
        {
            var value = ConfigurationManager.AppSettings[settingKey];
            if (value == null)
                return default;

            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
