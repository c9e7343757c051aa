/*
 * Drives a card payment terminal on a serial port through the Connect2T library and exposes it as
 * one shared provider. Construction reuses the configured COM port or scans every port, counts a
 * port as connected only when the terminal answers an information request, and saves the working
 * port in connect2t.ini. ExecuteTransaction checks that createdAt is newer than the last stored
 * call and that the hash matches, then sends a sale, refund or settle request. It then blocks on a
 * TaskCompletionSource that the library's response and error callbacks complete. Receipt texts
 * arrive in separate callbacks and are held in fields until the final response builds the result.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Bambora.Connect2T;
using Common.Logging;
using Rallaria.CardTerminalCommunicator.Constants;
using Rallaria.CardTerminalCommunicator.Model;
using Rallaria.CardTerminalCommunicator.UpdateHelper;
using Response = Bambora.Connect2T.Response;
using Rallaria.CardTerminalCommunicator.CardTerminalProvider.Base;
using Rallaria.CardTerminalCommunicator.CardTerminalProvider.Connect2t.ResultCodes;

namespace Rallaria.CardTerminalCommunicator.CardTerminalProvider.Connect2t
{
    /// <summary>
    /// Provider for communication with card terminal through Bambora.Connect2T.
    /// </summary>
    public class Connect2TCardTerminalProvider : CardTerminalProviderBase
    {
        /// <summary>
        /// Holds the shared instance. GetSingleton fills it and CloseConnection clears it, so the
        /// next GetSingleton builds a new provider, whose constructor connects again.
        /// </summary>
        private static Connect2TCardTerminalProvider _connect2TCardTerminalProvider;
        /// <summary>
        /// Guards only the creation of the shared instance; instance fields are not protected by
        /// it.
        /// </summary>
        private static readonly object padlockProvider = new object();
        /// <summary>
        /// Lets ExecuteTransaction test and set _inTransaction as one step.
        /// </summary>
        private readonly object _padlockTransaction = new object();

        /// <summary>
        /// Last terminal activity time, reported by GetStatus. ExecuteTransaction stamps it after
        /// each send and after hash or time rejections, and sets it two seconds ahead for a settle.
        /// </summary>
        private DateTime _lastOnLocalModeEvent = DateTime.MinValue;
        /// <summary>
        /// Fixed text returned as Status by GetStatus and GetEventHistory.
        /// </summary>
        private string _noPollingUsed = "no polling is used by this provider";
        /// <summary>
        /// Set to now when InitTerminal connects and each time ExecuteTransaction has sent a
        /// request; stays MinValue while no start-up connection succeeded.
        /// </summary>
        private DateTime _lastNewTransaction = DateTime.MinValue;

        /// <summary>
        /// The open Connection, or null when no terminal answered. ConnectToTerminal disposes the
        /// previous one and replaces it; CheckIfTerminalIsReady, CloseConnection and failed
        /// connects set it back to null.
        /// </summary>
        private Connection _cardTerminal;
        /// <summary>
        /// Pending result of the current transaction. ExecuteTransaction creates a fresh one before
        /// each send and blocks on it; ResponseReceived and ErrorReceived complete it through
        /// InternalSetResult.
        /// </summary>
        private TaskCompletionSource<CardTerminalTransaction> _terminalTaskCompletionSource;
        /// <summary>
        /// Pending answer to an information request, created by CheckIfTerminalIsReady, completed
        /// with true by a GetInformationResponse or canceled by the timeout.
        /// </summary>
        private TaskCompletionSource<bool> _terminalPingCompletionSource;

        /// <summary>
        /// True while ExecuteTransaction runs; a call that finds it set is refused with
        /// TransactionIsOngoing.
        /// </summary>
        private bool _inTransaction;

        /// <summary>
        /// Set by PrintReceipt and reported through GetStatus together with _receiptUrl.
        /// </summary>
        private bool _printReceipt;
        private Uri _receiptUrl;

        /// <summary>
        /// Relative path; the constructor sets the current directory to the application folder so
        /// it resolves there.
        /// </summary>
        private const string SettingsFilePath = "connect2t.ini";
        /// <summary>
        /// Receipt text from the last ReceiptRequest of each kind, with ESC characters already
        /// replaced; attached to the cancel, decline or success result when the final response
        /// arrives.
        /// </summary>
        private string _merchantReceiptData;
        private string _cardHolderReceiptData;
        /// <summary>
        /// Read at the end of the constructor, so UpdateText calls made while InitTerminal runs
        /// pass false.
        /// </summary>
        private bool logToFile;

        /// <summary>
        /// Codes written into ErrorCode of results this provider refuses itself; the response
        /// handlers use plain integers instead, such as 3, 4, 6, 8, 7101 and 2000.
        /// </summary>
        private enum ErrorCode
        {
            TerminalNotFound = 2011,
            NeedToSettle = 2001,
            ExecutionError = 2000,
            HashInvalid = 1999,
            TerminalNotReady = 1998,
            TransactionIsOngoing = 9001,
            UnexpectedError = 9002
        }

        /// <summary>
        /// Gets the singleton for Connect2TCardTerminalProvider
        /// </summary>
        /// <returns>The Connect2TCardTerminalProvider</returns>
        public static Connect2TCardTerminalProvider GetSingleton()
        {
            // Fast path with no lock once the instance exists.
            if (_connect2TCardTerminalProvider != null)
            {
                return _connect2TCardTerminalProvider;
            }

            // Only one thread builds the provider while the others wait for it, so no discarded
            // instance keeps a terminal connection open.
            lock (padlockProvider)
            {
                // Checked again inside the lock because another thread may have built the instance
                // while this one waited.
                if (_connect2TCardTerminalProvider == null)
                {
                    _connect2TCardTerminalProvider = new Connect2TCardTerminalProvider();
                }
            }

            return _connect2TCardTerminalProvider;
        }

        /// <summary>
        /// Creates a new instance of Connect2TCardTerminalProvider.
        /// Handles configuration and initiate connection with the card terminal.
        /// </summary>
        private Connect2TCardTerminalProvider()
        {
            // Makes relative paths such as SettingsFilePath resolve against the application's
            // folder rather than whatever working directory the process started in.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            Log.Info("Connect2TCardTerminalProvider constructor called.");

            _id = "300";
            _providerName = "Connect2T";

            // Connects before the assembly details are read, because they come from the connection
            // object's type.
            InitTerminal();

            // Null here means every connect attempt failed; the provider still exists and
            // ExecuteTransaction scans again on its first call.
            if (_cardTerminal != null)
            {
                var type = _cardTerminal.GetType();
                _providerAssemblyName = GetAsssemblyName(type).Name;
                _providerAssemblyVersion = GetAsssemblyName(type).Version.ToString();
            }
            else
            {
                Log.Info("_cardTerminal should not be null after InitTerminal.");
            }
            // A missing setting is written as 0, which leaves file logging off.
            logToFile = GetIntValueFromIniFile(ConfigurationHost2tConstants.RallariaLogMode) == 1;
        }

        /// <summary>
        /// Returns the raw value for key from the Connect2T section. A missing key is written to
        /// the file with the default, or with a new GUID when createDefaultValueFromGuid is set, so
        /// later reads find it.
        /// </summary>
        private string GetValueFromIniFile(string key, string defaultValue = "", bool createDefaultValueFromGuid = false)
        {
            var iniFileResult = IniFile.GetValueRaw(key, "=", CardTerminalType.CONNECT2T);
            if (!iniFileResult.Exist)
            {
                if (createDefaultValueFromGuid)
                {
                    defaultValue = Guid.NewGuid().ToString();
                }

                IniFile.SetValue(key, defaultValue, "=", CardTerminalType.CONNECT2T);
                return defaultValue;
            }
            return iniFileResult.Value;
        }

        /// <summary>
        /// Reads an integer setting, creating it with defaultValue when missing. A blank value
        /// throws NullReferenceException, and text that is not an integer after an optional leading
        /// COM is logged and throws. Example: "COM4" gives 4, "115200" gives 115200, "COMX" throws.
        /// </summary>
        private int GetIntValueFromIniFile(string settingName, string defaultValue = "0")
        {
            var resultString = GetValueFromIniFile(settingName, defaultValue);
            if (string.IsNullOrWhiteSpace(resultString))
            {
                throw new NullReferenceException($"Couldn't find a value for {settingName} in connnect2t.ini file.");
            }

            var parameterToParse = "";
            //Supports old format when com port was read in a different way.
            if (resultString.StartsWith("COM"))
            {
                string textToRemoveFromStart = "COM";
                var lengthToParse = resultString.Length - textToRemoveFromStart.Length;
                // ReInitTerminal and InitTerminal write full port names such as COM4 or COM66, so
                // the prefix is cut off before parsing.
                parameterToParse = resultString.Substring(textToRemoveFromStart.Length, lengthToParse);
            }
            else
            {
                parameterToParse = resultString;
            }

            if (!int.TryParse(parameterToParse, out var res))
            {
                var exString =
                    $"SettingName:{settingName} with value {resultString} could not be parsed to an int-value. Check the connect2t.ini file.";
                Log.ErrorFormat(exString);
                throw new Exception(exString);
            }

            return res;
        }

        /// <summary>
        /// Picks the first port from the serial-port setting, default 1, and handles three cases:
        /// the value 66, a port that is not present on the machine, and a present port that is
        /// tried directly.
        /// </summary>
        private void InitTerminal()
        {
            Log.Info("Init Terminal with Connect2T DLL");

            var terminalIsPaired = false;


            var serialPortToTryFirst = GetIntValueFromIniFile(ConfigurationHost2tConstants.PropertyNameSerialPort, "1");
            // 66 is the value written below after a failed scan; it skips the single-port attempt
            // and scans every port at once.
            if (serialPortToTryFirst == 66)
            {
                terminalIsPaired = ReInitTerminal();
            }
            else if (!SerialPortExist(serialPortToTryFirst.ToString()))
            {
                // The configured port is not on the machine, so ports are scanned; when none
                // answers the setting becomes COM66 so the next start scans at once. Example:
                // setting COM3, only COM4 and COM5 present, terminal on COM5: COM4 fails, COM5
                // answers and COM5 is saved.
                var portToExclude = serialPortToTryFirst;
                terminalIsPaired = ReInitTerminal(portToExclude);
                if (!terminalIsPaired)
                {
                    UpdateSerialPortSettingInFile("COM66");
                }
            }
            else
            {
                // Only the configured port is tried here; if it fails, the extra scans below take
                // over.
                terminalIsPaired = ConnectToTerminal(serialPortToTryFirst);
            }

            // When the extra full scans fail too, _cardTerminal is disposed and left null, and
            // _lastNewTransaction stays at MinValue. ExecuteTransaction reconnects on its first
            // call.
            if (!terminalIsPaired && !ContinueReInit(2))
            {
                _cardTerminal?.Dispose();
                _cardTerminal = null;
                return;
            }
            _lastNewTransaction = DateTime.Now;
        }

        /// <summary>
        /// Runs up to times full scans and stops at the first that connects; with times 0 it
        /// returns false without scanning.
        /// </summary>
        private bool ContinueReInit(int times = 2)
        {
            var terminalIsPaired = false;
            for (var i = 0; i < times; i++)
            {
                terminalIsPaired = ReInitTerminal();
                if (terminalIsPaired)
                {
                    break;
                }
            }

            if (!terminalIsPaired)
            {
                Log.InfoFormat($"ContinueReInit: Tried to ReInit {times} number of times without success.");
            }
            return terminalIsPaired;
        }

        /// <summary>
        /// Tries to find Bambora Connect2t terminal by iterating over the serialports in use.
        /// </summary>
        /// <param name="serialPortToExclude">Serialport to exclude.</param>
        /// <returns>True if ConnectToTerminal succeeds with any of the serialports.</returns>
        private bool ReInitTerminal(int? serialPortToExclude = null)
        {
            // Each port tried costs one ConnectToTerminal call, which can wait up to the ping
            // timeout, 5 seconds by default. With three ports and no terminal a scan can take
            // about 15 seconds, and InitTerminal may run three scans.
            var succesfulConnection = false;
            var comPorts = SerialPort.GetPortNames();

            //Remove the serialPort to exclude if provided.
            if (serialPortToExclude != null)
            {
                comPorts = comPorts.Where(w => w != serialPortToExclude.ToString()).ToArray();
            }

            foreach (var item in comPorts)
            {
                // Names without the COM prefix are skipped; the rest is parsed as the port number,
                // so COM12 gives 12.
                if (item.StartsWith("COM"))
                {
                    string textToRemoveFromStart = "COM";
                    var lengthToParse = item.Length - textToRemoveFromStart.Length;
                    var serialPortToConnnectOn = item.Substring(textToRemoveFromStart.Length, lengthToParse); //(if specified not "short") representation is COM1.

                    // Progress goes to the display text through UpdateText as well as to the log.
                    UpdateText($"Försöker ansluta till {item}.");
                    Log.InfoFormat($"ReInitTerminal: Tries to connect to {item}.");
                    succesfulConnection = ConnectToTerminal(int.Parse(serialPortToConnnectOn));
                    if (succesfulConnection)
                    {
                        //If connection was successFul, update file so we use the correct portnumber next time. Then exit loop
                        UpdateSerialPortSettingInFile(item);

                        UpdateText($"Lyckades ansluta till {item}.");
                        Log.InfoFormat($"ReInitTerminal: Successful connection to {item} was done.");
                        // Stops at the first port that answers, leaving that connection open in
                        // _cardTerminal.
                        break;
                    }

                    UpdateText($"Kunde inte ansluta till {item}.");
                    Log.InfoFormat($"ReInitTerminal: Failed to connect to {item}.");

                }
            }

            // False when no port answered or no COM port exists.
            return succesfulConnection;
        }

        /// <summary>
        /// Writes the full port name, such as COM4 or COM66, which GetIntValueFromIniFile later
        /// turns back into a number.
        /// </summary>
        private void UpdateSerialPortSettingInFile(string serialPort)
        {
            SettingsHelper.UpdateSetting(SettingsFilePath, ConfigurationHost2tConstants.PropertyNameSerialPort,
                       serialPort, "=");
        }

        /// <summary>
        /// Takes the port number as text and looks for the exact name COM plus that number, so "3"
        /// matches COM3 but not COM30.
        /// </summary>
        private bool SerialPortExist(string serialPort)
        {
            Log.DebugFormat("DoSerialPortExist, port {0} ", serialPort);
            return SerialPort.GetPortNames().ToList().Any(item => item.Equals($"COM{serialPort}"));
        }

        /// <summary>
        /// Tries to ConnectToTerminal an instance of Connect2T.Connection to terminal.
        /// DllImport error caused by a failed connection that our code can't handle. 
        /// </summary>
        /// <param name="serialPort"></param>
        /// <returns>True if terminal is ready to connect to.</returns>
        private bool ConnectToTerminal(int serialPort)
        {
            // Both settings are read on every attempt and written with these defaults when
            // missing.
            var baudRate = GetIntValueFromIniFile(ConfigurationHost2tConstants.BaudRate, "115200");
            var logMode = GetIntValueFromIniFile(ConfigurationHost2tConstants.Connect2tLogMode, "1");

            bool succesfulConnection = false;

            try
            {
                try
                {
                    // Releases any earlier connection and its port before opening a new one;
                    // errors from disposing are ignored so they cannot stop the reconnect.
                    _cardTerminal?.Dispose();
                }
                catch
                {
                    //ignored
                }

                // The three handlers passed here are the only way responses, errors and other
                // messages reach this class.
                _cardTerminal = new Connection(serialPort, baudRate, ResponseReceived, ErrorReceived, InternetMessage);
                // Opening the port is not enough: the connection counts only when the terminal
                // answers an information request within the timeout.
                var terminalHookupResult = CheckIfTerminalIsReady();
                if (terminalHookupResult)
                {
                    succesfulConnection = true;
                    // Log settings are applied only after the terminal answered.
                    _cardTerminal.LogMode = logMode;
                    _cardTerminal.IsRelativeLogPath = true;
                     Log.InfoFormat("Terminal is ready on comport {0}", serialPort);
                }
                else
                {
                    Log.InfoFormat("Disposing _cardTerminal since failure to comport {0}", serialPort);
                    // CheckIfTerminalIsReady may already have set it to null on timeout, hence the
                    // null-conditional call.
                    _cardTerminal?.Dispose();
                    _cardTerminal = null;
                }
            }
            catch (Exception e)
            {
                // The library's init failure is recognized by its text anywhere in the exception
                // string and logged with a hint about the port.
                if (e.ToString().Contains("Failed to init connection")){
                    Log.ErrorFormat($"Failed to init connection when trying to connect to serialport {serialPort}. Ensure that the card terminal is connected to comport {serialPort} and try again.");
                } else {
                    Log.Error("Error when create connection to terminal ex:" + e.ToString());
                }
                succesfulConnection = false;
            }

            return succesfulConnection;
        }

        /// <summary>
        /// Only logs; these messages never affect a pending transaction or ping.
        /// </summary>
        private void InternetMessage(object source, MessageReceivedArgs eventarg)
        {
            Log.Info("InternetMessage source:" + source + " eventarg: " + eventarg);
        }

        /// <summary>
        /// Determine if message was sent by OnError()
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool NoConnectionToTerminal(string message)
        {
            // Case-insensitive match on two phrases, so "Terminal connection failure on COM3"
            // counts as a lost connection.
            bool messageCondition1 = message.ToLower().Contains("failed to send message");
            bool messageCondition2 = message.ToLower().Contains("terminal connection failure");

            return messageCondition1 || messageCondition2;
        }

        /// <summary>
        /// Handler for errors that occur when sending a request. How they're handled may need to vary depending on which response type is received.
        /// Possibly also when receiving a error that is not caused by a response e.g. NET/comport error, may need different error handling that does the conditional branching 
        /// below plus other handling. For example close the connection, create a new one, ping the terminal before retrying transaction etc.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="eventarg"></param>
        private void ErrorReceived(object source, MessageReceivedArgs eventarg)
        {
            // The failed request's message type is read here and later decides the result's
            // transaction type.
            Response receivedResponse = eventarg.GetData();
            var type = receivedResponse.GetMessageType;

            var logText = $"An error was received. Messagetype {type}.";
            var eventMessage = eventarg.GetMessageInfo();

            LogIfResponseContainsErrors(receivedResponse, logText, eventMessage);

            var transType = GetTransactionTypeFromParameter(receivedResponse);

            // 3 for any error, changed to 8 when the text points to a lost connection.
            var errorCode = 3;//TransactionErrorCode.UnexpectedError;
            if (NoConnectionToTerminal(eventMessage))
            {
                errorCode = 8; // TransactionErrorCode.NoConnectionToTerminal;
            }           
            
            // Completes the pending transaction with an Error result, or does nothing if none is
            // pending or it is already completed. A pending ping is not completed here and runs to
            // its timeout.
            var response = CreateEmptyTransaction("0", 0, DateTime.Now, transType, errorCode, "", CardTerminalTransaction.TerminalTransactionResult.Error);

            InternalSetResult(response);
        }

        /// <summary>
        /// Maps RefundRequest to Refund and SettleRequest to Settle; any other message type,
        /// responses included, gives Purchase.
        /// </summary>
        private static CardTerminalTransaction.TransactionType GetTransactionTypeFromParameter(Response parameter)
        {
            var transType = CardTerminalTransaction.TransactionType.Purchase;
            if (parameter.GetMessageType == "RefundRequest")
            {
                transType = CardTerminalTransaction.TransactionType.Refund;
            }
            else if (parameter.GetMessageType == "SettleRequest")
            {
                transType = CardTerminalTransaction.TransactionType.Settle;
            }

            return transType;
        }

        /// <summary>
        /// hen the value is set it indicates whether the response survived the waterfall in terms of validity e.g. correct pin code for RefundRequest, cardholder abort, 
        /// communication issue, internal problem for terminal etc. If some condition occurs where this value is set something went wrong. If this value is not set, the request was a success.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool ResponseWasApproved(Response parameter)
        {
            // A missing Result is parsed as 0.
            var resultCode = EnumParser.ParseEnum<Connect2TResultCodes>((parameter.Result ?? 0).ToString());
            // An unsuccessful result completes the pending transaction right here as an Error,
            // with a code chosen below, whatever the message type.
            if (resultCode != Connect2TResultCodes.Successful)
            {
                int errorCode = 0;
                Log.ErrorFormat("Result from terminal was not approved. ResultCode: {0}. ResultMessage: {1}.", (int)resultCode, resultCode);

                if (resultCode == Connect2TResultCodes.SettlementRequired)
                {
                    Log.Info("Settle needed before any transaction can be made.");
                    // ExecuteTransaction looks for this 6 and runs a settle.
                    errorCode = 6;
                }
                else if (resultCode == Connect2TResultCodes.TerminalBusy || resultCode == Connect2TResultCodes.TerminalBlocked)
                {
                    errorCode = 7101;
                }
                else if(resultCode == Connect2TResultCodes.NetworkError || resultCode == Connect2TResultCodes.NoCommunication)
                {
                    errorCode = 4;//PseudoTransactionErrorCode.AcquirerErrorTransactionNotSent;
                }
                else if (resultCode == Connect2TResultCodes.NetworkTimeout)
                {
                    errorCode = 2000; //TransactionErrorCode.TransactionWasSentButNoResponseWasReceived
                }
                else
                {
                    errorCode = 3; //TransactionErrorCode.UnexpectedError;
                }

                var transactionType = GetTransactionTypeFromParameter(parameter);
                var response = CreateEmptyTransaction("0", 0, DateTime.Now, transactionType, errorCode, "", CardTerminalTransaction.TerminalTransactionResult.Error);

                InternalSetResult(response);
            }
            return resultCode == Connect2TResultCodes.Successful;
        }

        /// <summary>
        /// Handles every response from the terminal by message type. Dialog text updates the
        /// display and receipt requests store receipt text. Sale, refund, settle and cancel
        /// responses complete the pending transaction, and an information response completes the
        /// pending ping.
        /// </summary>
        private void ResponseReceived(object source, MessageReceivedArgs eventarg)
        {
            Response receivedResponse = eventarg.GetData();

            bool responseApproved = ResponseWasApproved(receivedResponse);
            
            // Stops when a Result was present and unsuccessful, because ResponseWasApproved
            // already set the error result. A response without Result continues, though
            // ResponseWasApproved may already have completed the task if 0 did not parse as
            // Successful.
            if (receivedResponse.Result.HasValue && !responseApproved)
            {
                return;
            }

            // A response without TransactionResult is treated as approved.
            var transactionResult = TransactionResult.Approved;
            if (receivedResponse.TransactionResult != null)
            {
                transactionResult = EnumParser.ParseEnum<TransactionResult>((receivedResponse.TransactionResult ?? 0).ToString());
            }
            var type = receivedResponse.GetMessageType;
            var dialogText = receivedResponse.DialogText;
            if (type != "DialogRequest")
            {
                Log.Info($"{type} was received in callback.");
            }
            var logMessage = $"The received response contains errors. Messagetype {type}."; 
            LogIfResponseContainsErrors(receivedResponse, logMessage);

            // Dialog messages change only the display text and history and never complete a task.
            if (type == "DialogRequest")
            {
                // This dialog text is replaced by a fixed ready message that also clears earlier
                // display text.
                if (!String.IsNullOrWhiteSpace(dialogText) && dialogText.Equals("Godkänt"))
                {
                    UpdateText("Terminalen är redo för ny transaktion.", clearPreviousText: true);
                    this.AddEventHistory("DialogRequest","Terminalen är redo för ny transaktion.", LogLevel.Info, logToFile);

                }
                else
                {
                    UpdateText(dialogText);
                    this.AddEventHistory("DialogRequest", dialogText, LogLevel.Info, logToFile);

                }
                return;
            }
            if (type == "SettleResponse")
            {
                // Cancelled and declined settle results are built with the Purchase type;
                // ExecuteTransaction overwrites Type with the requested type before returning.
                var transType = CardTerminalTransaction.TransactionType.Purchase;
                switch (transactionResult)
                {
                    case TransactionResult.Cancelled:
                        SetCanceledResult(transType, _merchantReceiptData, _cardHolderReceiptData);
                        UpdateText(string.Format("Dagsavslutet avbröts ({0}).", DateTime.Now.ToShortTimeString()));
                        break;
                    case TransactionResult.Approved:
                        UpdateText(string.Format("Dagsavslut genomfördes {0}.", DateTime.Now.ToShortTimeString()));
                        Log.Info("Settle was successfully processed by terminal.");
                        // An approved settle result carries no receipt text.
                        InternalSetParameterResult(receivedResponse);
                        break;
                    case TransactionResult.Declined:
                        SetDeclinedResult(transType, _merchantReceiptData, _cardHolderReceiptData);
                        UpdateText(string.Format("Dagsavslutet nekades ({0}).", DateTime.Now.ToShortTimeString()));
                        break;
                }

            }
            else if (type == "CancelResponse")
            {
                var eventMessage = $"TransactionResult: {transactionResult}";
                AddEventHistory("CancelResponse", eventMessage, LogLevel.Info, logToFile);
                // Only a Cancelled outcome completes the pending transaction; other outcomes are
                // recorded in history only.
                if (transactionResult == TransactionResult.Cancelled)
                {
                    SetCanceledResult(CardTerminalTransaction.TransactionType.Purchase, merchantReceiptData: _merchantReceiptData,
                        cardHolderReceiptData: _cardHolderReceiptData);
                }
                return;
            }
            else if (type == "SaleResponse")
            {
                var transType = CardTerminalTransaction.TransactionType.Purchase;
                // Any TransactionResult other than these three leaves the pending task untouched,
                // here and in the refund and settle branches.
                switch (transactionResult)
                {
                    case TransactionResult.Cancelled:
                        SetCanceledResult(transType, _merchantReceiptData, _cardHolderReceiptData);
                        UpdateText(string.Format("Kortköp avbröts ({0}).", DateTime.Now.ToShortTimeString()));
                        break;
                    case TransactionResult.Approved:
                        InternalSetParameterResult(receivedResponse, _merchantReceiptData, _cardHolderReceiptData);
                        Log.Info("SaleRequest was successfully processed by terminal.");
                        UpdateText(string.Format("Kortköp genomfördes ({0}).", DateTime.Now.ToShortTimeString()));
                        break;
                    case TransactionResult.Declined:
                        SetDeclinedResult(transType, _merchantReceiptData, _cardHolderReceiptData);
                        UpdateText(string.Format("Kortköp nekades ({0}).", DateTime.Now.ToShortTimeString()));
                        break;
                }

            }
            else if (type == "ReceiptRequest")
            {
                // Receipt requests come before the final response; each stores its text in the
                // field for its recipient, and any other receipt type is ignored.
                var receiptData = receivedResponse.ReceiptData;
                if (receiptData != null)
                {
                    ReceiptRecieverType typeOfReceipt =
                        EnumParser.ParseEnum<ReceiptRecieverType>((receivedResponse.ReceiptType ?? 0).ToString());
                    switch (typeOfReceipt)
                    {
                        case ReceiptRecieverType.CardHolderReceipt:
                            Log.Info("ReceiptData for cardholder receipt received");
                            _cardHolderReceiptData = CollectRallariaReceiptDataStringFromTransaction(receiptData);
                            break;
                        case ReceiptRecieverType.MerchantReceipt:
                            Log.Info("ReceiptData for merchant receipt received");
                            _merchantReceiptData = CollectRallariaReceiptDataStringFromTransaction(receiptData);
                            break;
                    }
                }
                else
                {
                    Log.Error("Could not get a valid receiptData.");
                }

            }
            else if (type == "RefundResponse")
            {
                var transType = CardTerminalTransaction.TransactionType.Refund;
                switch (transactionResult)
                {
                    case TransactionResult.Cancelled:
                        UpdateText(string.Format("Återköpet avbröts ({0}).", DateTime.Now.ToShortTimeString()));
                        SetCanceledResult(transType, _merchantReceiptData, _cardHolderReceiptData);
                        break;
                    case TransactionResult.Approved:
                        InternalSetParameterResult(receivedResponse, _merchantReceiptData, _cardHolderReceiptData);
                        Log.Info("Refund was successfully processed by terminal.");
                        UpdateText(string.Format("Återköpet genomfördes ({0}).", DateTime.Now.ToShortTimeString()));
                        break;
                    case TransactionResult.Declined:
                        SetDeclinedResult(transType, _merchantReceiptData, _cardHolderReceiptData);
                        UpdateText(string.Format("Återköpet nekades ({0}).", DateTime.Now.ToShortTimeString()));
                        break;
                }

            }
            else if (type == "GetInformationResponse")
            {
                // Completes the wait in CheckIfTerminalIsReady; with no pending ping it has no
                // effect.
                InternalSetPingResult(true);
            }
            else
            {
                Log.Info("Unknown messageType in ResponseReceived() [" + type + "] ");
            }
        }

        /// <summary>
        /// Builds a Cancel result with error code 0 that carries the given receipt text.
        /// </summary>
        private void SetCanceledResult(CardTerminalTransaction.TransactionType transType, string merchantReceiptData = null, string cardHolderReceiptData = null)
        {
            var response = CreateEmptyTransaction("0", 0, DateTime.Now, transType, 0, "", CardTerminalTransaction.TerminalTransactionResult.Cancel);
            response.MerchantReceiptData = merchantReceiptData;
            response.CardHolderReceiptData = cardHolderReceiptData;
            InternalSetResult(response);
        }

        /// <summary>
        /// Same as SetCanceledResult but with result Failed.
        /// </summary>
        private void SetDeclinedResult(CardTerminalTransaction.TransactionType transType, string merchantReceiptData = null, string cardHolderReceiptData = null)
        {
            var response = CreateEmptyTransaction("0", 0, DateTime.Now, transType, 0, "", CardTerminalTransaction.TerminalTransactionResult.Failed);
            response.MerchantReceiptData = merchantReceiptData;
            response.CardHolderReceiptData = cardHolderReceiptData;
            InternalSetResult(response);
        }


        /// <summary>
        /// Logs only when the response has ErrorData or ErrorField or a message was passed. The
        /// prefix is joined without a space, giving for example "An error was received. Messagetype
        /// SaleResponse.Message: m, ErrorData: NA, ErrorField: 12".
        /// </summary>
        private void LogIfResponseContainsErrors(Response parameter, string text = "", string message = "")
        {

            var errorData = parameter.ErrorData ?? "NA";
            var errorField = parameter.ErrorField.HasValue ? parameter.ErrorField.ToString() : "NA";

            var logText = $"Message: {message}, ErrorData: {errorData}, ErrorField: {errorField}";

            if (!String.IsNullOrWhiteSpace(text))
            {
                logText = text + logText;
            }

            if (parameter.ErrorData != null || parameter.ErrorField.HasValue || !String.IsNullOrWhiteSpace(message))
            {
                Log.Error(logText);
            }
        }
        /// <summary>
        /// Success result from the response fields plus the receipt texts passed in.
        /// </summary>
        private void InternalSetParameterResult(Response parameter, string merchantReceiptData = null, string cardHolderReceiptData = null)
        {
            var transactionResponse = CreateSuccessfulTransactionResult(parameter);
            transactionResponse.MerchantReceiptData = merchantReceiptData;
            transactionResponse.CardHolderReceiptData = cardHolderReceiptData;

            InternalSetResult(transactionResponse);
        }

        /// <summary>
        /// Completes the pending transaction at most once; later calls for the same task, and calls
        /// when none exists, are ignored.
        /// </summary>
        private void InternalSetResult(CardTerminalTransaction trans)
        {
            if (_terminalTaskCompletionSource != null &&
                _terminalTaskCompletionSource.Task != null &&
                !_terminalTaskCompletionSource.Task.IsCompleted)
            {
                _terminalTaskCompletionSource.SetResult(trans);
            }
        }

        /// <summary>
        /// Same rule as InternalSetResult, for the pending ping.
        /// </summary>
        private void InternalSetPingResult(bool value)
        {
            if (_terminalPingCompletionSource != null &&
                _terminalPingCompletionSource.Task != null &&
                !_terminalPingCompletionSource.Task.IsCompleted)
            {
                _terminalPingCompletionSource.SetResult(value);
            }
        }

        /// <summary>
        /// Replaces each ESC control character (U+001B) with the text #ESC# so the receipt is kept
        /// as plain text.
        /// </summary>
        private string CollectRallariaReceiptDataStringFromTransaction(string originalFullReceiptData)
        {
            return originalFullReceiptData.Replace("\u001b", "#ESC#");
        }


        /// <summary>
        /// CreatedAt must be later than the lastValidCallDateTime before a transaction can be executed.
        /// </summary>
        /// <returns></returns>
        private DateTime GetLastValidCallDateTime()
        {
            // MinValue lets any createdAt pass the check in ExecuteTransaction.
            var lastValidCallDateTime = DateTime.MinValue;

            var result = IniFile.GetValueRaw(ConfigurationHost2tConstants.PropertyNameLastValidCallDateTime, "=", CardTerminalType.CONNECT2T);
            // A missing or unparsable stored value is reset to MinValue in the file.
            if (!result.Exist)
            {
                SetLastValidCallDateTime(lastValidCallDateTime);
            }
            else if (!DateTime.TryParse(result.Value, out var lastValidCallDateTimeFromFile))
            {
                SetLastValidCallDateTime(lastValidCallDateTime);
            }
            else
            {
                lastValidCallDateTime = lastValidCallDateTimeFromFile;
            }

            return lastValidCallDateTime;
        }

        /// <summary>
        /// Stores the time in the sv-SE general format, date plus HH:mm:ss, so fractions of a
        /// second are lost.
        /// </summary>
        private void SetLastValidCallDateTime(DateTime validCallDateTime)
        {
            var customCulture = new CultureInfo("sv-SE");
            SettingsHelper.UpdateSetting(SettingsFilePath, ConfigurationHost2tConstants.PropertyNameLastValidCallDateTime,
                       validCallDateTime.ToString(customCulture), ConfigurationHost2tConstants.PopertyValueSeparator);
        }

        /// <summary>
        /// Builds a failure-style result: Success false, string fields empty, TimeStamp now and
        /// createdAt as the client time. Used for errors, cancels and declines.
        /// </summary>
        private CardTerminalTransaction CreateEmptyTransaction(string transactionId, int amount, DateTime createdAt, CardTerminalTransaction.TransactionType transactionType, int errorCode, string message,
            CardTerminalTransaction.TerminalTransactionResult transactionResult = CardTerminalTransaction.TerminalTransactionResult.Error)
        {
            return new CardTerminalTransaction
            {
                AmountInOre = amount,
                CompleteAnswer = "",
                CreatedAtDateTimeClientSide = createdAt,
                ErrorCode = errorCode,
                ErrorMessage = message,
                Id = transactionId,
                MerchantId = "",
                PinUsed = false,
                Provider = "",
                ResponseCode = "",
                Success = false,
                TerminalId = "",
                TerminalType = "",
                TimeStamp = DateTime.Now,
                TransactionConditionCode = "",
                TransactionResult = transactionResult,
                TruncatedPan = "",
                Type = transactionType
            };
        }

        /// <summary>
        /// Same read-or-create rule as GetValueFromIniFile; used here for the hash keys.
        /// </summary>
        private string GetValueFromFile(string key, string defaultValue = "", bool createDefaultValueFromGuid = false)
        {
            var iniFileResult = IniFile.GetValueRaw(key, "=", CardTerminalType.CONNECT2T);
            if (!iniFileResult.Exist)
            {
                if (createDefaultValueFromGuid)
                {
                    defaultValue = Guid.NewGuid().ToString();
                }

                IniFile.SetValue(key, defaultValue, "=", CardTerminalType.CONNECT2T);
                return defaultValue;
            }
            return iniFileResult.Value;
        }

        /// <summary>
        /// Cancels a pending transaction task, so callbacks that arrive after an exception find it
        /// completed and are ignored.
        /// </summary>
        private void CancelTransactionTask()
        {
            if ((_terminalTaskCompletionSource?.Task != null) &&
                (!_terminalTaskCompletionSource.Task.IsCompleted))
            {
                _terminalTaskCompletionSource.SetCanceled();
            }
        }

        /// <summary>
        /// Runs when the ping timer fires; cancelling makes readyTask.Result throw.
        /// </summary>
        private void CancelPingTask()
        {
            if ((_terminalPingCompletionSource?.Task != null) &&
                (!_terminalPingCompletionSource.Task.IsCompleted))
            {
                _terminalPingCompletionSource.SetCanceled();
            }
        }

        /// <summary>
        /// Blocks the calling thread until a callback reports the outcome. The steps are: refuse
        /// concurrent calls, reconnect if needed, check createdAt against the stored last call,
        /// validate the hash, send the request, wait, settle if asked to, then store createdAt.
        /// </summary>
        public override CardTerminalTransaction ExecuteTransaction(string transactionId, int amount, DateTime createdAt, CardTerminalTransaction.TransactionType transactionType,
            string hash, string currency)
        {
            // Only one transaction may run at a time. A second call returns TransactionIsOngoing
            // without touching the flag, and the finally below clears it on every other exit,
            // including the early returns. The lock makes the check and the set one step.
            lock (_padlockTransaction)
            {
                if (_inTransaction)
                {
                    return CreateEmptyTransaction(transactionId, amount, createdAt, transactionType, (int)ErrorCode.TransactionIsOngoing, "Ongoing Transaction", CardTerminalTransaction.TerminalTransactionResult.Error);
                }

                _inTransaction = true;
            }

            try
            {
                //If terminal is not connected, try to reconnect before processing transaction.
                if (_cardTerminal == null)
                {
                    // When the reconnect scan finds no terminal, code 8 is returned with an empty
                    // message.
                    var exString = "";
                    var errorCode = 8;

                    var terminalReady = ReInitTerminal();
                    if (!terminalReady)
                    {
                        return CreateEmptyTransaction("0", 0, DateTime.Now, transactionType,
                            errorCode, exString, CardTerminalTransaction.TerminalTransactionResult.Error);
                    }
                }

                // Null here would mean ReInitTerminal reported success without leaving a
                // connection; the throw becomes the UnexpectedError result through the catch
                // below.
                if (_cardTerminal == null)
                {
                    var warnString = "_cardTerminal can't be null. ReInit have failed.";
                    Log.Error(warnString);
                    throw new NullReferenceException(warnString);
                }

                if(string.IsNullOrEmpty(currency))
                {
                    // An empty currency falls back to this fixed code.
                    currency = "0752";
                }

                var eventMessageJustAfterTransactionIsInitiated = $"transactionId: {transactionId}, amount: {amount}, createdAt: {createdAt:yyyy-MM-dd HH:mm:ss.fff}, transactionType: {transactionType}";
                // Always written to file, whatever logToFile holds.
                AddEventHistory("Init ExecuteTransaction via Connect2T", eventMessageJustAfterTransactionIsInitiated, LogLevel.Info, true);
                var lastValidCall = GetLastValidCallDateTime();
                
                // Equal timestamps are refused as well as older ones. The stored value is written
                // in the sv-SE general format, which keeps whole seconds only, as the hash does, so
                // createdAt is compared by its whole second. After a call at 10:15:00.500 the file
                // holds 10:15:00, and a new call at 10:15:00.200 or 10:15:00.900 is refused.
                if (DateTime.Compare(createdAt.AddTicks(-(createdAt.Ticks % TimeSpan.TicksPerSecond)), lastValidCall) <= 0)
                {                    
                    var warnString = "CreatedAt is not later than last valid call datetime.";
                    Log.ErrorFormat(warnString);
                    // Rejected calls still stamp the activity time reported by GetStatus.
                    _lastOnLocalModeEvent = DateTime.Now;

                    return CreateEmptyTransaction(transactionId, amount, createdAt, transactionType, (int)ErrorCode.HashInvalid, warnString, CardTerminalTransaction.TerminalTransactionResult.Error);
                }                

                Log.Info("Getting hash keys from configuration file.");
                var connect2TKey1 = GetValueFromFile(ConfigurationHost2tConstants.PropertyNameHashKey1);
                var connect2TKey2 = GetValueFromFile(ConfigurationHost2tConstants.PropertyNameHashKey2);


                Log.InfoFormat($"createdat: {createdAt} hash: {hash}");
                var customCulture = new CultureInfo("sv-SE");
                // createdAt is formatted in sv-SE, the format SetLastValidCallDateTime writes, so
                // fractions of a second take no part in the hash.
                var dateFormated = createdAt.ToString(customCulture);
                // An empty hash is refused before ValidateHash runs.
                if (string.IsNullOrEmpty(hash) || (ValidateHash(dateFormated, hash, connect2TKey1, connect2TKey2) == false))
                {
                    Log.ErrorFormat("Failed to validate hash. Date: {0}", dateFormated);
                    _lastOnLocalModeEvent = DateTime.Now;

                    return CreateEmptyTransaction(transactionId, amount, createdAt, transactionType, (int)ErrorCode.HashInvalid, "Hash value is invalid.", CardTerminalTransaction.TerminalTransactionResult.Error);
                }

                //Start processing transaction.
                _terminalTaskCompletionSource = new TaskCompletionSource<CardTerminalTransaction>();

                var transactionResultTask = _terminalTaskCompletionSource.Task;

                switch (transactionType)
                {
                    case CardTerminalTransaction.TransactionType.Purchase:
                        var saleRequest = new SaleRequest
                        {
                            CurrencyCode = currency,
                            BaseAmount = amount,
                            EnableDialog = '1',
                            SendReceipt = true
                        };
                        Log.Info("Before SaleRequest to card terminal.");
                        _cardTerminal.SendRequest(saleRequest);
                        Log.Info("After SaleRequest to card terminal."); 
                        _lastOnLocalModeEvent = DateTime.Now;
                        break;

                    case CardTerminalTransaction.TransactionType.PurchaseWithManualEntryOfPan:

                        // The manual-entry variants differ from the plain ones only by EntryOption
                        // 'T'.
                        var saleRequestMpan = new SaleRequest
                        {
                            CurrencyCode = currency,
                            BaseAmount = amount,
                            EnableDialog = '1',
                            SendReceipt = true,
                            EntryOption = 'T',
                        };
                        Log.Info("Before SaleRequest/Manual pan to card terminal.");
                        _cardTerminal.SendRequest(saleRequestMpan);
                        Log.Info("After SaleRequest/Manual pan to card terminal.");
                        _lastOnLocalModeEvent = DateTime.Now;
                        break;

                    case CardTerminalTransaction.TransactionType.Refund:

                        var refundRequest = new RefundRequest()
                        {
                            CurrencyCode = currency,
                            BaseAmount = amount,
                            EnableDialog = '1',
                            SendReceipt = true,
                        };
                        Log.Info("Before RefundRequest to card terminal.");
                        _cardTerminal.SendRequest(refundRequest);
                        Log.Info("After RefundRequest to card terminal.");
                        _lastOnLocalModeEvent = DateTime.Now;
                        break;

                    case CardTerminalTransaction.TransactionType.RefundWithManualEntryOfPan:

                        var refundRequestMpan = new RefundRequest()
                        {
                            CurrencyCode = currency,
                            BaseAmount = amount,
                            EnableDialog = '1',
                            SendReceipt = true,
                            EntryOption = 'T',
                        };
                        Log.Info("Before RefundRequest to card terminal.");
                        _cardTerminal.SendRequest(refundRequestMpan);
                        Log.Info("After RefundRequest to card terminal.");
                        _lastOnLocalModeEvent = DateTime.Now;
                        break;

                    case CardTerminalTransaction.TransactionType.Settle:
                        ExecuteSettle();
                        // A settle stamps the activity time two seconds ahead of now.
                        _lastOnLocalModeEvent = DateTime.Now.AddSeconds(2);
                        break;
                    default:
                        // An unknown type throws, and the catch turns it into UnexpectedError.
                        throw new Exception("Unsupported transactionType");
                }

                _lastNewTransaction = DateTime.Now;
                // Waits with no timeout of its own; if the task was canceled, Result throws and
                // the catch returns UnexpectedError.
                var transactionResult = transactionResultTask.Result;
                // 6 is set by ResponseWasApproved for SettlementRequired. A settle is then sent on
                // a fresh task and waited for, but the first, failed result is the one returned.
                if (transactionResult.ErrorCode == 6)
                {
                    _terminalTaskCompletionSource = new TaskCompletionSource<CardTerminalTransaction>();
                    var terminalSettleWaitTask = _terminalTaskCompletionSource.Task;

                    ExecuteSettle();

                    var settleResult = terminalSettleWaitTask.Result;
                }

                // Every outcome that reaches here, declines and cancels included, moves the stored
                // last call to createdAt, so the same createdAt cannot be used again.
                SetLastValidCallDateTime(createdAt);
                _lastOnLocalModeEvent = DateTime.Now;
                // Replaces the type parsed or defaulted in the callbacks with the requested type.
                transactionResult.Type = transactionType;

                return transactionResult;

            }
            catch (Exception ex)
            {
                Log.ErrorFormat("An error occured when executing transaction. Ex: {0}", ex.ToString());
                CancelTransactionTask();
            }
            finally
            {
                _inTransaction = false;
            }
            // Reached only after an exception was caught.
            return CreateEmptyTransaction(transactionId, amount, createdAt, transactionType, (int)ErrorCode.UnexpectedError, "Unexpected error", CardTerminalTransaction.TerminalTransactionResult.Error);
        }

        /// <summary>
        /// Passes logToFile to the base class along with the text.
        /// </summary>
        private void UpdateText(string newText, bool clearPreviousText = false)
        {
            base.UpdateLocallyStoredText(newText, clearPreviousText, logToFile);
        }

        /// <summary>
        /// Send a "GetInformationRequest" to the terminal to know if we're connected
        /// </summary>
        /// <returns>True if we got a response to our "GetInformationRequest"</returns>
        private bool CheckIfTerminalIsReady()
        {
            if (_cardTerminal == null)
            {
                Log.Info("Terminal is not ready. _cardTerminal == null");
                return false;
            }

            bool terminalReady = false;

            // A new source per ping; the GetInformationResponse branch completes whichever source
            // is current.
            _terminalPingCompletionSource = new TaskCompletionSource<bool>();

            var readyTask = _terminalPingCompletionSource.Task;

            // The wait comes from SecondsToWaitForResponseFromTerminal, default 5 seconds, which
            // is written to the ini file if missing. When the timer fires, CancelPingTask cancels
            // the ping task and readyTask.Result throws. The source is disposed after the wait, so
            // its timer cannot cancel a later ping.
            var cancellationTokenSource = new CancellationTokenSource((TimeSpan.FromSeconds( GetIntValueFromIniFile("SecondsToWaitForResponseFromTerminal", "5"))));
            var cancellationToken = cancellationTokenSource.Token;
            cancellationToken.ThrowIfCancellationRequested();
            cancellationToken.Register(CancelPingTask);

            try
            {
                var infoRequest = new GetInformationRequest();
                // The answer comes back through ResponseReceived, which completes readyTask with
                // true. If that response carries an unsuccessful Result, ResponseReceived stops
                // early and the wait ends only at the timeout.
                _cardTerminal.SendRequest(infoRequest);
#pragma warning disable S4462
                terminalReady = readyTask.Result;
#pragma warning restore S4462
            }
            catch (AggregateException e)
            {
                // On timeout the connection is disposed, which releases its port, and dropped, so
                // the next ExecuteTransaction or ResetTerminal reconnects through ReInitTerminal.
                // Other AggregateExceptions just return false and keep the connection.
                if (e.InnerException != null && e.InnerException.Message.ToLower().Contains("a task was canceled"))
                {
                    terminalReady = false;
                    _cardTerminal?.Dispose();
                    _cardTerminal = null;
                }
            }

            cancellationTokenSource.Dispose();
            return terminalReady;
        }

        private CardTerminalTransaction CreateSuccessfulTransactionResult(Response transactionResponse)
        {
            var transactionType = EnumParser.ParseEnum<CardTerminalTransaction.TransactionType>((transactionResponse.TransactionType ?? 0).ToString());

            return new CardTerminalTransaction
            {
                Provider = $"Bambora_Connect2T;{VersionHelper.GetInstalledVersionNumber(Assembly.GetEntryAssembly())}",
                TerminalType = "-",
                CompleteAnswer = "",
                CreatedAtDateTimeClientSide = DateTime.Now,
                Type = transactionType,
                AmountInOre = transactionResponse.BaseAmount ?? 0,
                TimeStamp = DateTime.Now,
                Bank = transactionResponse.FinancialInstitution,
                ReferenceNumber = transactionResponse.AcquirerId,
                CardName = transactionResponse.ProductName,
                TruncatedPan = transactionResponse.MaskedPAN,
                EncryptedPan = transactionResponse.MaskedPAN,
                TerminalId = transactionResponse.TerminalId,
                BatchNumber = transactionResponse.BatchReference,
                CardEntryMode = transactionResponse.EntryMode.ToString(),
                MerchantId = transactionResponse.MerchantId,
                RetrievalReferenceNumber = transactionResponse.RetrievalReference,
                AuthorizationIdentificationResponse = "",
                SpdhResponseCode = transactionResponse.SPDHResponseCode,
                ReceiptNumber = transactionResponse.InternalReference,
                PinUsed = VerificationMessageUsingPin(transactionResponse.VerificationMethod),
                TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Succeeded
            };
        }

        /// <summary>
        /// True for the verification codes A and B in either case; false for null or any other
        /// value.
        /// </summary>
        public bool VerificationMessageUsingPin(char? verificationMessage)
        {
            switch (verificationMessage)
            {
                case 'A':
                case 'a':
                case 'B':
                case 'b':
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// TerminalIsReadyForTransaction is always true and does not reflect the connection or
        /// _inTransaction.
        /// </summary>
        public override CardTerminalStatus GetStatus()
        {
            return new CardTerminalStatus
            {
                TextOnScreen = CurrentTextOnTerminalDisplay,
                Status = _noPollingUsed,
                LastOnLocalModeEvent = _lastOnLocalModeEvent,
                LastNewTransaction = _lastNewTransaction,
                TerminalIsReadyForTransaction = true,
                PrintReceipt = _printReceipt,
                ReceiptUrl = _receiptUrl
            };
        }

        public override CardTerminalEventHistory GetEventHistory()
        {
            return new CardTerminalEventHistory
            {
                TextOnScreen = CurrentTextOnTerminalDisplay,
                Status = _noPollingUsed,
                EventHistory = base.EventHistory
            };
        }

        /// <summary>
        /// Only sends the request; the caller waits on _terminalTaskCompletionSource for the
        /// SettleResponse. Throws when no connection exists.
        /// </summary>
        private void ExecuteSettle()
        {
            Log.Info("Start ExecuteSettle");
            var settleRequest = new SettleRequest();
            _cardTerminal.SendRequest(settleRequest);            
            Log.Info("Settle Executed");
        }

        /// <summary>
        /// newComPort is not read. Disposes the connection, only logging errors, and drops the
        /// shared instance so the next GetSingleton constructs and connects anew. Always returns
        /// true.
        /// </summary>
        public override bool CloseConnection(bool newComPort)
        {
            var eventMessage = "Connection to the card terminal was closed by calling dispose().";
            AddEventHistory("CloseConnection()", eventMessage, LogLevel.Info, true);

            try
            {

                _cardTerminal?.Dispose();    //Calls DllImport Connect2T_Delete_Connection
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Failed to close connection when calling dispose. Ex: {0}", ex.Message);
            }


            _cardTerminal = null;

            // Callers still holding this instance keep a provider without a connection;
            // ExecuteTransaction on it scans the ports again.
            _connect2TCardTerminalProvider = null; //Get a new singleton when calling Init again.

            return true;
        }

        /// <summary>
        /// Sends a cancel request to the card terminal.
        /// </summary>
        /// <returns></returns>
        public override bool CancelTransaction()
        {
            // Only sends the cancel. The waiting ExecuteTransaction finishes when a CancelResponse
            // with Cancelled arrives. The method returns false when sending failed, including
            // when no connection exists.
            try
            {
                // The history entry is written before sending, so it appears even when the send
                // fails.
                this.AddEventHistory("CancelTransaction", "Cancel transaction call from terminal", LogLevel.Info, true);
                
                Log.InfoFormat("Before call to CancelRequest in card terminal.");
                
                var cancelRequest = new CancelRequest();
                _cardTerminal.SendRequest(cancelRequest);

                Log.InfoFormat("After call to CancelRequest in card terminal.");
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Could not CancelRequest in Connect2tProvider. Ex: {0}.", ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Not used
        /// </summary>
        /// <returns></returns>
        public override int GetCurrentSerialPort()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not used
        /// </summary>
        /// <param name="bankAuthorizationCode"></param>
        /// <returns></returns>
        public override bool SetBankAuthorizationCode(string bankAuthorizationCode)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Used
        /// </summary>
        /// <param name="url">Url to print</param>
        public override void PrintReceipt(string url)
        {
            // new Uri throws for a null or malformed url, leaving both fields unchanged.
            _receiptUrl = new Uri(url);
            _printReceipt = true;
        }

        /// <summary>
        /// Not used
        /// </summary>
        /// <param name="printReceipt"></param>
        public override void SetPrintReceipt(bool printReceipt)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Pings the current connection and scans every port only when the ping fails.
        /// </summary>
        public override void ResetTerminal()
        {
            Log.Info("Reset terminal started.");
            UpdateText("Kassaterminalen återställs.");
            // With no connection this returns false at once, without waiting for the timeout.
            var terminalIsReady = CheckIfTerminalIsReady();
            if (terminalIsReady)
            {
                Log.Info("Terminal is connected. No need to ReInit.");
                // The early return skips the closing display text below.
                return;
            }

            Log.Info("Terminal was not ready. Trying to ReInit.");
            var isConnected = ReInitTerminal();
            if (isConnected)
            {
                Log.Info("Terminal was sucessfully reinit.");
            }
            else
            {
                Log.Info("Couldn't connect to terminal when ReInit.");
            }
            UpdateText("Återställning klar.");
            Log.Info("Reset terminal done.");
        }
    }
}
