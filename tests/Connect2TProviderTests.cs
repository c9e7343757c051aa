/*
 * Drives Connect2TCardTerminalProvider's ExecuteTransaction against the Bambora.Connect2T
 * Connection, which is written by reflection into the provider's private _cardTerminal field. Each
 * test's constructor calls Terminals.Prepare and takes the provider singleton. It then installs a
 * new connection whose callbacks are the provider's own private handlers, so every response goes
 * straight into the provider. Tests steer one outcome at a time through Connection's static
 * NextResult and NextTransactionResult, which are cleared when read, and DialogPause, which they
 * reset afterwards.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Bambora.Connect2T;
using Rallaria.CardTerminalCommunicator.CardTerminalProvider.Connect2t;
using Rallaria.CardTerminalCommunicator.CardTerminalProvider.Connect2t.ResultCodes;
using Rallaria.CardTerminalCommunicator.Model;
using Xunit;
using static Rallaria.CardTerminalCommunicator.Model.CardTerminalTransaction;

namespace Rallaria.CardTerminalCommunicator.Tests
{
    public class Connect2TProviderTests
    {
        private readonly Connect2TCardTerminalProvider _provider;

        public Connect2TProviderTests()
        {
            Terminals.Prepare();
            _provider = Connect2TCardTerminalProvider.GetSingleton();
            // Mono lists no COMn ports, and the provider only connects on those, so it is handed its
            // stand-in connection here, wired to its own callbacks as ConnectToTerminal wires them.
            MessageReceivedHandler Handler(string name) =>
                (MessageReceivedHandler)Delegate.CreateDelegate(typeof(MessageReceivedHandler), _provider, name);
            // Serial port 1 makes the terminal id "C2T1". This Connection ignores the baud rate
            // and the InternetMessage handler.
            var connection = new Connection(1, 115200, Handler("ResponseReceived"), Handler("ErrorReceived"), Handler("InternetMessage"));
            // The provider is a singleton, so this swaps the connection for each test instance,
            // while Connection's static fields stay shared by all of them.
            typeof(Connect2TCardTerminalProvider).GetField("_cardTerminal", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_provider, connection);
        }

        private CardTerminalTransaction Run(TransactionType type = TransactionType.Purchase)
        {
            // Each run takes a creation time from Terminals.NextCreatedAt and signs it with
            // Terminals.HashOf for an amount of 4200.
            var createdAt = Terminals.NextCreatedAt();
            return _provider.ExecuteTransaction("c1", 4200, createdAt, type, Terminals.HashOf(createdAt), null);
        }

        [Fact]
        public void PurchaseIsApprovedWithBothReceipts()
        {
            var transaction = Run();

            Assert.Equal(TerminalTransactionResult.Succeeded, transaction.TransactionResult);
            Assert.Equal(4200, transaction.AmountInOre);
            Assert.StartsWith("#ESC#KVITTO BUTIK", transaction.MerchantReceiptData);
            Assert.StartsWith("#ESC#KVITTO KUND", transaction.CardHolderReceiptData);
        }

        [Fact]
        public void DeclineAndUnsuccessfulResultCodeAreNotApproved()
        {
            // Final reads each Next value once and clears it, so it affects only the run after it.
            // The first run gets TransactionResult Declined. The second gets Result TerminalBusy
            // with TransactionResult 0.
            Connection.NextTransactionResult = (int)TransactionResult.Declined;
            var declined = Run();
            Connection.NextResult = (int)Connect2TResultCodes.TerminalBusy;
            var busy = Run();

            Assert.Equal(TerminalTransactionResult.Failed, declined.TransactionResult);
            Assert.Equal(TerminalTransactionResult.Error, busy.TransactionResult);
            Assert.Equal(7101, busy.ErrorCode);
        }

        [Fact]
        public void RepeatWithinTheSignedSecondIsRefused()
        {
            var createdAt = Terminals.NextCreatedAt();
            // Truncates createdAt to its whole second, so 12:00:07.345 becomes 12:00:07.000. Both
            // runs then sign that second, while their creation times lie half a second apart
            // inside it.
            var second = createdAt.AddTicks(-(createdAt.Ticks % TimeSpan.TicksPerSecond));
            var first = _provider.ExecuteTransaction("c2", 4200, second.AddMilliseconds(100), TransactionType.Purchase, Terminals.HashOf(second), null);
            var repeat = _provider.ExecuteTransaction("c2", 4200, second.AddMilliseconds(600), TransactionType.Purchase, Terminals.HashOf(second), null);

            Assert.Equal(TerminalTransactionResult.Succeeded, first.TransactionResult);
            Assert.Equal(1999, repeat.ErrorCode);
        }

        [Fact]
        public void CancelDuringPurchaseEndsItCancelled()
        {
            // Five seconds per dialog text keeps the purchase waiting on the cancel event long
            // enough for the poll and the cancel to arrive.
            Connection.DialogPause = TimeSpan.FromSeconds(5);
            try
            {
                var before = _provider.GetStatus().LastNewTransaction;
                var purchase = Task.Run(() => Run());
                // Set once the sale request is sent, so the terminal takes the cancel from then on.
                Terminals.WaitFor(() => _provider.GetStatus().LastNewTransaction > before);

                // A sale has set _inPayment, so the Connection only signals its cancel event. The
                // waiting dialog loop then ends with a CancelResponse of TransactionResult 2.
                _provider.CancelTransaction();

                Assert.Equal(TerminalTransactionResult.Cancel, purchase.Result.TransactionResult);
            }
            finally
            {
                Connection.DialogPause = TimeSpan.Zero;
            }
        }
    }
}
