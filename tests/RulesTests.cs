/*
 * Checks rules shared outside one provider's transaction flow: how the base class builds its
 * display text, the hash, enum parsing, key=value settings files, which ini file each provider
 * type uses, reading the provider type from a folder, the serial port search, and how the Baxi
 * provider handles errors and cancel. DisplayOnly reaches the base class's protected display text
 * without a terminal. Every other member it has throws.
 */
using System;
using System.IO;
using System.Linq;
using BBS.BAXI;
using Rallaria.CardTerminalCommunicator.CardTerminalProvider.Base;
using Rallaria.CardTerminalCommunicator.CardTerminalProvider.BaxiProvider;
using Rallaria.CardTerminalCommunicator.Constants;
using Rallaria.CardTerminalCommunicator.HardwareHelper;
using Rallaria.CardTerminalCommunicator.Model;
using Rallaria.CardTerminalCommunicator.UpdateHelper;
using Rallaria.Encryption;
using Xunit;

namespace Rallaria.CardTerminalCommunicator.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Overrides every abstract member with a throw, so only the base class's display logic can
        /// run.
        /// </summary>
        private class DisplayOnly : CardTerminalProviderBase
        {
            public string Text => CurrentTextOnTerminalDisplay;
            public void Show(string text, bool clear = false) => UpdateLocallyStoredText(text, clear, false);
            public override CardTerminalTransaction ExecuteTransaction(string transactionId, int amount, DateTime createdAt, CardTerminalTransaction.TransactionType transactionType, string hash, string currency) => throw new NotSupportedException();
            public override CardTerminalStatus GetStatus() => throw new NotSupportedException();
            public override CardTerminalEventHistory GetEventHistory() => throw new NotSupportedException();
            public override bool CloseConnection(bool newComPort) => throw new NotSupportedException();
            public override bool CancelTransaction() => throw new NotSupportedException();
            public override int GetCurrentSerialPort() => throw new NotSupportedException();
            public override bool SetBankAuthorizationCode(string bankAuthorizationCode) => throw new NotSupportedException();
            public override void PrintReceipt(string url) => throw new NotSupportedException();
            public override void SetPrintReceipt(bool printReceipt) => throw new NotSupportedException();
            public override void ResetTerminal() => throw new NotSupportedException();
        }

        /// <summary>
        /// New text goes on a new line, and the same text shown again at once is skipped. After a
        /// pause an empty line comes first, and clear replaces everything; so A, B, B gives A and
        /// B, and C after the pause adds a blank line before it.
        /// </summary>
        [Fact]
        public void DisplayTextIsAppendedSkippedSpacedAndCleared()
        {
            var display = new DisplayOnly();
            var nl = Environment.NewLine;

            display.Show("A");
            display.Show("B");
            display.Show("B");
            Assert.Equal("A" + nl + "B", display.Text);

            // A pause this long is what puts the empty line before C; a shorter one could fall
            // under the base class's threshold and leave it out.
            System.Threading.Thread.Sleep(400);
            display.Show("C");
            Assert.Equal("A" + nl + "B" + nl + nl + "C", display.Text);

            display.Show("D", clear: true);
            Assert.Equal("D", display.Text);
        }

        [Fact]
        public void ValidHashIsMd5OfKey2AndTheMd5OfKey1AndValue()
        {
            // Pins GetValidHash for this value and these keys. Terminals.HashOf builds every till
            // hash the same way, so changing the hash breaks every signed call in the other tests.
            Assert.Equal("e5d863ef23e5ca8d77daa2b305f9b65e", Hash.GetValidHash("2026-12-14 10:15:00", "k1", "k2"));
        }

        [Fact]
        public void EnumParserFallsBackOnBlankAndThrowsOnUnknown()
        {
            // A blank name falls back to HOST2T instead of throwing, while a name that is not in
            // the enum throws ArgumentException.
            Assert.Equal(CardTerminalType.HOST2T, EnumParser.ParseEnum<CardTerminalType>(" "));
            Assert.Equal(CardTerminalType.BAXI, EnumParser.ParseEnum<CardTerminalType>("BAXI"));
            Assert.Throws<ArgumentException>(() => EnumParser.ParseEnum<CardTerminalType>("Nets"));
        }

        [Fact]
        public void SettingsAreReadReplacedAndAdded()
        {
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "ComPort=COM3", "ComPortSpeed=9600" });

            // Reading a key that is not there reports Exist false rather than throwing.
            Assert.False(SettingsHelper.ReadSetting(file, "Key1", "=").Exist);
            SettingsHelper.UpdateSetting(file, "ComPort", "COM4", "=");
            SettingsHelper.UpdateSetting(file, "Key1", "a=b", "=");

            // An existing key is replaced where it stands and a new key is added at the end. A
            // value that contains the separator, a=b, is written and read back whole.
            Assert.Equal(new[] { "ComPort=COM4", "ComPortSpeed=9600", "Key1=a=b" }, File.ReadAllLines(file));
            Assert.Equal("a=b", SettingsHelper.ReadSetting(file, "Key1", "=").Value);
            // A file that does not exist reads as a missing setting.
            Assert.False(SettingsHelper.ReadSetting(file + ".missing", "Key1", "=").Exist);
        }

        [Fact]
        public void IniFileOfEachProviderIsItsOwnFileInTheCurrentDirectory()
        {
            Terminals.Prepare();
            IniFile.SetValue("Probe", "connect", "=", CardTerminalType.CONNECT2T);
            IniFile.SetValue("Probe", "host", "=", CardTerminalType.HOST2T);

            // Read through the relative name host2t.ini, which works because Terminals made the
            // output folder the current directory. The HOST2T value lands there and not in the
            // CONNECT2T file.
            Assert.Equal("host", SettingsHelper.ReadSetting("host2t.ini", "Probe", "=").Value);
            Assert.Equal("connect", IniFile.GetValue("Probe", "=", CardTerminalType.CONNECT2T));
            // BAXI has no ini file, so asking for one throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => IniFile.GetValue("Probe", "=", CardTerminalType.BAXI));
        }

        [Fact]
        public void TerminalProviderTypeIsReadFromTheFolderInAnyCase()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var file = Path.Combine(folder, WindowsServiceConstants.CardTerminalProviderTypeSettingFileName);

            File.WriteAllText(file, "CardTerminalType=connect2t");
            // The stored value is lower case, yet it parses to CONNECT2T.
            Assert.Equal(CardTerminalType.CONNECT2T, Terminal.GetTerminalProviderType(folder));

            File.WriteAllText(file, "CardTerminalType=Nets");
            // Assert.Throws matches the exact type, so the unknown name has to surface as a plain
            // Exception.
            Assert.Throws<Exception>(() => Terminal.GetTerminalProviderType(folder));
        }
    
        [Fact]
        public void PortSearchFindsTheTerminalAndReadsTheNumberOffThePortName()
        {
            // Searching from port 0 is expected to find the Host2t terminal on the first port the
            // machine lists.
            var reply = SerialPortHelper.GetSerialPort(CardTerminalType.HOST2T, 0);

            Assert.True(reply.Found);
            Assert.Equal(SerialPortHelper.GetPortNumber(System.IO.Ports.SerialPort.GetPortNames().First()), reply.PortNumber);
            Assert.Equal(12, SerialPortHelper.GetPortNumber("COM12"));
            // A port name with no digits after COM gives null, not zero.
            Assert.Null(SerialPortHelper.GetPortNumber("COM"));
            // No CONNECT2T terminal answers on these ports.
            Assert.False(SerialPortHelper.GetSerialPort(CardTerminalType.CONNECT2T, 0).Found);
        }

        [Fact]
        public void OnlyABaxiSendErrorAsksForANewPortUntilTheConnectionIsClosed()
        {
            var baxi = BaxiCardTerminalProvider.GetSingleton();

            // Error 7009 leaves no error occurrence, so it asks for no new port.
            baxi.OnError(null, new BaxiErrorEventArgs { ErrorCode = 7009, ErrorString = "No response from terminal" });
            Assert.False(baxi.GetStatus().ErrorOccurrence.HasOccurred);

            baxi.OnError(null, new BaxiErrorEventArgs { ErrorCode = 2011, ErrorString = "Error when sending message" });
            Assert.True(baxi.GetStatus().ErrorOccurrence.HasOccurred);
            Assert.Equal(2011, baxi.GetStatus().ErrorOccurrence.ErrorCode);

            // Closing with a new port clears the occurrence that error 2011 set.
            Assert.True(baxi.CloseConnection(true));
            Assert.False(baxi.GetStatus().ErrorOccurrence.HasOccurred);
        }

        [Fact]
        public void BaxiCancelBeforeAnyTerminalOpensOneAndHearsItsAnswer()
        {
            // Closes first so that no terminal is open when the cancel comes.
            BaxiCardTerminalProvider.GetSingleton().CloseConnection(true);
            var baxi = BaxiCardTerminalProvider.GetSingleton();

            Assert.True(baxi.CancelTransaction());
            // The cancel returns true and then opens a terminal, so an OnLocalMode event is
            // expected within WaitFor's ten seconds.
            Terminals.WaitFor(() => baxi.GetEventHistory().EventHistory.ToArray().Any(e => e.eventType == "OnLocalMode"));
        }
    }
}
