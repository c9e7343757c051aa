using System.ServiceModel;
using System.ServiceProcess;
using Rallaria.CardTerminalCommunicator.Service;

namespace Rallaria.CardTerminalCommunicator
{
    public static class Program
    {
        public static void Main()
        {
            ServiceBase.Run(new CardTerminalWindowsService());
        }

        /// <summary>
        /// The host of the service as App.config sets it up. With no sessions in the binding, .NET makes
        /// a service instance per call, but Mono keeps one per endpoint, whose provider CloseConnection
        /// has dropped; per call, each call reaches the provider that GetSingleton gives now.
        /// </summary>
        public static ServiceHost CreateServiceHost()
        {
            var serviceHost = new ServiceHost(typeof(CardTerminalProviderService));
            serviceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.PerCall;
            return serviceHost;
        }
    }
}
