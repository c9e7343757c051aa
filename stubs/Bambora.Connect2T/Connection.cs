// Stand-in for the Bambora Connect2T SDK, which talks to a card terminal this machine lacks. It holds
// only the members that Connect2TCardTerminalProvider calls, and answers each request as a terminal
// would, through the callbacks on another thread.
using System;
using System.Threading;

namespace Bambora.Connect2T
{
    public delegate void MessageReceivedHandler(object source, MessageReceivedArgs eventarg);

    public class MessageReceivedArgs : EventArgs
    {
        private readonly Response _data;
        private readonly string _info;

        public MessageReceivedArgs(Response data, string info)
        {
            _data = data;
            _info = info;
        }

        public Response GetData() { return _data; }

        public string GetMessageInfo() { return _info; }
    }

    public class Response
    {
        public Response(string messageType) { GetMessageType = messageType; }

        public string GetMessageType { get; }
        public int? Result { get; set; }
        public int? TransactionResult { get; set; }
        public int? TransactionType { get; set; }
        public string DialogText { get; set; }
        public string ErrorData { get; set; }
        public int? ErrorField { get; set; }
        public string ReceiptData { get; set; }
        public int? ReceiptType { get; set; }
        public int? BaseAmount { get; set; }
        public string FinancialInstitution { get; set; }
        public string AcquirerId { get; set; }
        public string ProductName { get; set; }
        public string MaskedPAN { get; set; }
        public string TerminalId { get; set; }
        public string BatchReference { get; set; }
        public char? EntryMode { get; set; }
        public string MerchantId { get; set; }
        public string RetrievalReference { get; set; }
        public string SPDHResponseCode { get; set; }
        public string InternalReference { get; set; }
        public char? VerificationMethod { get; set; }
    }

    public abstract class Request { }

    public class GetInformationRequest : Request { }

    public class SettleRequest : Request { }

    public class CancelRequest : Request { }

    public abstract class PaymentRequest : Request
    {
        public string CurrencyCode { get; set; }
        public int BaseAmount { get; set; }
        public char EnableDialog { get; set; }
        public bool SendReceipt { get; set; }
        public char EntryOption { get; set; }
    }

    public class SaleRequest : PaymentRequest { }

    public class RefundRequest : PaymentRequest { }

    public class Connection : IDisposable
    {
        /// <summary>How long each dialog text stays on the terminal before it goes on.</summary>
        public static TimeSpan DialogPause = TimeSpan.FromSeconds(2);

        /// <summary>When set, the next sale, refund or settle answers with this Result instead of none (successful).</summary>
        public static int? NextResult;

        /// <summary>When set, the next sale, refund or settle answers with this TransactionResult instead of 0 (approved).</summary>
        public static int? NextTransactionResult;

        private static int _total;
        private static int _reference;

        private readonly int _serialPort;
        private readonly MessageReceivedHandler _onResponse;
        private readonly MessageReceivedHandler _onError;
        private readonly ManualResetEvent _cancel = new ManualResetEvent(false);
        private volatile bool _inPayment;
        private bool _disposed;

        public Connection(int serialPort, int baudRate, MessageReceivedHandler onResponse, MessageReceivedHandler onError, MessageReceivedHandler onInternetMessage)
        {
            _serialPort = serialPort;
            _onResponse = onResponse;
            _onError = onError;
        }

        public int LogMode { get; set; }
        public bool IsRelativeLogPath { get; set; }

        public void SendRequest(Request request)
        {
            if (_disposed)
            {
                ThreadPool.QueueUserWorkItem(_ => _onError(this, new MessageReceivedArgs(new Response(request.GetType().Name), "Failed to send message: the connection is closed.")));
                return;
            }
            if (request is CancelRequest)
            {
                if (_inPayment)
                {
                    _cancel.Set();
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(_ => Send(new Response("CancelResponse") { TransactionResult = 1 }));
                }
                return;
            }
            if (request is PaymentRequest)
            {
                _cancel.Reset();
                _inPayment = true;
            }
            ThreadPool.QueueUserWorkItem(_ => Answer(request));
        }

        public void Dispose()
        {
            _disposed = true;
        }

        private void Answer(Request request)
        {
            if (request is GetInformationRequest)
            {
                Send(new Response("GetInformationResponse") { TerminalId = "C2T" + _serialPort });
            }
            else if (request is SettleRequest)
            {
                Dialog("Dagsavslut");
                var settle = Final("SettleResponse", Interlocked.Exchange(ref _total, 0));
                Send(settle);
            }
            else
            {
                var payment = (PaymentRequest)request;
                bool isSale = payment is SaleRequest;
                foreach (var text in new[] { string.Format("Belopp {0:0.00} kr", payment.BaseAmount / 100m), "Sätt i/dra kort", "Ange PIN", "Godkänt" })
                {
                    Dialog(text);
                    if (_cancel.WaitOne(DialogPause))
                    {
                        _inPayment = false;
                        Send(new Response("CancelResponse") { TransactionResult = 2 });
                        return;
                    }
                }
                _inPayment = false;
                var reference = Interlocked.Increment(ref _reference).ToString("D6");
                Send(new Response("ReceiptRequest") { ReceiptType = 2, ReceiptData = "\u001bKVITTO BUTIK " + reference });
                Send(new Response("ReceiptRequest") { ReceiptType = 1, ReceiptData = "\u001bKVITTO KUND " + reference });
                var answer = Final(isSale ? "SaleResponse" : "RefundResponse", payment.BaseAmount);
                answer.TransactionType = isSale ? 1 : 2;
                answer.MaskedPAN = "************0010";
                answer.ProductName = "VISA";
                answer.EntryMode = 'C';
                answer.VerificationMethod = 'A';
                answer.InternalReference = reference;
                answer.RetrievalReference = reference;
                if (answer.TransactionResult == 0 && !answer.Result.HasValue)
                {
                    Interlocked.Add(ref _total, isSale ? payment.BaseAmount : -payment.BaseAmount);
                }
                Send(answer);
            }
        }

        private Response Final(string messageType, int amount)
        {
            return new Response(messageType)
            {
                Result = Take(ref NextResult),
                TransactionResult = Take(ref NextTransactionResult) ?? 0,
                BaseAmount = amount,
                TerminalId = "C2T" + _serialPort,
                MerchantId = "0000123456"
            };
        }

        private static int? Take(ref int? next)
        {
            lock (typeof(Connection))
            {
                var value = next;
                next = null;
                return value;
            }
        }

        private void Dialog(string text)
        {
            Send(new Response("DialogRequest") { DialogText = text });
        }

        private void Send(Response response)
        {
            _onResponse(this, new MessageReceivedArgs(response, response.GetMessageType));
        }
    }
}
