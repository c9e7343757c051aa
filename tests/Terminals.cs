using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Rallaria.CardTerminalCommunicator.UpdateHelper;
using Rallaria.Encryption;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rallaria.CardTerminalCommunicator.Tests
{
    /// <summary>
    /// The providers are process-wide singletons that read their ini files in the output folder, so
    /// every test prepares the same settings there before it reaches them.
    /// </summary>
    internal static class Terminals
    {
        public const string Key1 = "k1";
        public const string Key2 = "k2";

        static Terminals()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            foreach (var file in new[] { "host2t.ini", "connect2t.ini" })
            {
                SettingsHelper.UpdateSetting(file, "Key1", Key1, "=");
                SettingsHelper.UpdateSetting(file, "Key2", Key2, "=");
            }
            // COM1 never exists here, and the provider waits three times this before it searches.
            SettingsHelper.UpdateSetting("host2t.ini", "SecondsToWaitForNextPortExistsControl", "0", "=");
            Samport.Position.Terminal.PromptPause = TimeSpan.Zero;
            Bambora.Connect2T.Connection.DialogPause = TimeSpan.Zero;
        }

        /// <summary>Runs the static constructor, which prepares the settings once.</summary>
        public static void Prepare()
        {
        }

        // Starts at the run's start, as a run before may have stored a call in this very second.
        private static DateTime _lastCreatedAt = DateTime.Now;

        /// <summary>
        /// A till's createdAt: the time now, once the second of the one before has passed, since the
        /// hash signs whole seconds and a second call within one of them counts as a repeat.
        /// </summary>
        public static DateTime NextCreatedAt()
        {
            var now = DateTime.Now;
            while (now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond)) <= _lastCreatedAt)
            {
                Thread.Sleep(50);
                now = DateTime.Now;
            }
            return _lastCreatedAt = now;
        }

        /// <summary>The hash that a till sends: createdAt written in the sv-SE culture, hashed with both keys.</summary>
        public static string HashOf(DateTime createdAt)
        {
            return Hash.GetValidHash(createdAt.ToString(new CultureInfo("sv-SE")), Key1, Key2);
        }

        public static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < until)
            {
                Thread.Sleep(200);
            }
            Assert.True(condition());
        }
    }
}
