// Stand-in for the Samport T4220 terminal SDK, a device this machine lacks. It holds only the members
// that Host2tCardTerminalProvider and SerialPortHelper call, and answers as a terminal would on any
// serial port that the system lists.
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace Samport.Position
{
    public delegate void DisplayCallbackHandler(Terminal terminal, string text);

    public class ObjectStateException : Exception
    {
        public ObjectStateException(string message) : base(message) { }
    }

    public class StatusArguments { public string StatusField { get; set; } }

    public class StatusResult { public string ResponseCode { get; set; } }

    public class SaleArguments
    {
        public int Amount { get; set; }
        public int Vat { get; set; }
        public bool DirectCapture { get; set; }
        public bool ReceiptFlag { get; set; }
    }

    public class RefundArguments
    {
        public int Amount { get; set; }
        public int Vat { get; set; }
        public string Password { get; set; }
    }

    public class AuthorizationResult
    {
        public string ResponseCode { get; set; }
        public int Amount { get; set; }
        public string AccountType { get; set; }
        public string AcquiringBank { get; set; }
        public string AcquirerReference { get; set; }
        public string CardProduct { get; set; }
        public string ExpiryDate { get; set; }
        public string Pan { get; set; }
        public string EncryptedPan { get; set; }
        public string TerminalId { get; set; }
        public string Aid { get; set; }
        public string Tsi { get; set; }
        public string Tvr { get; set; }
        public string AuthEntity { get; set; }
        public string AuthMethod { get; set; }
        public string BatchNumber { get; set; }
        public string EntryMode { get; set; }
        public string IdMethod { get; set; }
        public string MerchantId { get; set; }
        public string Rrn { get; set; }
        public int ProcessCode { get; set; }
        public string Auth { get; set; }
        public string SpdhResponseCode { get; set; }
        public string ReceiptNumber { get; set; }
    }

    public class SaleResult : AuthorizationResult { public bool PinFlag { get; set; } }

    public class RefundResult : AuthorizationResult { }

    public class SettleResult
    {
        public string ResponseCode { get; set; }
        public int Amount { get; set; }
        public int AmountOfSales { get; set; }
        public int AmountOfRefunds { get; set; }
    }

    public abstract class Terminal
    {
        /// <summary>How long each prompt stays on the display before the terminal goes on.</summary>
        public static TimeSpan PromptPause = TimeSpan.FromSeconds(2);

        /// <summary>When set, the next sale, refund or settle answers with this code instead of "00".</summary>
        public static string NextResponseCode;

        /// <summary>While set, sales, refunds and settles fail with ObjectStateException, though a status request still answers.</summary>
        public static bool OutOfState;

        private static int _sales;
        private static int _refunds;
        private static int _receiptNumber;
        private static int _batchNumber = 1;

        private readonly ManualResetEvent _cancel = new ManualResetEvent(false);
        private bool _started;

        public string Id { get; set; }
        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public int Timeout { get; set; }
        public DisplayCallbackHandler DisplayCallback { get; set; }

        public void Start()
        {
            if (!SerialPort.GetPortNames().Contains(PortName))
            {
                throw new IOException(string.Format("The port '{0}' does not exist.", PortName));
            }
            _started = true;
        }

        public void Stop()
        {
            _started = false;
        }

        public void Status(StatusResult result, StatusArguments arguments)
        {
            EnsureStarted(false);
            result.ResponseCode = "00";
        }

        // The terminal's 8-bit display line turns å, ä and ö into U+FFFD on the way to the caller.
        public void Sale(SaleResult result, SaleArguments arguments)
        {
            if (Authorize(result, arguments.Amount, "Dra/s\uFFFDtt i kort", "Ange PIN:", "Godk\uFFFDnt"))
            {
                result.PinFlag = true;
                _sales += arguments.Amount;
            }
        }

        public void Refund(RefundResult result, RefundArguments arguments)
        {
            if (Authorize(result, arguments.Amount, "Dra/s\uFFFDtt i kort", "Godk\uFFFDnt"))
            {
                _refunds += arguments.Amount;
            }
        }

        public void Settle(SettleResult result)
        {
            EnsureStarted();
            Show("Dagsavslut");
            result.ResponseCode = TakeResponseCode();
            if (result.ResponseCode == "00")
            {
                result.AmountOfSales = _sales;
                result.AmountOfRefunds = _refunds;
                result.Amount = _sales - _refunds;
                _sales = _refunds = 0;
                _batchNumber++;
            }
        }

        public void Cancel()
        {
            _cancel.Set();
        }

        private bool Authorize(AuthorizationResult result, int amount, params string[] prompts)
        {
            EnsureStarted();
            _cancel.Reset();
            foreach (var prompt in prompts)
            {
                Show(prompt);
                if (_cancel.WaitOne(PromptPause))
                {
                    result.ResponseCode = "X5";
                    return false;
                }
            }

            result.ResponseCode = TakeResponseCode();
            result.Amount = amount;
            result.TerminalId = Id;
            result.MerchantId = "0000123456";
            result.AccountType = "CREDIT";
            result.AcquiringBank = "STANDIN";
            result.CardProduct = "VISA";
            result.Pan = "************0010";
            result.EncryptedPan = "";
            result.ExpiryDate = "2812";
            result.Aid = "A0000000031010";
            result.EntryMode = "C";
            result.IdMethod = "@";
            result.AuthMethod = "1";
            result.BatchNumber = _batchNumber.ToString();
            result.ReceiptNumber = Interlocked.Increment(ref _receiptNumber).ToString();
            result.Rrn = result.ReceiptNumber.PadLeft(12, '0');
            return result.ResponseCode == "00";
        }

        private void Show(string text)
        {
            DisplayCallback?.Invoke(this, text);
        }

        private static string TakeResponseCode()
        {
            return Interlocked.Exchange(ref NextResponseCode, null) ?? "00";
        }

        private void EnsureStarted(bool forTransaction = true)
        {
            if (!_started || (forTransaction && OutOfState))
            {
                throw new ObjectStateException("The terminal is not started.");
            }
        }
    }
}

namespace Samport.Position.Host2T
{
    public class T4220 : Terminal
    {
    }
}
