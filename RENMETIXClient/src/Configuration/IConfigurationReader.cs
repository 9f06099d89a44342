/*
 * Reads one setting by key, typed as the caller requests.
 */
namespace RENMETIX.Client.Configuration
{
    public interface IConfigurationReader
    {
        T GetSetting<T>(string settingKey);
    }
}
