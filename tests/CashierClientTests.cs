/*
 * Checks the cashier window's service client, run in an AppDomain that reads the window's
 * App.config. It follows a terminal purchase, cancels it and then settles. A purchase from
 * ServiceTests runs on another task while the test polls the client's screen text until the card
 * prompt shows. The test then cancels through the client and expects response code X5, and settles
 * through the client and expects result 1. Terminal.PromptPause is raised to five seconds so each
 * prompt stays up long enough for the poll and the cancel. It is reset to zero before the settle.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Rallaria.CardTerminalCommunicator.Constants;
using Rallaria.CardTerminalCommunicator.UpdateHelper;
using Rallaria.CardTerminalCommunicator.WindowsFormsApplication.CtcServiceReference;
using Rallaria.Encryption;
using Samport.Position;
using Xunit;

namespace Rallaria.CardTerminalCommunicator.Tests
{
    /// <summary>
    /// The cashier window's client, in an AppDomain of its own that reads the cashier's App.config.
    /// </summary>
    public class CashierClient : MarshalByRefObject
    {
        /// <summary>
        /// As a field initializer this runs inside the cashier domain, so the client is built from
        /// that domain's configuration file.
        /// </summary>
        private readonly CardTerminalProviderServiceClient _client = new CardTerminalProviderServiceClient();

        public string TextOnScreen() => _client.GetCardTerminalStatus().TextOnScreen;

        public bool Cancel() => _client.CancelTransaction().IsCancelled;

        /// <summary>The settle of Verktyg → Gör dagsavslut, with the hash made as the window makes it.</summary>
        public int Settle(DateTime now)
        {
            // The README starts the window with LANG=sv_SE.UTF-8.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("sv-SE");
            var hashKey1 = IniFile.GetValue(ConfigurationHost2tConstants.PropertyNameHashKey1, "=", CardTerminalType.HOST2T);
            var hashKey2 = IniFile.GetValue(ConfigurationHost2tConstants.PropertyNameHashKey2, "=", CardTerminalType.HOST2T);
            // now.ToString() is formatted under the sv-SE culture set above, so the string that is
            // hashed depends on that culture being set first.
            return _client.ExecuteTransaction("0", 0, now, 3, Hash.GetValidHash(now.ToString(), hashKey1, hashKey2)).TransactionResultAsInt;
        }
    }

    [Collection("service")]
    public class CashierClientTests
    {
        private readonly CashierClient _cashier;

        public CashierClientTests()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            // The ConfigurationFile setting makes configuration reads in this domain use the
            // window's .exe.config instead of the test assembly's own.
            var domain = AppDomain.CreateDomain("cashier", null, new AppDomainSetup
            {
                ApplicationBase = folder,
                ConfigurationFile = Path.Combine(folder, "Rallaria.CardTerminalCommunicator.WindowsFormsApplication.exe.config")
            });
            // CashierClient derives from MarshalByRefObject, so this is a proxy and every call on
            // it runs in the cashier domain.
            _cashier = (CashierClient)domain.CreateInstanceAndUnwrap(typeof(CashierClient).Assembly.FullName, typeof(CashierClient).FullName);
        }

        [Fact]
        public void WindowFollowsAndCancelsThePurchaseThenSettles()
        {
            Terminal.PromptPause = TimeSpan.FromSeconds(5);
            try
            {
                var till = new ServiceTests();
                var purchase = Task.Run(() => till.Run(1, 100));
                // The ?? "" covers polls that come before the screen has any text.
                Terminals.WaitFor(() => (_cashier.TextOnScreen() ?? "").Contains("Dra/sätt i kort"));

                Assert.True(_cashier.Cancel());
                Assert.Equal("X5", purchase.Result.ResponseCode);
            }
            finally
            {
                Terminal.PromptPause = TimeSpan.Zero;
            }
            Assert.Equal(1, _cashier.Settle(Terminals.NextCreatedAt()));
        }
    }
}
