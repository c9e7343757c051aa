/*
 * Calls the WCF service end to end. One ServiceHostFixture hosts it from Program.CreateServiceHost
 * for the whole service collection, and each test reaches it over BasicHttpBinding channels at the
 * main address and the cashier address. Run signs calls as the provider tests do but passes the
 * transaction type as an int, and the tests check the responses, status, event history and the ini
 * file in the service's base directory.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Rallaria.CardTerminalCommunicator.Contracts;
using Rallaria.CardTerminalCommunicator.DataContract;
using Rallaria.CardTerminalCommunicator.Service;
using Samport.Position;
using Xunit;

namespace Rallaria.CardTerminalCommunicator.Tests
{
    /// <summary>
    /// CardTerminalProviderService hosted from the service exe's own configuration, as its OnStart
    /// hosts it, and reached on 127.0.0.1 at the till's and the cashier window's endpoints.
    /// </summary>
    public sealed class ServiceHostFixture : IDisposable
    {
        /// <summary>
        /// Both endpoints share port 8733 on the loopback address and differ only in path.
        /// </summary>
        public const string Address = "http://127.0.0.1:8733/Rallaria.CardTerminalCommunicator/CardTerminalProviderService";
        public const string CashierAddress = "http://127.0.0.1:8733/Rallaria.CardTerminalCommunicator/Cashier";
        private readonly ServiceHost _host;

        public ServiceHostFixture()
        {
            // Prepares the keys in the ini files before the host exists, so the provider reads
            // them when a call first reaches it.
            Terminals.Prepare();
            _host = Program.CreateServiceHost();
            // Opened off xunit's synchronization context, as the service's OnStart opens it, so that
            // calls are not queued on the test thread.
            Task.Run(() => _host.Open()).Wait();
        }

        public void Dispose()
        {
            // Runs once after every test in the collection has finished.
            _host.Close();
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceHostFixture> { }

    [Collection("service")]
    public class ServiceTests
    {
        /// <summary>
        /// xunit builds the class for each test, so each test gets new channels to the same host.
        /// </summary>
        private readonly ICardTerminalProviderService _service =
            new ChannelFactory<ICardTerminalProviderService>(new BasicHttpBinding(), ServiceHostFixture.Address).CreateChannel();

        private readonly ICardTerminalProviderService _cashier =
            new ChannelFactory<ICardTerminalProviderService>(new BasicHttpBinding(), ServiceHostFixture.CashierAddress).CreateChannel();

        /// <summary>
        /// The type is the contract's int; every call uses transaction id s1 and a null currency.
        /// </summary>
        internal ExecuteTransactionResponse Run(int type, int amount)
        {
            var createdAt = Terminals.NextCreatedAt();
            return _service.ExecuteTransaction("s1", amount, createdAt, type, Terminals.HashOf(createdAt), null);
        }

        [Fact]
        public void ProviderInfoNamesTheHost2tProviderAndItsSdk()
        {
            var info = _service.GetCardTerminalProviderInfo();

            Assert.Equal("Host2t", info.ProviderName);
            Assert.Equal("Samport.Position", info.ProviderAssemblyName);
        }

        [Fact]
        public void PurchaseRefundAndSettleRunWithAValidHash()
        {
            // Settles first to start from empty totals, so the last settle reports only this run:
            // 10000 − 2500 = 7500 öre.
            Run(3, 0);
            var purchase = Run(1, 10000);
            var refund = Run(2, 2500);
            var settle = Run(3, 0);

            // A TransactionResultAsInt of 1 is what each of the three calls is expected to return.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { purchase, refund, settle }.Select(r => r.TransactionResultAsInt));
            Assert.Equal(7500, settle.AmountInOre);
            Assert.Contains("Terminalen är redo för ny transaktion", _service.GetCardTerminalStatus().TextOnScreen);
            Assert.Contains(_service.GetCardTerminalEventHistory().EventHistory, e => e.eventType == "ExecuteTransaction" && e.details.Contains("transactionType: Refund"));
        }

        [Fact]
        public void CancelStopsAPurchaseUnderWay()
        {
            Terminal.PromptPause = TimeSpan.FromSeconds(5);
            try
            {
                // Status and cancel go through the cashier endpoint while the purchase uses the
                // main one; this works only because both endpoints reach the same provider.
                var before = _cashier.GetCardTerminalStatus().LastNewTransaction;
                var purchase = Task.Run(() => Run(1, 100));
                Terminals.WaitFor(() =>
                {
                    var status = _cashier.GetCardTerminalStatus();
                    return status.LastNewTransaction > before && (status.TextOnScreen ?? "").Contains("Dra/sätt i kort");
                });

                Assert.True(_cashier.CancelTransaction().IsCancelled);
                Assert.Equal("X5", purchase.Result.ResponseCode);
            }
            finally
            {
                Terminal.PromptPause = TimeSpan.Zero;
            }
        }

        [Fact]
        public void ClosedConnectionConnectsAgainOnTheNextCall()
        {
            // After the close, the next call is expected to connect again by itself and succeed.
            Assert.True(_service.CloseConnection(false).IsClosed);
            Assert.Equal(1, Run(1, 100).TransactionResultAsInt);
        }

        [Fact]
        public void SettingIsWrittenInTheServiceFolderOnly()
        {
            var written = _service.UpdateProviderSetting("host2t.ini", "Probe", "written", "=");
            // A name that leads outside the service folder is refused with IsSet 0, and no file is
            // written there.
            var refused = _service.UpdateProviderSetting("..\\x.ini", "Probe", "refused", "=");

            Assert.Equal(1, written.IsSet);
            Assert.Contains("Probe=written", File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "host2t.ini")));
            Assert.Equal(0, refused.IsSet);
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "x.ini")));
        }

        [Fact]
        public void PrintReceiptIsCarriedByTheStatusUntilCleared()
        {
            _service.PrintReceipt("http://127.0.0.1/receipt/1");
            // Read before SetPrintReceipt, so it still carries both the flag and the URL.
            var printing = _service.GetCardTerminalStatus();
            _service.SetPrintReceipt(false);

            Assert.True(printing.PrintReceipt);
            Assert.Equal(new Uri("http://127.0.0.1/receipt/1"), printing.ReceiptUrl);
            Assert.False(_service.GetCardTerminalStatus().PrintReceipt);
        }

        [Fact]
        public void ResetFindsTheTerminalAgain()
        {
            // Stores a port that the search below is expected to replace with one the machine
            // lists.
            _service.UpdateProviderSetting("host2t.ini", "ComPort", "COM66", "=");

            _service.ResetTerminal();

            // Substring(8) drops the eight characters of ComPort= and leaves the port name that
            // the reset wrote.
            var port = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "host2t.ini")).Single(l => l.StartsWith("ComPort=")).Substring(8);
            Assert.Contains(port, System.IO.Ports.SerialPort.GetPortNames());
            Assert.Equal("Återställning klar.", _service.GetCardTerminalStatus().TextOnScreen);
        }
    }
}
