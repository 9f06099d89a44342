/*
 * Builds a new WebApiClient for each server URL, resolving AppConfiguration from the
 * SimpleInjector container on every call.
 */
using RENMETIX.Client.Configuration;
using SimpleInjector;

namespace RENMETIX.Client.Connection
{
    public class WebApiClientFactory : IWebApiClientFactory
    {

        private readonly Container _container;

        public WebApiClientFactory(Container container)
        {
            this._container = container;
        }

        public IWebApiClient CreateNew(string serverUrl)
        {
            // When RegisterConfiguration has run on this container, every client created here
            // shares one AppConfiguration instance.
            return new WebApiClient(serverUrl, _container.GetInstance<AppConfiguration>());
        }
    }
}
