/*
 * Drives the Host2t provider singleton against the Samport.Position terminal, which the tests
 * steer through its static fields OutOfState, PromptPause and NextResponseCode. Run builds each
 * signed call from a fresh createdAt and its hash from Terminals, then the tests check the
 * returned transaction and the provider's status or event history. The provider and the terminal
 * fields are shared by every test in the process, so a test that changes a terminal field puts it
 * back in finally. The assembly turns test parallelization off, which keeps these shared fields
 * from being changed under a running call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rallaria.CardTerminalCommunicator.CardTerminalProvider.Host2tProvider;
using Rallaria.CardTerminalCommunicator.Model;
using Samport.Position;
using Xunit;
using static Rallaria.CardTerminalCommunicator.Model.CardTerminalTransaction;

namespace Rallaria.CardTerminalCommunicator.Tests
{
    public class Host2tProviderTests
    {
        /// <summary>
        /// The same singleton for every test, so its connection and its last valid call datetime
        /// carry over from one test to the next.
        /// </summary>
        private readonly Host2tCardTerminalProvider _provider;

        public Host2tProviderTests()
        {
            // Must come first: it runs Terminals' static constructor, which writes the keys into
            // the ini files before the provider reads them.
            Terminals.Prepare();
            _provider = Host2tCardTerminalProvider.GetSingleton();
        }

        /// <summary>
        /// Takes createdAt once and hashes that same value, so the hash always matches; the default
        /// amount is 12550 öre and currency is null.
        /// </summary>
        private CardTerminalTransaction Run(TransactionType type, int amount = 12550)
        {
            var createdAt = Terminals.NextCreatedAt();
            return _provider.ExecuteTransaction("t1", amount, createdAt, type, Terminals.HashOf(createdAt), null);
        }

        [Fact]
        public void PurchaseIsApprovedWithTheAmountAndTheTerminalsPromptInSwedish()
        {
            var transaction = Run(TransactionType.Purchase);

            Assert.Equal(TerminalTransactionResult.Succeeded, transaction.TransactionResult);
            Assert.Equal("00", transaction.ResponseCode);
            Assert.Equal(12550, transaction.AmountInOre);
            Assert.Contains("Dra/sätt i kort" + Environment.NewLine + "eller skriv in kortnummer på terminalen.", _provider.GetStatus().TextOnScreen);
        }

        [Fact]
        public void WrongHashStaleCreatedAtAndARepeatWithinTheSignedSecondAreRefused()
        {
            // "0123" is not the hash of this createdAt, so the call fails before it reaches the
            // terminal.
            var wrongHash = _provider.ExecuteTransaction("t2", 100, Terminals.NextCreatedAt(), TransactionType.Purchase, "0123", null);
            var stale = DateTime.Now.AddDays(-1);
            var staleCall = _provider.ExecuteTransaction("t3", 100, stale, TransactionType.Purchase, Terminals.HashOf(stale), null);
            var createdAt = Terminals.NextCreatedAt();
            // Truncates to the whole second that the hash signs; for example, 10:15:00.730 becomes
            // 10:15:00.000, the first call then carries 10:15:00.100 and the repeat carries
            // 10:15:00.600, both signed with 10:15:00.
            var second = createdAt.AddTicks(-(createdAt.Ticks % TimeSpan.TicksPerSecond));
            var first = _provider.ExecuteTransaction("t4", 100, second.AddMilliseconds(100), TransactionType.Purchase, Terminals.HashOf(second), null);
            var repeat = _provider.ExecuteTransaction("t4", 100, second.AddMilliseconds(600), TransactionType.Purchase, Terminals.HashOf(second), null);

            // Both a bad hash and a createdAt that is not later than the last valid call come back
            // as error 1999; only the message tells them apart.
            Assert.Equal(1999, wrongHash.ErrorCode);
            Assert.Equal("Hash value is invalid.", wrongHash.ErrorMessage);
            Assert.Equal(1999, staleCall.ErrorCode);
            Assert.Equal("CreatedAt is not later than last valid call datetime.", staleCall.ErrorMessage);
            Assert.Equal(TerminalTransactionResult.Succeeded, first.TransactionResult);
            // The repeat is later than the first call by 500 ms, yet it is still refused, because
            // both calls sign the same second.
            Assert.Equal("CreatedAt is not later than last valid call datetime.", repeat.ErrorMessage);
        }

        [Fact]
        public void CancelIsRefusedWhileNoTerminalIsStarted()
        {
            // A new provider finds no terminal on its configured port here until its first call searches.
            _provider.CloseConnection(false);

            Assert.False(Host2tCardTerminalProvider.GetSingleton().CancelTransaction());
        }

        [Fact]
        public void TerminalThatStaysOutOfStateEndsTheCallAfterOneSearch()
        {
            // Keeps the terminal out of state, so the call is expected to end with error 2000 and
            // an Error result.
            Terminal.OutOfState = true;
            try
            {
                var transaction = Run(TransactionType.Purchase);

                Assert.Equal(2000, transaction.ErrorCode);
                Assert.Equal(TerminalTransactionResult.Error, transaction.TransactionResult);
            }
            finally
            {
                Terminal.OutOfState = false;
            }
        }

        [Fact]
        public void CancelDuringPurchaseEndsItCancelled()
        {
            // Holds the card prompt for five seconds, which leaves time to see it and cancel
            // before the purchase ends.
            Terminal.PromptPause = TimeSpan.FromSeconds(5);
            try
            {
                // Taken before the purchase starts, so the wait below matches only this purchase
                // and not an earlier one.
                var before = _provider.GetStatus().LastNewTransaction;
                // Runs on another thread, because ExecuteTransaction blocks until the terminal
                // answers and the cancel has to come from here.
                var purchase = Task.Run(() => Run(TransactionType.Purchase));
                Terminals.WaitFor(() =>
                {
                    var status = _provider.GetStatus();
                    return status.LastNewTransaction > before && (status.TextOnScreen ?? "").Contains("Dra/sätt i kort");
                });

                Assert.True(_provider.CancelTransaction());
                // Result waits for the cancelled purchase to return; the cancel is expected to
                // show as response code X5.
                Assert.Equal(TerminalTransactionResult.Cancel, purchase.Result.TransactionResult);
                Assert.Equal("X5", purchase.Result.ResponseCode);
            }
            finally
            {
                Terminal.PromptPause = TimeSpan.Zero;
            }
        }

        [Fact]
        public void SettlementRequiredRunsTheSettle()
        {
            // The terminal answers the next call with X6.
            Terminal.NextResponseCode = "X6";

            var transaction = Run(TransactionType.Purchase);

            Assert.Equal(6, transaction.ErrorCode);
            Assert.Equal("Settlement required", transaction.ErrorMessage);
            // The last display callback is expected to read Dagsavslut, so a settle has to run
            // after the X6 answer.
            Assert.Equal("Dagsavslut", _provider.GetEventHistory().EventHistory.ToArray().Last(e => e.eventType == "OnDisplayCallback").details);
        }
    }
}
