/*
 * Drives a card terminal through the BBS.BAXI BaxiCtrl control and exposes it through the
 * CardTerminalProviderBase interface as one shared provider instance. The control is created and
 * opened lazily on first use of the CardTerminal property, which attaches this class's handlers to
 * its events. Results then arrive asynchronously through those handlers: OnLocalMode fills the
 * shared _transaction, and OnError marks it as an error. Two flags are shared between callers and
 * handlers: _terminalReady is cleared while a request is outstanding and restored by
 * OnTerminalReady or on failure, and _terminalAnswer is set to true when an outcome comes back.
 * CloseConnection drops both the control and the singleton, so the next GetSingleton call starts
 * over.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Reflection;
using Rallaria.CardTerminalCommunicator.Model;
using Rallaria.CardTerminalCommunicator.CardTerminalProvider.Base;
using Common.Logging;
using BBS.BAXI;

namespace Rallaria.CardTerminalCommunicator.CardTerminalProvider.BaxiProvider
{
    /// <summary>
    /// The public On... handlers implement IBaxiEvents, and InitTerminal attaches them to each
    /// newly opened control.
    /// </summary>
    public class BaxiCardTerminalProvider : CardTerminalProviderBase, IBaxiEvents
    {
        /// <summary>
        /// Shared instance handed out by GetSingleton. CloseConnection resets it to null, so a
        /// later GetSingleton call builds a new provider and reruns the constructor.
        /// </summary>
        private static BaxiCardTerminalProvider _baxiCardTerminalProvider = null;
        /// <summary>
        /// There are two locks. padlockProvider guards creation of the provider, and
        /// padlockTerminal guards lazy creation of the control, so the three-second wait in
        /// InitTerminal does not block GetSingleton.
        /// </summary>
        private static readonly object padlockProvider = new object();
        private static readonly object padlockTerminal = new object();

        /// <summary>
        /// Time of the last OnLocalMode event that carried a real result. Events with
        /// VerificationMethod -1 return before updating it. GetStatus reports it.
        /// </summary>
        private DateTime _lastOnLocalModeEvent = DateTime.MinValue;
        private DateTime _lastNewTransaction = DateTime.MinValue;
        /// <summary>
        /// Transaction that the event handlers write results into.
        /// FillTransactionWithPurchaseResult creates one when it is null, while the error and
        /// cancel paths skip it when it is null.
        /// </summary>
        private CardTerminalTransaction _transaction;
        /// <summary>
        /// Operator id sent as OperID with the cancellation request in CancelTransaction.
        /// </summary>
        private string _operatorId = "0000";
        /// <summary>
        /// Set to true when an error or a local-mode result arrives, or when an open or cancel
        /// fails. GetStatus and GetEventHistory report it as the text "True" or "False".
        /// </summary>
        private bool _terminalAnswer;
        /// <summary>
        /// Busy flag, false while an initialization or request is outstanding. InitTerminal and
        /// CancelTransaction refuse to start while it is false. OnTerminalReady, the failure paths
        /// and CloseConnection set it back to true.
        /// </summary>
        private bool _terminalReady = true;
        /// <summary>
        /// ComPort that the control reports right after a successful Open.
        /// </summary>
        private int _portUsedAtInit;

        /// <summary>
        /// Private, so instances come only from GetSingleton. It fills the base identity fields and
        /// logs the name and version of the assembly that contains BaxiCtrl.
        /// </summary>
        private BaxiCardTerminalProvider()
        {
            Log.Info("BaxiCardTerminalProvider constructor called.");
            _id = "200";
            _providerName = "Baxi";
            _providerAssemblyName = Assembly.GetAssembly(typeof(BaxiCtrl)).GetName().Name;
            _providerAssemblyVersion = Assembly.GetAssembly(typeof(BaxiCtrl)).GetName().Version.ToString();
            Log.InfoFormat("Using Baxi assembly: {0}, version: {1}", _providerAssemblyName, _providerAssemblyVersion);
        }

        /// <summary>
        /// Creates the provider on the first call and returns the same one afterwards. The lock
        /// stops two threads from both seeing null and creating two instances.
        /// </summary>
        public static BaxiCardTerminalProvider GetSingleton()
        {
            lock (padlockProvider)
            {
                if (_baxiCardTerminalProvider == null)
                {
                    _baxiCardTerminalProvider = new BaxiCardTerminalProvider();
                }
                return _baxiCardTerminalProvider;
            }
        }

        private BaxiCtrl _cardTerminal;
        /// <summary>
        /// Lazily creates and opens the control under padlockTerminal. Once _cardTerminal is
        /// non-null it is returned as is, so initialization runs once per control. If InitTerminal
        /// throws, the exception leaves the getter and _cardTerminal has already been reset to null
        /// through the ref parameter, so the next access tries again.
        /// </summary>
        private BaxiCtrl CardTerminal
        {
            get
            {
                lock (padlockTerminal)
                {
                    if (_cardTerminal != null)
                    {
                        Log.Info("Get existing cardterminal object.");
                        return _cardTerminal;
                    }
                    Log.Info("Create new cardterminal object.");
                    _cardTerminal = new BaxiCtrl();
                    // Passed by ref so that a failed Open can clear the field itself before
                    // throwing.
                    InitTerminal(ref _cardTerminal);
                    return _cardTerminal;
                }
            }
        }

        /// <summary>
        /// Opens the control, attaches the event handlers and sets the control options. The
        /// CardTerminal getter is its only caller, so this runs before any other use of a new
        /// control.
        /// </summary>
        private void InitTerminal(ref BaxiCtrl cardTerminal)
        {
            Log.Info("Init terminal started.");

            // While a request is outstanding this returns without opening the control or attaching
            // handlers, and the getter still stores and returns that control.
            if (!_terminalReady)
            {
                Log.Error("InitTerminal can not proceed since the terminal is not ready for a transaction.");
                return;
            }
            // Marks the terminal busy for the open and for the wait below.
            _terminalReady = false;
            LastTextItemInCurrentTextOnTerminalDisplayDateTime = DateTime.MinValue;
            // An Open() result of 0 is treated as failure. The reject code and info are logged,
            // and the reinit error is recorded with the send-message error code.
            if (cardTerminal.Open() == 0)
            {
                Log.ErrorFormat("Could not open connection to Card Terminal. Code: {0}. Info: {1}", cardTerminal.MethodRejectCode, cardTerminal.MethodRejectInfo);
                _errorNeedToReinitTerminal.HasOccurred = true;
                _errorNeedToReinitTerminal.ErrorTime = DateTime.Now;
                _errorNeedToReinitTerminal.ErrorCode = (int)OnError_ErrorCodes.Error_when_sending_message;
                if (_transaction != null)
                {
                    _transaction.TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Error; //00=Purchase refused, 01=Purchase Approved, 02=Transaction is annulated, 03=Transaction is aborted due to technical error  04=Transaction result not known
                }
                // Clears the caller's field through the ref parameter and restores both flags. The
                // next CardTerminal access then starts with a new control rather than reusing this
                // one.
                cardTerminal = null;
                _terminalReady = true;
                _terminalAnswer = true;
                Log.Error("Will throw CouldNotInitializeTerminalException");
                throw new CouldNotInitializeTerminalException("No connection to terminal. Cardterminal.Open() result = 0.");
            }

            _portUsedAtInit = cardTerminal.ComPort;

            // Handlers are attached only after a successful Open, and only once per control,
            // because the getter never reinitializes a control it already holds.
            cardTerminal.OnDisplayText += OnDisplayText;
            cardTerminal.OnError += OnError;
            cardTerminal.OnLocalMode += OnLocalMode;
            cardTerminal.OnPrintText += OnPrintText;
            cardTerminal.OnStdRsp += OnStdRsp;
            cardTerminal.OnTLDReceived += OnTLDReceived;
            cardTerminal.OnTerminalReady += OnTerminalReady;
            // Turns on display-text ids and extended local mode. OnDisplayText reads
            // DisplaytextID, and AddDisplayText reacts to id 1.
            cardTerminal.UseDisplayTextID = 1;
            cardTerminal.UseExtendedLocalMode = 1;

            // Waits three seconds before marking the terminal ready. This runs inside the getter's
            // lock, so other threads touching CardTerminal wait as well.
            System.Threading.Thread.Sleep(3000);
            _terminalReady = true;
            Log.Info("Init terminal done.");
        }

        public override CardTerminalTransaction ExecuteTransaction(string transactionId, int amount, DateTime createdAt, CardTerminalTransaction.TransactionType transactionType, string hash, string currency)
        {
            throw new NotImplementedException("implementera validering av hash");
        }

        public override CardTerminalProviderInfo GetInfo()
        {
            return base.GetInfo();
        }

        /// <summary>
        /// Builds a snapshot from fields that the event handlers and failure paths set. Status is
        /// the text form of the bool, so it is "True" or "False".
        /// </summary>
        public override CardTerminalStatus GetStatus()
        {
            return new CardTerminalStatus
                                 {
                                     TextOnScreen = CurrentTextOnTerminalDisplay,
                                     Status = _terminalAnswer.ToString(),
                                     LastOnLocalModeEvent = _lastOnLocalModeEvent,
                                     LastNewTransaction = _lastNewTransaction,
                                     ErrorOccurrence = _errorNeedToReinitTerminal,
                                     TerminalIsReadyForTransaction = _terminalReady
                                 };
        }

        /// <summary>
        /// Returns the same display text and answer flag as GetStatus, plus the history that every
        /// handler adds to through AddEventHistory.
        /// </summary>
        public override CardTerminalEventHistory GetEventHistory()
        {
            return new CardTerminalEventHistory { TextOnScreen = CurrentTextOnTerminalDisplay, Status = _terminalAnswer.ToString(), EventHistory = EventHistory};
        }

        /// <summary>
        /// Copies a financial local-mode result into _transaction, creating one when none is
        /// pending so the result is kept. OnLocalMode calls it only for FinancialTransactionOK and
        /// TransactionRejected.
        /// </summary>
        private void FillTransactionWithPurchaseResult(LocalModeEventArgs args)
        {
            Log.Debug("FillPurchaseWithResult START.");
            
            if (_transaction == null)
            {
                Log.Debug("FillPurchaseWithResult Create a new CardTerminalTransaction.");
                _transaction = new CardTerminalTransaction();
            }

            // Any result other than FinancialTransactionOK counts as Failed. With the two values
            // OnLocalMode passes, this means TransactionRejected (2) becomes Failed.
            if (args.Result == (int)OnLocalMode_Response_Result.FinancialTransactionOK)
            {
                _transaction.TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Succeeded; 
            }
            else
            {
                _transaction.TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Failed;
            }
                        
            _transaction.ReferenceNumber = args.StanAuth; //Or args.StanGw=Unique reference number for MOSS B2 and GW transactions
            _transaction.TransactionConditionCode = args.TCC;//contains critical information for the outcome of the transaction, e.g. guaranteed or not guaranteed.
            _transaction.TruncatedPan = args.TruncatedPan;
            _transaction.CardName = args.CardIssuerName;
            _transaction.CompleteAnswer = args.LocalModeResultData;
            _transaction.ResponseCode = args.ResponseCode;
            _transaction.MerchantId = args.AcquirerMerchantID;

            // Both derived fields come from TCC. GetCardReadType indexes the first character, so
            // an empty TCC throws there, outside the try below, and TimeStamp is not set.
            _transaction.PinUsed = GetPinWasUsed(args.TCC);
            // AuthMethod is "0" when PinUsed is true and "1" otherwise. For example, a TCC
            // containing '@' gives PinUsed false and AuthMethod "1".
            _transaction.AuthMethod = _transaction.PinUsed ? "0" : "1";

            _transaction.CardEntryMode = GetCardReadType(args.TCC);

            // Only the timestamp parse is guarded. A value that is null or not exactly 14 digits
            // in yyyyMMddHHmmss order is logged and leaves TimeStamp unchanged.
            try
            {
                const string format = "yyyyMMddHHmmss";
                _transaction.TimeStamp = DateTime.ParseExact(args.Timestamp, format, null);    
            }
            catch(Exception)
            {
                Log.ErrorFormat("Failed to convert {0} to a valid DateTime.", args.Timestamp);
            }
            
            Log.Debug("FillPurchaseWithResult DONE.");
        }

        private string GetCardReadType(string tcc)
        {
            switch (tcc.ToUpper()[0])
            {
                case 'I':
                case 'K':
                    return "C";
                case 'D':
                case 'E':
                    return "S";
                case 'T':
                    return "M";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns true when TCC contains no '@' and false when it does. '@' has no special meaning
        /// in a regular expression, so this is a plain character search. A null TCC throws
        /// ArgumentNullException.
        /// </summary>
        private bool GetPinWasUsed(string tcc)
        {
            var pinEntered = Regex.IsMatch(tcc, "@");
            return !pinEntered;
        }
        
        /// <summary>
        /// With newComPort false, it sends a cancellation, then closes and disposes the control.
        /// With true, it only drops the references without contacting the terminal. In both cases
        /// the control and the singleton are cleared, and the reinit and busy flags are reset. It
        /// always returns true, whatever the cancel or close result.
        /// </summary>
        public override bool CloseConnection(bool newComPort)
        {
            Log.Info("CloseConnection START.");
            if (!newComPort)
            {
                // CancelTransaction and the Close and Dispose calls below all go through the
                // CardTerminal property. When no control exists yet, one is first created and
                // opened.
                CancelTransaction();
                var result = CardTerminal.Close();
                Log.InfoFormat("Closed terminal connection. Result: {0}", result.ToString());
                CardTerminal.Dispose();
                Log.Info("CardTerminal connection closed and CardTerminal disposed");
            }
            // Resetting the static field does not affect references that callers already hold to
            // this instance.
            _cardTerminal = null;
            _baxiCardTerminalProvider = null;
            Log.Info("CardTerminal and Provider set to null.");
            _errorNeedToReinitTerminal.HasOccurred = false;
            _terminalReady = true;
            return true;
        }

        /// <summary>
        /// Reads the field rather than the CardTerminal property, so it never creates or opens a
        /// control. It returns -1 when no control exists.
        /// </summary>
        public override int GetCurrentSerialPort()
        {
            Log.Info("GetCurrentSerialPort START.");
            return _cardTerminal == null ? -1 : _cardTerminal.ComPort;
        }

        /// <summary>
        /// Sends an administration cancellation request. The terminal may ignore it, and the final
        /// outcome arrives later through OnLocalMode. Returns true only when the control answers 1.
        /// It returns false when the terminal is busy, when an exception occurs, or when the answer
        /// is Failure.
        /// </summary>
        public override bool CancelTransaction()
        {
            Log.Info("CancelTransaction START.");
            // The stored display text is cleared before the busy check, so it is cleared even when
            // the request is refused.
            CurrentTextOnTerminalDisplay = string.Empty;

            if (!_terminalReady)
            {
                Log.Error("Cancellation can not proceed since the terminal is not ready for a transaction.");
                return false;
            }
            int admcode = (int)Administration_AdmCode.CancellationRequest;
            // Starts at 0, the Failure value, so an exception from the CardTerminal getter or from
            // Administration falls into the failure branch below.
            int result = 0;

            try
            {
                var param = new AdministrationArgs { AdmCode = admcode, OperID = _operatorId };
                // Taken before the busy flag is set, since InitTerminal opens a new terminal only
                // while the flag is true.
                var cardTerminal = CardTerminal;
                _terminalReady = false;
                result = cardTerminal.Administration(param);
            }
            catch (Exception exception)
            {
                Log.ErrorFormat("Failed to Cancel transaction. Exception: {0}", exception.ToString()); 
            }
            
            // No local-mode event follows a Failure answer. This branch therefore records the
            // reinit error, marks any pending transaction as Error and frees the busy flag itself.
            // The reject info is read through the CardTerminal property again.
            if (result == (int)Administration_Response.Failure/*0=no local mode*/)
            {
                Log.ErrorFormat("CardTerminal Cancel result = 0. MethodRejectCode: {0}, MethodRejectInfo: {1}.", CardTerminal.MethodRejectCode, CardTerminal.MethodRejectInfo);
                _errorNeedToReinitTerminal.HasOccurred = true;
                _errorNeedToReinitTerminal.ErrorTime = DateTime.Now;
                _errorNeedToReinitTerminal.ErrorCode = (int)OnError_ErrorCodes.Error_when_sending_message;
                if (_transaction != null)
                {
                    _transaction.TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Error; //00=Purchase refused, 01=Purchase Approved, 02=Transaction is annulated, 03=Transaction is aborted due to technical error  04=Transaction result not known
                }
                _terminalAnswer = true;
                _terminalReady = true;
            }

            Log.InfoFormat("CancelTransaction DONE. Result: {0}", result.ToString());
            // ImmediateResponse.Success and Administration_Response.Success are both 1, so either
            // comparison gives the same outcome.
            return (result == (int)ImmediateResponse.Success);//Success/*1=local mode will follow*/
        }

        /// <summary>
        /// Every display event goes into the history first, including texts that the filter then
        /// keeps out of the stored display text.
        /// </summary>
        public void OnDisplayText(object sender, DisplayTextEventArgs args)
        {
            var eventMessage = string.Format("DisplayTextId: {0}, DisplaytextSourceID: {1}, DisplayText: {2}",
                args.DisplaytextID, args.DisplaytextSourceID, args.DisplayText);
            AddEventHistory("OnDisplayText", eventMessage, LogLevel.Info, true);

            if (ExcludeDisplayedText(args.DisplaytextSourceID, args.DisplayText)) return;

            UpdateLocallyStoredText(args.DisplayText, false, true);
            // Runs only for texts that passed the filter, so the hint follows the terminal's own
            // text.
            AddDisplayText(args.DisplaytextID);
        }

        /// <summary>
        /// For display text id 1, stores an extra fixed Swedish hint about paying by signature.
        /// </summary>
        private void AddDisplayText(int displaytextID)
        {
            if(displaytextID == 1)
            {
                UpdateLocallyStoredText("För att göra en signaturbetalning, tryck STOP på terminalen, och sedan OK", false, true);
            }
        }

        /// <summary>
        /// Drops text from source 4 that contains VISA or MASTERCARD, and text from source 3 that
        /// contains "2011", comparing in upper case. Texts from other sources are always kept. For
        /// example, "Visa Debit" from source 4 is excluded, while the same text from source 2 is
        /// kept.
        /// </summary>
        private bool ExcludeDisplayedText(int displaytextSourceID, string displayText)
        {
            bool exclude = false;
            if(displaytextSourceID == 4)
            {
                if( Regex.IsMatch(displayText.ToUpper(), "VISA") || Regex.IsMatch(displayText.ToUpper(), "MASTERCARD"))
                {
                    exclude = true;
                }
            }
            
            if(displaytextSourceID == 3 && Regex.IsMatch(displayText.ToUpper(), "2011"))
            {
                exclude = true;
            }
            if(exclude) Log.InfoFormat("Removed text {0}", displayText);
            return exclude;
        }

        /// <summary>
        /// Marks any pending transaction as Error with the reported code. Only
        /// Error_when_sending_message also sets a Swedish no-contact message and flags the terminal
        /// for reinitialization. The answer flag is set for every error, and the busy flag is left
        /// as it was.
        /// </summary>
        public void OnError(object sender, BaxiErrorEventArgs args)
        {
            var eventMessage = string.Format("ErrorCode: {0}, ErrorString: {1}", args.ErrorCode, args.ErrorString);
            AddEventHistory("OnError", eventMessage, LogLevel.Error, true);

            if (_transaction != null)
            {
                _transaction.TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Error; //00=Purchase refused, 01=Purchase Approved, 02=Transaction is annulated, 03=Transaction is aborted due to technical error  04=Transaction result not known
                _transaction.ErrorCode = args.ErrorCode;
            }

            if (args.ErrorCode == (int)OnError_ErrorCodes.Error_when_sending_message)
            {
                if (_transaction != null)
                {
                    _transaction.ErrorMessage = "Ingen kontakt med terminalen. Vänligen försök igen.";
                }
                _errorNeedToReinitTerminal.HasOccurred = true;
                _errorNeedToReinitTerminal.ErrorCode = args.ErrorCode;
                _errorNeedToReinitTerminal.ErrorTime = DateTime.Now;
            }
            _terminalAnswer = true;
        }

        /// <summary>
        /// Handles the terminal's final outcome, writing the whole event to the history first. A
        /// VerificationMethod of -1 marks any pending transaction as cancelled and returns early,
        /// without updating the last-event time or the answer flag.
        /// </summary>
        public void OnLocalMode(object sender, LocalModeEventArgs args)
        {
            var eventMessage = string.Format(
@"AccumulatorUpdate: {0}, AcquirerMerchantID: {1}, AED: {2}, AID: {3}, ATC: {4}, CardIssuerName: {5}, IAC: {6}, IssuerId: {7}, LocalModeResultData: {8}, RejectionReason: {9}, RejectionSource: {10}, ResponseCode: {11}, Result: {12}, SequenceNumber: {13}, SessionNumber: {14}, StanAuth: {15}, SurchargeAmount: {16}, TCC: {17}, TerminalID: {18}, Timestamp: {19}, TipAmount {20}, TotalAmount: {21}, TruncatedPan: {22}, TSI: {23}, TVR: {24}, VerificationMethod: {25}",
args.AccumulatorUpdate.ToString(), args.AcquirerMerchantID, args.AED, args.AID, args.ATC, args.CardIssuerName, args.IAC, args.IssuerId.ToString(), args.LocalModeResultData, args.RejectionReason, args.RejectionSource.ToString(), args.ResponseCode, args.Result.ToString(), args.SequenceNumber, args.SessionNumber, args.StanAuth, args.SurchargeAmount.ToString(), args.TCC, args.TerminalID, args.Timestamp, args.TipAmount.ToString(), args.TotalAmount.ToString(), args.TruncatedPan, args.TSI, args.TVR, args.VerificationMethod.ToString());
            AddEventHistory("OnLocalMode", eventMessage, LogLevel.Info, true);

            if (args.VerificationMethod == -1)//This event is raised  by Cancel() called without a transaction (at start of ITU) or at a Open() on the terminal (beginning of ITU).
            {
                SetTransactionAsCancelled();
                AddEventHistory("OnLocalMode", "OnLocalMode event raised by Cancel() (without transaction?) or Open() on terminal.", LogLevel.Info, true);
                return;
            }

            _lastOnLocalModeEvent = DateTime.Now;
            // Results 0 and 2 carry card data and fill the transaction. Results 1, 3 and 99 only
            // mark it unknown. Any other value leaves the transaction unchanged but still sets the
            // answer flag below.
            switch ((OnLocalMode_Response_Result) args.Result)
            {
                case OnLocalMode_Response_Result.FinancialTransactionOK://(Sign+P) = "Financial transaction OK, accumulator updated"
                case OnLocalMode_Response_Result.TransactionRejected: //(Sign+N) = "Transaction rejected, no update of accumulator"
                    FillTransactionWithPurchaseResult(args);
                    break;
                //Further information  for Result=99: do not know is:
                //Baxi has created this Local mode event due to that the Baxi lost the communication with the terminal.
                //This Local mode event is interpreted as an error so the other Local mode event variables are not to be used.
                case OnLocalMode_Response_Result.AdministrativeTransactionOK://Administrative transaction OK, no update of accumulator
                case OnLocalMode_Response_Result.TransactionIsLoyaltyTransaction://Transaction is Loyalty Transaction
                case OnLocalMode_Response_Result.UnknownResult://Unknown result. Lost communication with terminal.
                    SetTransactionResultAsUknown();
                    break;
            }
            _terminalAnswer = true;
        }

        /// <summary>
        /// When no transaction is pending, this and SetTransactionResultAsUknown only log.
        /// </summary>
        private void SetTransactionAsCancelled()
        {
            Log.InfoFormat("Transaction result set to cancelled.");
            if (_transaction == null) return;
            _transaction.TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Cancel; //00=Purchase refused, 01=Purchase Approved, 02=Transaction is annulated, 03=Transaction is aborted due to technical error  04=Transaction result not known
        }

        private void SetTransactionResultAsUknown()
        {
            Log.InfoFormat("Transaction result set to unknown.");
            if (_transaction == null) return;
            _transaction.TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Uknown; //00=Purchase refused, 01=Purchase Approved, 02=Transaction is annulated, 03=Transaction is aborted due to technical error  04=Transaction result not known
        }

        /// <summary>
        /// Only recorded in the event history; no other state changes. OnStdRsp below behaves the
        /// same way.
        /// </summary>
        public void OnPrintText(object sender, PrintTextEventArgs args)
        {
            var eventMessage = string.Format("PrintText: {0}", args.PrintText);
            AddEventHistory("OnPrintText", eventMessage, LogLevel.Info, true);
        }

        public void OnStdRsp(object sender, StdRspReceivedArgs args)
        {
            var eventMessage = string.Format("Response: {0}", args.Response);
            AddEventHistory("OnStdRsp", eventMessage, LogLevel.Info, true);
        }

        public void OnTLDReceived(object sender, TLDReceivedArgs args)
        {
            // Encoding.ASCII turns each byte above 127 into '?', so the history text can differ
            // from the raw TLD bytes. A null TldData throws.
            var tldString = System.Text.Encoding.ASCII.GetString(args.TldData);
            var eventMessage = string.Format("TldType: {0}, TldData: {1}", args.TldType, tldString);
            AddEventHistory("OnTLDReceived", eventMessage, LogLevel.Info, true);
        }

        /// <summary>
        /// Clears the busy state set by InitTerminal or CancelTransaction, which lets the next
        /// cancellation or initialization go ahead. The history entry has an empty message.
        /// </summary>
        public void OnTerminalReady(object sender, TerminalReadyEventArgs args)
        {
            const string eventMessage = "";
            _terminalReady = true;
            AddEventHistory("OnTerminalReady", eventMessage, LogLevel.Info, true);
        }

        #region Not Used Methods

        public override bool SetBankAuthorizationCode(string bankAuthorizationCode)
        {
            throw new NotImplementedException();
        }

        public override void PrintReceipt(string url)
        {
            throw new NotImplementedException();
        }

        public override void SetPrintReceipt(bool printReceipt)
        {
            throw new NotImplementedException();
        }

        public override void ResetTerminal()
        {
            throw new NotImplementedException();
        }




        #endregion
    } 

    #region Exceptions
    /// <summary>
    /// InitTerminal throws this when Open() returns 0, and it passes out of the CardTerminal getter
    /// to whatever touched the property. The protected constructor lets the [Serializable]
    /// exception be deserialized.
    /// </summary>
    [Serializable]
    public class CouldNotInitializeTerminalException : Exception
    {
        public CouldNotInitializeTerminalException() { }
        public CouldNotInitializeTerminalException(string message) : base(message) { }
        public CouldNotInitializeTerminalException(string message, Exception inner) : base(message, inner) { }
        protected CouldNotInitializeTerminalException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    #endregion

    #region Enums


    /// <summary>
    /// Administration codes with a StringDescription for each. CancelTransaction sends
    /// CancellationRequest as its AdmCode.
    /// </summary>
    public enum Administration_AdmCode
    {
        [StringDescription("not used")]
        NotUsed1 = 0x3030,
        [StringDescription("not used")]
        NotUsed2 = 0x3039,
        [StringDescription("RECONCILIATION function.")]
        Reconciliation = 0x3130,
        [StringDescription("Empty terminal print buffer.")]
        EmptyTerminalPrintBuffer = 0x3131,
        [StringDescription("Cancellation request. The terminal has the choice to ignore the request. The OnLocalMode result will determine the final status of the transaction.")]
        CancellationRequest = 0x3132,
        [StringDescription("ANNUL from ECR should be mapped by ITU to perform REVERSAL transaction.")]
        Annul = 0x3134,
        [StringDescription("Balance Inquiry.")]
        BalanceInquiry = 0x3135,
        [StringDescription("X-report.")]
        Xreport = 0x3136,
        [StringDescription("Z-report.")]
        Zreport = 0x3137,
        [StringDescription("Send Offline Transactions to HOST.")]
        SendOfflineTransaction = 0x3138,
        [StringDescription("Print of stored EOT transactions")]
        PrintStoredEot = 0x313A,
    }
    #endregion

    #region Enums

    /// <summary>
    /// Possible results of Administration(). On Failure, CancelTransaction expects no local-mode
    /// event and runs its recovery branch itself.
    /// </summary>
    public enum Administration_Response
    {
        [StringDescription("no local mode")]
        Failure = 0,
        [StringDescription("local mode will follow")]
        Success = 1
    }
    #endregion

    #region Enums

    /// <summary>
    /// Same 0 and 1 meanings as Administration_Response.
    /// </summary>
    public enum BiBAdministration_Response
    {
        [StringDescription("no local mode")]
        Failure = 0,
        [StringDescription("local mode will follow")]
        Success = 1
    }
    #endregion

    #region Enums

    public enum BiBTransaction_Response
    {
        [StringDescription("no local mode")]
        Failure = 0,
        [StringDescription("local mode will follow")]
        Success = 1
    }
    #endregion

    #region Enums

    /// <summary>
    /// CancelTransaction returns true only when the Administration result equals Success here.
    /// </summary>
    public enum ImmediateResponse
    {
        Failure = 0,
        Success = 1
    }
    #endregion

    #region Enums

    /// <summary>
    /// Codes reported by OnError. Error_when_sending_message is the only one OnError treats as
    /// needing reinitialization. InitTerminal and CancelTransaction also record it for their own
    /// failures.
    /// </summary>
    public enum OnError_ErrorCodes
    {
        Error_when_sending_message = 2011,
        Baxi_locked = 6006,
        Unknown_Error = 7001,
        Open_rejected = 7005,
        Obsolete_terminal_version = 7007,
        No_host_contact = 7008,
        No_response_from_terminal = 7009,
        Create_log_directory_fail = 7010,
        Open_IO_fail = 7011,
        Unexpected_frame = 7012,
        Close_rejected = 7013,
        Unknown_terminal_frame = 7015,
    }
    #endregion

    #region Enums

    /// <summary>
    /// OnLocalMode casts LocalModeEventArgs.Result to this type. Only 0 and 2 lead to
    /// FillTransactionWithPurchaseResult.
    /// </summary>
    public enum OnLocalMode_Response_Result
    {
        [StringDescription("Financial transaction OK, accumulator updated")]
        FinancialTransactionOK = 0,
        [StringDescription("Administrative transaction OK, no update of accumulator")]
        AdministrativeTransactionOK = 1,
        [StringDescription("Transaction rejected, no update of accumulator")]
        TransactionRejected = 2,
        [StringDescription("Transaction is Loyalty Transaction")]
        TransactionIsLoyaltyTransaction = 3,
        [StringDescription("Unknown result. Lost communication with terminal. Baxi has generated this local mode.")]
        UnknownResult = 99,
    }
    #endregion


    #region Enums

    public enum RejectCodes
    {
        Processing_previous_command = 7100,
        Unable_to_process = 7101,
        Already_Open = 7102,
        Not_Active = 7103,
        Terminal_busy_administration = 7104,
        Log_file_prefix = 7401,
        Log_file_path = 7402,
        Host_IP_address = 7403,
        Vendor_info_extended = 7404,
        Trace_level = 7405,
        Baud_rate = 7406,
        COM_port = 7407,
        Host_port = 7408,
        Indicate_EOT_transactions = 7409,
        Cutter_support = 7410,
        Printer_width = 7411,
        Display_width = 7412,
        Power_cycle_check = 7413,
        TID_supervision = 7414,
        Auto_get_customer_info = 7415,
        DeviceString = 7416,
        Terminal_ready = 7420,
        UseDisplayTextID = 7421,
        UseExtendedLocalMode = 7422,
        Only_track_2_support = 7501,
        Invalid_track_length = 7502,
        Transfer_amount_invalid_type = 7503,
        Transfer_amount_data_too_long = 7504,
        Transfer_amount_article_details_too_long = 7505,
        Invalid_operator_ID = 7506,
        Invalid_administration_code = 7507,
        TLD_unknown_type = 7508,
        TLD_bad_field_value = 7509,
        TLD_could_not_build = 7510,
        Transfer_amount_PCC_too_long = 7511,
        Transfer_amount_PCC_not_alphanumeric = 7512,
        Transfer_amount_AuthCode_too_long = 7513,
        Transfer_amount_AuthCode_not_alphanumeric = 7514,
    }
    #endregion

    #region Enums

    public enum SendTLD_typeString
    {
        REQ = 0,
        CMD = 1
    }
    #endregion

    #region Enums

    public enum TransferAmount_Type1
    {
        [StringDescription("EFT Authorisation (KJØP) => Purchase amount")]
        EftAuthorisation = 0x30,
        [StringDescription("Return of Goods (RETU)")]
        ReturnOfGoods = 0x31,
        [StringDescription("Reversal (ANNU) => Annulate last amount")]
        Reversal = 0x32,
        [StringDescription("Purchase with Cash back (KONT)")]
        PurchaseWithCashBack = 0x33,
        [StringDescription("Balance Inquiry (DISP)")]
        BalanceInquiry = 0x36,
        [StringDescription("Deposit (INN)")]
        Deposit = 0x38,
        [StringDescription("Cash Withdrawal (UT)")]
        CashWithdrawl = 0x39,
        [StringDescription("Load e-purse card (LOAD)")]
        LoadEpurseCard = 0x3A,
        [StringDescription("Merchandise Purchase")]
        MerchandisePurchase = 0x3B,
        [StringDescription("Merchandise Reversal")]
        MerchandiseReversal = 0x3C,
        [StringDescription("Merchandise Correction")]
        MerchandiseCorrection = 0x3D,
        [StringDescription("Force Offline")]
        ForceOffline = 0x40
    }
    #endregion

    #region Enums

    public enum TransferAmount_Type2
    {
        [StringDescription("not in use")]
        NotInUse = 0x30,
    }
    #endregion

    #region Enums

    public enum TransferAmount_Type3
    {
        [StringDescription("not in use")]
        NotInUse1 = 0x30,
        [StringDescription("not in use")]
        NotInUse2 = 0x31,
        [StringDescription("VAT (Value added tax) amount.  The total tax amount supplied by the ECR. ")]
        VatAmount = 0x32,
    }
    #endregion

    #region Enums

    public enum TransferCardData_trackType
    {
        [StringDescription("track 2 used")]
        Track2Used = 0x32,
    }
    #endregion


}
