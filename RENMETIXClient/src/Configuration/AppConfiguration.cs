/*
 * Exposes typed application settings by asking the injected IConfigurationReader for each key on
 * every property access, so this class holds no setting values of its own. TempFolder adds its own
 * processing: it expands environment variables in the stored value and falls back to the system
 * temp path when the result is empty or names no existing directory.
 */
using System;
using System.IO;

namespace RENMETIX.Client.Configuration
{
    public class AppConfiguration
    {
        private readonly IConfigurationReader _configurationReader;
        public AppConfiguration(IConfigurationReader configurationReader)
        {
            _configurationReader = configurationReader;
        }

        public string ClientId
        {
            get { return _configurationReader.GetSetting<string>("ClientId"); }
        }

        public string ServerUrl
        {
            get { return _configurationReader.GetSetting<string>("ServerUrl"); }
        }

        public string ServerUrl2
        {
            get { return _configurationReader.GetSetting<string>("ServerUrl2"); }
        }

        public string SslIssuer
        {
            get { return _configurationReader.GetSetting<string>("SslIssuer"); }
        }
        public bool IncludeStackTrace
        {
            get { return _configurationReader.GetSetting<bool>("IncludeStackTrace"); }
        }

        public int ExportThreads
        {
            get { return _configurationReader.GetSetting<int>("ExportThreads"); }
        }

        public int UploadThreads
        {
            get { return _configurationReader.GetSetting<int>("UploadThreads"); }
        }

        public int UploadBufferSize
        {
            get { return _configurationReader.GetSetting<int>("UploadBufferSize"); }
        }

        public string TempFolder
        {
            get
            {
                // For example, a stored %APPDATA%\Work expands to the user's roaming folder plus
                // Work; if that directory does not exist, Path.GetTempPath() is returned instead.
                string tempFolder = Environment.ExpandEnvironmentVariables(_configurationReader.GetSetting<string>("TempFolder"));

                if (string.IsNullOrEmpty(tempFolder) || !Directory.Exists(tempFolder))
                {
                    return Path.GetTempPath();
                }

                return tempFolder;
            }
        }


    }
}
