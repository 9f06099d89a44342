// Stand-in for Topshelf's configuration API (not served by any registry here): only what the
// services' Program.Main calls. The install-time settings mean nothing to a console run; they
// are kept and shown at start.
using System;
using System.Collections.Generic;

namespace Topshelf
{
    public class HostConfigurator
    {
        internal IServiceHandle ServiceHandle { get; private set; }

        internal string ServiceName { get; private set; }

        internal string DisplayName { get; private set; }

        internal string Description { get; private set; }

        internal string Account { get; private set; } = "current user";

        internal bool DelayedStart { get; private set; }

        internal string Recovery { get; private set; } = "none";

        public void Service<T>(Action<ServiceConfigurator<T>> configure)
            where T : class
        {
            var configurator = new ServiceConfigurator<T>();
            configure(configurator);
            ServiceHandle = configurator;
        }

        public void RunAsLocalSystem() => Account = "LocalSystem";

        public void SetDescription(string description) => Description = description;

        public void SetDisplayName(string displayName) => DisplayName = displayName;

        public void SetServiceName(string serviceName) => ServiceName = serviceName;

        public void StartAutomaticallyDelayed() => DelayedStart = true;

        public void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure)
        {
            var configurator = new ServiceRecoveryConfigurator();
            configure(configurator);
            Recovery = string.Join(", ", configurator.Actions);
        }
    }

    public class ServiceRecoveryConfigurator
    {
        internal List<string> Actions { get; } = new List<string>();

        public void RestartService(int delayInMinutes) => Actions.Add($"restart after {delayInMinutes} min");

        public void OnCrashOnly() => Actions.Add("on crash only");
    }

    /// <summary>
    /// Handed to the custom command callback; the stand-in host needs nothing from it.
    /// </summary>
    public class HostControl
    {
    }

    internal interface IServiceHandle
    {
        void Create();

        void Start();

        void Stop();

        void CustomCommand(int command);
    }

    public class ServiceConfigurator<T> : IServiceHandle
        where T : class
    {
        private readonly HostControl _hostControl = new HostControl();
        private Func<T> _factory;
        private Action<T> _start;
        private Action<T> _stop;
        private Action<T, HostControl, int> _customCommand;
        private T _service;

        public void ConstructUsing(Func<T> factory) => _factory = factory;

        public void WhenStarted(Action<T> start) => _start = start;

        public void WhenStopped(Action<T> stop) => _stop = stop;

        public void WhenCustomCommandReceived(Action<T, HostControl, int> customCommand) => _customCommand = customCommand;

        void IServiceHandle.Create() => _service = _factory();

        void IServiceHandle.Start() => _start?.Invoke(_service);

        void IServiceHandle.Stop() => _stop?.Invoke(_service);

        void IServiceHandle.CustomCommand(int command) => _customCommand?.Invoke(_service, _hostControl, command);
    }
}
