// Stand-in for Topshelf, which no registry here serves: runs the service in the console. It is
// constructed and started, runs until Ctrl+C (SIGINT), and is then stopped. WhenShutdown is kept;
// only a system shutdown would call it.
using System;
using System.Threading;

namespace Topshelf
{
    public enum TopshelfExitCode
    {
        Ok = 0
    }

    public static class HostFactory
    {
        public static TopshelfExitCode Run(Action<HostConfigurator> configure)
        {
            var configurator = new HostConfigurator();
            // Topshelf's own Run also reads command-line arguments such as install or start; this
            // stub never reads them and always runs the service in the console.
            configure(configurator);
            configurator.RunService();
            return TopshelfExitCode.Ok;
        }
    }

    public class HostConfigurator
    {
        private Action _run;

        public string ServiceName { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            _run = () => service.Run(ServiceName);
        }

        /// <summary>
        /// This does nothing here, while in Topshelf it sets the account that the installed Windows
        /// service runs under.
        /// </summary>
        public void RunAsLocalSystem() { }
        public void SetServiceName(string name) => ServiceName = name;
        public void SetDisplayName(string name) => DisplayName = name;
        public void SetDescription(string description) => Description = description;

        internal void RunService() => _run?.Invoke();
    }

    public class ServiceConfigurator<T> where T : class
    {
        private Func<string, T> _construct;
        private Action<T> _start, _stop, _shutdown;

        public void ConstructUsing(Func<string, T> factory) => _construct = factory;
        public void WhenStarted(Action<T> start) => _start = start;
        public void WhenStopped(Action<T> stop) => _stop = stop;
        public void WhenShutdown(Action<T> shutdown) => _shutdown = shutdown;

        internal void Run(string name)
        {
            var service = _construct(name);
            var stopping = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopping.Set();
            };
            _start(service);
            stopping.Wait();
            _stop(service);
        }
    }
}
