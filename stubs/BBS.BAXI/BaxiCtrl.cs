// Stand-in for the BBS BAXI terminal control, a device this machine lacks. It holds only the members
// that BaxiCardTerminalProvider and SerialPortHelper use: Open, Administration and Close answer 1, and
// an administration request is followed by a local mode event, as from a terminal with no transaction.
using System;
using System.Threading;

namespace BBS.BAXI
{
    public class AdministrationArgs
    {
        public int AdmCode { get; set; }
        public string OperID { get; set; }
    }

    public class DisplayTextEventArgs : EventArgs
    {
        public int DisplaytextID { get; set; }
        public int DisplaytextSourceID { get; set; }
        public string DisplayText { get; set; }
    }

    public class BaxiErrorEventArgs : EventArgs
    {
        public int ErrorCode { get; set; }
        public string ErrorString { get; set; }
    }

    public class LocalModeEventArgs : EventArgs
    {
        public int AccumulatorUpdate { get; set; }
        public string AcquirerMerchantID { get; set; }
        public string AED { get; set; }
        public string AID { get; set; }
        public string ATC { get; set; }
        public string CardIssuerName { get; set; }
        public string IAC { get; set; }
        public int IssuerId { get; set; }
        public string LocalModeResultData { get; set; }
        public string RejectionReason { get; set; }
        public int RejectionSource { get; set; }
        public string ResponseCode { get; set; }
        public int Result { get; set; }
        public string SequenceNumber { get; set; }
        public string SessionNumber { get; set; }
        public string StanAuth { get; set; }
        public int SurchargeAmount { get; set; }
        public string TCC { get; set; }
        public string TerminalID { get; set; }
        public string Timestamp { get; set; }
        public int TipAmount { get; set; }
        public int TotalAmount { get; set; }
        public string TruncatedPan { get; set; }
        public string TSI { get; set; }
        public string TVR { get; set; }
        public int VerificationMethod { get; set; }
    }

    public class PrintTextEventArgs : EventArgs { public string PrintText { get; set; } }

    public class StdRspReceivedArgs : EventArgs { public string Response { get; set; } }

    public class TLDReceivedArgs : EventArgs
    {
        public string TldType { get; set; }
        public byte[] TldData { get; set; }
    }

    public class TerminalReadyEventArgs : EventArgs { }

    public interface IBaxiEvents
    {
        void OnDisplayText(object sender, DisplayTextEventArgs args);
        void OnError(object sender, BaxiErrorEventArgs args);
        void OnLocalMode(object sender, LocalModeEventArgs args);
        void OnPrintText(object sender, PrintTextEventArgs args);
        void OnStdRsp(object sender, StdRspReceivedArgs args);
        void OnTLDReceived(object sender, TLDReceivedArgs args);
        void OnTerminalReady(object sender, TerminalReadyEventArgs args);
    }

    public class BaxiCtrl : IDisposable
    {
        public event EventHandler<DisplayTextEventArgs> OnDisplayText;
        public event EventHandler<BaxiErrorEventArgs> OnError;
        public event EventHandler<LocalModeEventArgs> OnLocalMode;
        public event EventHandler<PrintTextEventArgs> OnPrintText;
        public event EventHandler<StdRspReceivedArgs> OnStdRsp;
        public event EventHandler<TLDReceivedArgs> OnTLDReceived;
        public event EventHandler<TerminalReadyEventArgs> OnTerminalReady;

        public string LogFilePrefix { get; set; }
        public string LogFilePath { get; set; }
        public int TraceLevel { get; set; }
        public int BaudRate { get; set; }
        public int ComPort { get; set; }
        public string DeviceString { get; set; }
        public int PowerCycleCheck { get; set; }
        public int TidSupervision { get; set; }
        public int HostPort { get; set; }
        public string HostIpAddress { get; set; }
        public string VendorInfoExtended { get; set; }
        public int CutterSupport { get; set; }
        public int PrinterWidth { get; set; }
        public int DisplayWidth { get; set; }
        public int IndicateEotTransaction { get; set; }
        public int AutoGetCustomerInfo { get; set; }
        public int TerminalReady { get; set; }
        public int UseDisplayTextID { get; set; }
        public int UseExtendedLocalMode { get; set; }
        public string SerialDriver { get; set; }
        public int MethodRejectCode { get; private set; }
        public string MethodRejectInfo { get; private set; }

        public int Open()
        {
            return 1;
        }

        public int Administration(AdministrationArgs args)
        {
            ThreadPool.QueueUserWorkItem(_ => OnLocalMode?.Invoke(this, new LocalModeEventArgs { Result = 1, VerificationMethod = -1, TCC = "" }));
            return 1;
        }

        public int Close()
        {
            return 1;
        }

        public void Dispose()
        {
        }
    }
}
