/*
 * Runs as a Windows service that opens the WCF host on start, and on stop closes the provider and
 * then the host.
 */
using System.ServiceModel;
using System.ServiceProcess;
using Rallaria.CardTerminalCommunicator.Constants;

namespace Rallaria.CardTerminalCommunicator.Service
{
    /// <summary>
    /// The Windows service that hosts CardTerminalProviderService, configured in App.config.
    /// </summary>
    public class CardTerminalWindowsService : ServiceBase
    {
        private ServiceHost _serviceHost;

        public CardTerminalWindowsService()
        {
            ServiceName = WindowsServiceConstants.WindowsServiceName;
        }

        protected override void OnStart(string[] args)
        {
            // A closed ServiceHost cannot be opened again, so each start builds a new one.
            _serviceHost = Program.CreateServiceHost();
            _serviceHost.Open();
        }

        protected override void OnStop()
        {
            // The provider is closed before the host stops taking calls.
            CardTerminalProviderService.Close(false);
            _serviceHost.Close();
        }
    }
}
