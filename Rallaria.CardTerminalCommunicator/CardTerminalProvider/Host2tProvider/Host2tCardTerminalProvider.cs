/*
 * Drives a T4220 card terminal over a serial port as one shared provider, turning purchase, refund
 * and settle requests into terminal calls and returning CardTerminalTransaction results.
 * GetSingleton builds the instance lazily, and its constructor runs InitTerminal to open the port
 * named in the settings file. ResetTerminal and the reinit path instead probe the available serial
 * ports for a terminal that answers a status request. ExecuteTransaction refuses calls whose
 * createdAt is not newer than the stored last valid call or whose hash fails, then dispatches by
 * type, maps the terminal's response code to a general result and settles when the terminal asks
 * for it. Display text reaches the base class's stored text through OnDisplayCallback, while
 * _inTransaction, _cardTerminal and _lastOnLocalModeEvent are shared between transactions, cancels
 * and status queries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using Common.Logging;
using Samport.Position;
using Samport.Position.Host2T;
using Rallaria.CardTerminalCommunicator.CardTerminalProvider.Base;
using Rallaria.CardTerminalCommunicator.Constants;
using Rallaria.CardTerminalCommunicator.Model;
using Rallaria.CardTerminalCommunicator.UpdateHelper;

namespace Rallaria.CardTerminalCommunicator.CardTerminalProvider.Host2tProvider
{
    /// <summary>
    /// Keeps one T4220 object in _cardTerminal. A null value there means the last init could not
    /// open a terminal, and ExecuteTransaction then reinits with a port search before running the
    /// request.
    /// </summary>
    public class Host2tCardTerminalProvider : CardTerminalProviderBase
    {
        #region Singleton
        /// <summary>
        /// Set by GetSingleton and cleared by CloseConnection, so a call after closing builds a
        /// fresh provider that opens the configured port again.
        /// </summary>
        private static Host2tCardTerminalProvider _host2tCardTerminalProvider;
        private static readonly object padlockProvider = new object();

        /// <summary>
        /// Skips the lock when the instance exists. The second null check inside the lock stops two
        /// threads that both saw null from each building a provider.
        /// </summary>
        public static Host2tCardTerminalProvider GetSingleton()
        {
            if (_host2tCardTerminalProvider != null)
            {
                return _host2tCardTerminalProvider;
            }

            // Only one thread builds the provider while the others wait for it, so no discarded
            // instance keeps a terminal's port open.
            lock (padlockProvider)
            {
                if (_host2tCardTerminalProvider == null)
                {
                    _host2tCardTerminalProvider = new Host2tCardTerminalProvider();
                }
            }
            return _host2tCardTerminalProvider;
        }

        /// <summary>
        /// Private, so instances come only from GetSingleton. InitTerminal(false) returns instead
        /// of throwing when the configured port is missing or Start fails with an IO or access
        /// error, so construction can finish with a null terminal.
        /// </summary>
        private Host2tCardTerminalProvider()
        {
            //To get correct path when the program has been called as a service
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            _log = LogManager.GetLogger(GetType());
            _log.Info("Host2tCardTerminalProvider constructor called.");
            _id = "150";
            _providerName = "Host2t";
            // Name and version are taken from the assembly that defines T4220, so the provider
            // info describes the terminal library rather than this application.
            _providerAssemblyName = Assembly.GetAssembly(typeof (T4220)).GetName().Name;
            _providerAssemblyVersion = Assembly.GetAssembly(typeof (T4220)).GetName().Version.ToString();

            InitTerminal(false);
        }
        #endregion

        private ILog _log;
        /// <summary>
        /// Provider-level codes put into CardTerminalTransaction.ErrorCode when a call fails
        /// outside the terminal's own answer. They are well above the 1 to 8 range that
        /// MapToGeneralCodesAndMessages gives to terminal response codes.
        /// </summary>
        private enum ErrorCode
        {
            TerminalNotFound = 2011,
            NeedToSettle = 2001,
            ExecutionError = 2000,
            HashInvalid = 1999,
            TerminalNotReady = 1998
        };

        /// <summary>
        /// Response codes are compared with these after ToUpper in MapToGeneralCodesAndMessages.
        /// The approved code is also the success test for the status probe in
        /// GetSerialPortFromSearch and for a mandatory settle.
        /// </summary>
        private string _transactionResultApproved = "00";
        private string _settingsFilePath = "host2t.ini";
        /// <summary>
        /// Any upper-cased code starting with this prefix maps to an error, except the cancel code,
        /// which is tested first.
        /// </summary>
        private string _errorCodePrefix = "X";
        private string _cancelledTransactionCode = "X5";
        private string _timeoutCode = "TT";
        private string _noConnectionToSamportServerCode = "39";

        #region Terminal related attributes, methods and event handlers.
        private T4220 _cardTerminal;
        /// <summary>
        /// Reported by GetStatus. ExecuteTransaction sets it on its rejection, success and failure
        /// paths, and sets it two seconds ahead after a settle.
        /// </summary>
        private DateTime _lastOnLocalModeEvent = DateTime.MinValue;
        /// <summary>
        /// Stamped at the start of each transaction and each InitTerminal run, and reported by
        /// GetStatus.
        /// </summary>
        private DateTime _lastNewTransaction = DateTime.MinValue;
        private string _noPollingUsed = "no polling is used by this provider";
        private TimeSpan _minimumTimeBetweenTransaction = new TimeSpan(0, 0, 2);
        private TimeSpan _maxAllowedSpanSinceTransactionCreated = new TimeSpan(0, 5, 0);

        /// <summary>
        /// True while a sale, refund or settle runs, and also set by InitTerminal.
        /// CancelTransaction calls the terminal only while it is true, and clears it first.
        /// </summary>
        private bool _inTransaction;
        /// <summary>
        /// Set by ReInitTerminal around its nested ExecuteTransaction call so that call does not
        /// reinit a second time. As an instance field it affects the whole provider while the retry
        /// runs.
        /// </summary>
        private bool _retryingAfterReInit;
        /// <summary>
        /// Receipt state reported by GetStatus and changed only by PrintReceipt and
        /// SetPrintReceipt.
        /// </summary>
        private bool _printReceipt;
        private Uri _receiptUrl;

        /// <summary>
        /// Builds and starts _cardTerminal. With searchForSerialPort false, as the constructor
        /// calls it, it waits for the configured port to appear and gives up without throwing. With
        /// true, as reset and reinit call it, it probes all ports and throws
        /// Host2tTerminalNotFoundException when none answers.
        /// </summary>
        private void InitTerminal(bool searchForSerialPort = true)
        {
            _log.Info("Init T4220 terminal started.");
            _lastNewTransaction = DateTime.Now;
            _inTransaction = true;
            // Read in both modes: the fixed-port branch checks that it exists, and the search
            // branch tries it first.
            string setSerialPort = GetSerialPortFromFile();
            
            if (!searchForSerialPort)
            {
                //Try to find the configured port in the settings file a fixed numer of time, with a wait time(s) inbetween

                int maxNumberOfAttempts = 3;
                // A missing key is written back as 10 by GetValueFromFile. A non-numeric value
                // makes Convert.ToInt32 throw a FormatException, and that exception leaves the
                // constructor.
                int secondsToWait = Convert.ToInt32(GetValueFromFile("SecondsToWaitForNextPortExistsControl", "10", false));
                bool existInSerialPortList = false;

                // A sleep follows each failed attempt, the third included, so a port that never
                // appears delays construction by three waits: 30 seconds with the default of 10.
                for (int i = 0; i < maxNumberOfAttempts; i++)
                {
                    existInSerialPortList = DoSerialPortExist(setSerialPort);

                    if (existInSerialPortList)
                    {
                        _log.InfoFormat("Serialport {0} exists.", setSerialPort);
                        break;
                    }

                    _log.InfoFormat("Serialport {0} was not found on the {1} attempt.", setSerialPort, (i + 1).ToString());
                    if ((i + 1) < maxNumberOfAttempts)
                    {
                        _log.DebugFormat("Next attempt to control if set port exists will be in {0} seconds.", secondsToWait.ToString());
                    }

                    Thread.Sleep(secondsToWait * 1000);
                }

                //If setPort not equals found serialportname
                if (!existInSerialPortList)
                {
                    _log.ErrorFormat("Set port doesn't exist! Set terminal port to COM66 and let the execution method reinit terminal.");
                    UpdateSerialPortSettingInFile("COM66");
                    _cardTerminal = null; //if terminal is null we want to readInit on next iteration.
                    return;
                }
            }
            
            if (searchForSerialPort)
            {
                //Search for terminal on any serial port.

                try
                {
                    // Any exception that escapes the search, such as a probe error other than
                    // timeout, IO or access, is wrapped so callers see a single not-found type.
                    setSerialPort = GetSerialPortFromSearch(setSerialPort);
                }
                catch (Exception ex)
                {
                    throw new Host2tTerminalNotFoundException("Exception in search.", ex);
                }
                
                if (string.IsNullOrEmpty(setSerialPort))
                {
                    throw new Host2tTerminalNotFoundException();
                }

                // Saves the found port so the next constructor run opens it directly without
                // searching.
                UpdateSerialPortSettingInFile(setSerialPort);
            }

            string terminalId = IniFile.GetValue(ConfigurationHost2tConstants.PropertyNameTerminalId, "=", CardTerminalType.HOST2T);
            if (string.IsNullOrEmpty(terminalId))
            {
                // Fallback terminal id used when the key is missing or empty.
                terminalId = "12345678";
            }

            LastTextItemInCurrentTextOnTerminalDisplayDateTime = DateTime.MinValue;
            // The display callback passes the terminal's screen text to OnDisplayCallback. The
            // probe terminals in GetSerialPortFromSearch get no callback and no Timeout.
            _cardTerminal = new T4220
                {
                    Id = terminalId,
                    PortName = setSerialPort,
                    BaudRate = 19200,
                    Timeout = 50000,
                    DisplayCallback = OnDisplayCallback
                };


            try
            {
                // Only IO and access errors are caught here. Other exceptions from Start propagate
                // to the caller and leave the new object assigned.
                _cardTerminal.Start();
            }
            catch (IOException ex)
            {
                _cardTerminal.Stop();
                // A null field makes ExecuteTransaction's check route the next transaction into a
                // reinit search.
                _cardTerminal = null;
                _log.ErrorFormat("Failed to Init T4220 terminal. Error: {0}", ex.ToString());
                return;
            }
            catch (UnauthorizedAccessException ex)
            {
                _cardTerminal.Stop();
                _cardTerminal = null;
                _log.ErrorFormat("Failed to Init T4220 terminal. Error: {0}", ex.ToString());
                return;
            }

            _log.Info("Init T4220 terminal done.");
            LogTerminalObjectHash();
        }

        /// <summary>
        /// Exact, case-sensitive match against the names SerialPort.GetPortNames reports.
        /// </summary>
        private bool DoSerialPortExist(string serialPort)
        {
            _log.DebugFormat("DoSerialPortExist, port {0} ", serialPort );
            List<String> availableSerialPorts = SerialPort.GetPortNames().ToList();

            _log.Debug("Found ports ----");
            availableSerialPorts.ForEach(port => _log.DebugFormat("{0}", port));
            _log.Debug("----------------");

            if (availableSerialPorts.Exists(item => item.Equals(serialPort)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// When _cardTerminal is null, the GetHashCode call throws and the catch logs the failure.
        /// Callers can therefore log from catch blocks and from CancelTransaction without checking
        /// for null first.
        /// </summary>
        private void LogTerminalObjectHash()
        {
            try
            {
                _log.InfoFormat("Terminal hash {0} ", _cardTerminal.GetHashCode());
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Failed to read from terminal object. Exception: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// A missing key is created in the file with the default value, or with a new GUID when
        /// asked, so later reads return the same value. An existing key is returned as stored, even
        /// when blank.
        /// </summary>
        private string GetValueFromFile(string key, string defaultValue = "", bool createDefaultValueFromGuid = false)
        {
            var readValueResult = IniFile.GetValueRaw(key, "=", CardTerminalType.HOST2T);

            if (!readValueResult.Exist)
            {
                if (createDefaultValueFromGuid)
                {
                    defaultValue = Guid.NewGuid().ToString();
                }
                IniFile.SetValue(key, defaultValue, "=", CardTerminalType.HOST2T);
                return defaultValue;
            }
            return readValueResult.Value;
        }

        /// <summary>
        /// Writes through SettingsHelper with the relative host2t.ini path. That path resolves
        /// against the current directory, which the constructor sets to the application base
        /// directory.
        /// </summary>
        private void UpdateSerialPortSettingInFile(string serialPort)
        {
            SettingsHelper.UpdateSetting(_settingsFilePath, ConfigurationHost2tConstants.PropertyNameSerialPort,
                                         serialPort, "=");
        }

        /// <summary>
        /// Defaults to COM1 and accepts a bare number: a stored value of 4 becomes COM4.
        /// </summary>
        private string GetSerialPortFromFile()
        {
            string serialPort = GetValueFromFile(ConfigurationHost2tConstants.PropertyNameSerialPort, "COM1", false);
            if (!serialPort.StartsWith("COM"))
            {
                serialPort = String.Format("{0}{1}", "COM", serialPort);
            }

            return serialPort;
        }

        /// <summary>
        /// Probes ports one at a time with a throwaway T4220 and returns the first port whose
        /// status answer is approved. Returns an empty string when no port answers that way.
        /// </summary>
        private string GetSerialPortFromSearch(string firstComPortToCheck)
        {
            _log.Info("GetSerialPortFromSearch start");

            // Stops the current terminal first so a probe can open its port. The field still
            // points at the stopped object until InitTerminal replaces it.
            if (_cardTerminal != null)
            {
                _cardTerminal.Stop();
            }
            var availableSerialPorts = SerialPort.GetPortNames().ToList();
            T4220 cardTerminal = null;

            // Moves the configured port to the front. With ports COM1 and COM3 and COM3
            // configured, the order tried is COM3, then COM1.
            if(!string.IsNullOrEmpty(firstComPortToCheck) && availableSerialPorts.Contains(firstComPortToCheck))
            {
                availableSerialPorts.Remove(firstComPortToCheck);
                availableSerialPorts.Insert(0, firstComPortToCheck);
            }

            foreach (var port in availableSerialPorts)
            {
                _log.InfoFormat("Checking serial port {0}", port);
                UpdateLocallyStoredText(String.Format("Söker efter terminal. Kontrollerar serieport {0}.", port), false, true);

                cardTerminal = new T4220
                               {
                                   Id = "12345678",
                                   PortName = port,
                                   BaudRate = 19200
                               };

                // A fresh result for each port, so an earlier port's answer cannot be read as this
                // port's answer.
                var statusResult = new StatusResult();
                var parameters = new StatusArguments {StatusField = "testing statusfield"};

                try
                {
                    cardTerminal.Start();
                    
                    cardTerminal.Status(statusResult, parameters);

                    // A status answer that is not approved ends this try without an exception, and
                    // the loop moves on to the next port just as after a timeout.
                    if (statusResult.ResponseCode.Equals(_transactionResultApproved))
                    {
                        _log.InfoFormat("Serial port found. Port: {0}. GetSerialPortFromSearch end.", port);
                        UpdateLocallyStoredText(String.Format("Terminalen hittades på serieport {0}.", port), false, true);
                        return port;
                    }
                }
                catch (TimeoutException)
                {
                    // Timeouts, access errors and IO errors mean no usable terminal on this port
                    // and are only logged. Other exceptions leave the loop, and InitTerminal wraps
                    // them.
                    _log.InfoFormat("TimeoutException on port: {0}", port);
                }
                catch (UnauthorizedAccessException)
                {
                    _log.InfoFormat("UnauthorizedAccessException on port: {0}", port);
                }
                catch (IOException)
                {
                    _log.InfoFormat("IOException on port: {0}", port);
                }
                finally
                {
                    _log.InfoFormat("Stop terminal on port: {0}", port);
                    // Also runs before the return above, so the found port is closed again and is
                    // free for the terminal that InitTerminal creates next.
                    cardTerminal.Stop();
                }

                UpdateLocallyStoredText(String.Format("Ingen terminal var kopplad till serieport {0}.", port), false, true);
            }

            _log.InfoFormat("No terminal found. GetSerialPortFromSearch end.");
            return String.Empty;
        }

        /// <summary>
        /// Called by the terminal library with display text. Text that contains the replacement
        /// character is swapped whole, and only when that exact string is a key in
        /// CharacterReplacements.
        /// </summary>
        public void OnDisplayCallback(Samport.Position.Terminal terminal, string text)
        {
            if (text.Contains("�") && CharacterReplacements.Replacements.ContainsKey(text))
            {
                text = CharacterReplacements.Replacements[text];
            }
            // The history keeps the text as it was before the hint lines are added below.
            AddEventHistory("OnDisplayCallback", text, LogLevel.Info, true);

            UpdateTextWithCustomText(ref text);
            UpdateLocallyStoredText(text, false, true); //False since it does not contain xml. This method is done for the RallariaWinForm app.
        }

        /// <summary>
        /// Appends a Swedish hint line for three known prompts. Only the PIN check trims trailing
        /// whitespace first, so the other two prompts must come at the very end of the text to
        /// match.
        /// </summary>
        private void UpdateTextWithCustomText(ref string text)
        {
            if (text.TrimEnd().EndsWith("Ange PIN:"))
            {
                text += Environment.NewLine + "Tryck \"Röd knapp (Cancel)\" på terminalen för signaturköp.";
            }
            else if (text.EndsWith("Godkänn med signatur?"))
            {
                text += Environment.NewLine + "Välj \"Ja\" (Grön knapp, Enter) eller \"Nej\" (Röd knapp, Cancel)";
            }
            else if (text.EndsWith("Dra/sätt i kort"))
            {
                text += Environment.NewLine + "eller skriv in kortnummer på terminalen.";
            }
        }


        #endregion

        /// <summary>
        /// Forces a port search. A Host2tTerminalNotFoundException from InitTerminal reaches the
        /// caller, and in that case the completion text is not shown.
        /// </summary>
        public override void ResetTerminal()
        {
            _log.Info("Reset terminal started.");
            UpdateLocallyStoredText("Kassaterminalen återställs.", false, true);
            InitTerminal();
            UpdateLocallyStoredText("Återställning klar.", false, true);
            _log.Info("Reset terminal done.");
        }

        /// <summary>
        /// Checks, runs and records one transaction. On ObjectStateException it reinits once
        /// through ReInitTerminal, which calls this method again with the same arguments.
        /// </summary>
        public override CardTerminalTransaction ExecuteTransaction(string transactionId, int amount, DateTime createdAt, CardTerminalTransaction.TransactionType transactionType,
                                                          string hash, string currency)
        {
            // _inTransaction is set here and cleared on each return path below, which is what lets
            // CancelTransaction reach the terminal while the request runs.
            _lastNewTransaction = DateTime.Now;
            _inTransaction = true;
            // Cleared so GetStatus does not report the previous transaction's screen text.
            CurrentTextOnTerminalDisplay = string.Empty;
            string info = String.Format("transactionId: {0}, amount: {1}, createdAt: {2}, transactionType: {3}", transactionId,
                                        amount.ToString(), createdAt.ToString(), transactionType.ToString());
            AddEventHistory("ExecuteTransaction", info, LogLevel.Info, true);

            // A stored value that is missing or cannot be parsed is reset to DateTime.MinValue,
            // which lets the next call through.
            DateTime lastValidCallDateTime = GetLastValidCallDateTime();
            // The hash signs createdAt in whole seconds, and the stored value keeps whole seconds,
            // so createdAt's second must be strictly later than the stored one. A call within the
            // same second counts as a repeat and is rejected with the HashInvalid code.
            if (DateTime.Compare(createdAt.AddTicks(-(createdAt.Ticks % TimeSpan.TicksPerSecond)), lastValidCallDateTime) <= 0)
            {
                // Example: createdAt 12:00:05.700 truncates to 12:00:05. If 12:00:05 is stored,
                // the compare returns 0 and the call is refused, while 12:00:06 would pass.
                string errorMessage = "CreatedAt is not later than last valid call datetime.";
                _log.ErrorFormat(errorMessage);
                _lastOnLocalModeEvent = DateTime.Now;
                _inTransaction = false;
                return CreateEmptyTransaction(transactionId, amount, createdAt, transactionType, (int)ErrorCode.HashInvalid, errorMessage);
            }

            Log.InfoFormat("createdat: {0} hash: {1}", createdAt.ToString(), hash);

            _log.Info("Getting hash keys from configuration file.");
            // The keys are read on each call, so changes to them in the file apply without a
            // restart.
            var key1 = GetValueFromFile(ConfigurationHost2tConstants.PropertyNameHashKey1, "");
            var key2 = GetValueFromFile(ConfigurationHost2tConstants.PropertyNameHashKey2, "");

            var customCulture = new System.Globalization.CultureInfo("sv-SE");
            // ValidateHash receives createdAt as text in the sv-SE format, the same culture that
            // SetLastValidCallDateTime writes with.
            var strCreatedAt = createdAt.ToString(customCulture);
            // An empty hash is refused without calling ValidateHash. Neither refusal updates the
            // stored last valid call, so the same createdAt can be sent again with a correct hash.
            if (String.IsNullOrEmpty(hash) || !ValidateHash(strCreatedAt, hash, key1, key2))
            {
                _log.ErrorFormat("Failed to validate hash. Date: {0}", strCreatedAt);
                _lastOnLocalModeEvent = DateTime.Now;
                _inTransaction = false;
                return CreateEmptyTransaction(transactionId, amount, createdAt, transactionType,
                                              (int) ErrorCode.HashInvalid, "Hash value is invalid.");
            }

            CardTerminalTransaction transaction = null;
            bool retriedAfterReInit = false;

            try
            {
                // A null terminal, left by a failed init, is routed into the ObjectStateException
                // handler below, the same handler a terminal call throwing that type reaches.
                if (_cardTerminal == null)
                {          
                    throw new ObjectStateException("Need to reinit terminal. _cardTerminal is null.");
                }

                LogTerminalObjectHash();

                switch (transactionType)
                {
                    case CardTerminalTransaction.TransactionType.Purchase:                        
                        // The CreateTransactionResult helpers map sale and refund answers to
                        // general codes.
                        transaction = ExecuteSale(transactionId, amount);
                        _lastOnLocalModeEvent = DateTime.Now;
                        break;
                    case CardTerminalTransaction.TransactionType.Refund:
                        transaction = ExecuteRefund(transactionId, amount);
                        _lastOnLocalModeEvent = DateTime.Now;
                        break;
                    case CardTerminalTransaction.TransactionType.Settle:                        
                        transaction = ExecuteSettle();
                        _lastOnLocalModeEvent = DateTime.Now.AddSeconds(2); //Works better if we set last local mode event here.
                        break;
                    default:
                        // Reaches the general handler below, which returns ExecutionError.
                        throw new Exception(string.Format("Transaction type {0} unknown.", transactionType.ToString()));
                }
                
            }
            // Only the first call reinits. In the retry, the exception goes to the general handler
            // below, so a terminal that stays unusable ends the call instead of searching again.
            catch (ObjectStateException opEx) when (!_retryingAfterReInit)
            {
                LogTerminalObjectHash();
                UpdateLocallyStoredText(
                    "Terminalen hittades inte. Programmet kommer nu att göra en sökning efter terminalen.", false,
                    true);

                _log.ErrorFormat("Could not find terminal. Exception: {0}", opEx.ToString());
                Debug.WriteLine("Trying to reinit terminal");
                // Runs InitTerminal with a port search, then this method again. The stored last
                // valid call has not yet been updated for this createdAt, so the nested call
                // passes the repeat check.
                transaction = ReInitTerminal(transactionId, amount, createdAt, transactionType, hash);
                // Records that the nested call has already stored the last valid call and run any
                // mandatory settle.
                retriedAfterReInit = true;
            }
            catch (Exception ex)
            {
                LogTerminalObjectHash();

                _log.ErrorFormat("Could not execute transaction. Exception: {0}", ex.ToString());
                // Also records createdAt as used, so the same request cannot be sent again after a
                // terminal failure.
                _inTransaction = false;
                _lastOnLocalModeEvent = DateTime.Now;
                SetLastValidCallDateTime(createdAt);
                return CreateEmptyTransaction(transactionId, amount, createdAt, transactionType,
                                              (int)ErrorCode.ExecutionError, ex.ToString());
            }

            // Reached after success or after the reinit retry. In the retry case it writes the
            // same value the nested call already stored.
            SetLastValidCallDateTime(createdAt);

            // The helpers do not take these from the request, and settle results carry id 0, so
            // the request's values are copied onto the result here.
            transaction.Id = transactionId;
            transaction.CreatedAtDateTimeClientSide = createdAt;
            transaction.Type = transactionType;

            // Cleared before any mandatory settle, so a cancel that arrives during that settle is
            // refused.
            _inTransaction = false;
            
            // The retry after a reinit has already run any settle its result required.
            if (!retriedAfterReInit)
            {
                DoMandatorySettleIfRequired(transaction);
            }
            UpdateLocallyStoredText("Terminalen är redo för ny transaktion", false, true);

             _log.Info("ExecuteTransaction DONE.");
            LogTerminalObjectHash();
            return transaction;
        }

        /// <summary>
        /// Returns the stored last valid call time, and writes DateTime.MinValue back when the key
        /// is missing or does not parse. Parsing uses the current culture, while writing uses
        /// sv-SE.
        /// </summary>
        private DateTime GetLastValidCallDateTime()
        {
            var lastValidCallDateTime = DateTime.MinValue;
            var readValueResult = IniFile.GetValueRaw(ConfigurationHost2tConstants.PropertyNameLastValidCallDateTime, "=", CardTerminalType.HOST2T);

            if (!readValueResult.Exist)
            {
                SetLastValidCallDateTime(lastValidCallDateTime);
                return lastValidCallDateTime;
            }
            else
            {
                DateTime result;
                var success = DateTime.TryParse(readValueResult.Value, out result);
                if (!success)
                {
                    SetLastValidCallDateTime(lastValidCallDateTime);
                    return lastValidCallDateTime;
                }
                lastValidCallDateTime = result;
            }
            return lastValidCallDateTime;
        }

        /// <summary>
        /// Writes with the general sv-SE format, the same text format the hash check uses for
        /// createdAt.
        /// </summary>
        private void SetLastValidCallDateTime(DateTime validCallDateTime)
        {
            var customCulture = new System.Globalization.CultureInfo("sv-SE");
            IniFile.SetValue(ConfigurationHost2tConstants.PropertyNameLastValidCallDateTime, validCallDateTime.ToString(customCulture), "=", CardTerminalType.HOST2T);
        }

        /// <summary>
        /// ObjectStateException is rethrown so ExecuteTransaction can reinit. Any other failure
        /// becomes an empty settle result with error code 0 and an Error result instead of an
        /// exception.
        /// </summary>
        private CardTerminalTransaction ExecuteSettle()
        {
            Log.Info("Start ExecuteSettle");
            var settleResult = new SettleResult();

            try
            {
                _cardTerminal.Settle(settleResult);
                Log.InfoFormat("End ExecuteSettle. ResponseCode: {0}, AmountOfSales: {1}, AmountOfRefunds: {2}", settleResult.ResponseCode, settleResult.AmountOfSales.ToString(), settleResult.AmountOfRefunds.ToString());
            }
            catch (ObjectStateException)
            {
                //Should not happen if terminal object is updated and reinited if serialport is changed or cabling is changed since connection was
                //established.
                throw;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Failed to execute settle. Error: {0}", ex.ToString());
                return CreateEmptyTransaction("0", 0, DateTime.MinValue, CardTerminalTransaction.TransactionType.Settle,
                                              0, "");
            }

            return CreateTransactionResultSettle(settleResult);
        }

        /// <summary>
        /// Error code 6 is what MapToGeneralCodesAndMessages assigns to response X6. The settle's
        /// own code replaces the transaction's result only when it is not approved, so after an
        /// approved settle the transaction still reports X6 and error code 6.
        /// </summary>
        private void DoMandatorySettleIfRequired(CardTerminalTransaction transaction)
        {
            Log.Info("Checking if settle is required.");
            var settleResult = new SettleResult();
            
            if (transaction.ErrorCode == 6)
            {
                Log.Info("Settle required");
                try
                {
                    _cardTerminal.Settle(settleResult);
                }
                catch (Exception ex)
                {
                    // The transaction's own result still reaches the caller.
                    Log.ErrorFormat("Failed to execute required settle. Error: {0}", ex.ToString());
                    return;
                }
                Log.InfoFormat("Settle finished. Result: {0}", settleResult.ResponseCode);

                if (!settleResult.ResponseCode.Equals(_transactionResultApproved))
                {
                    MapToGeneralCodesAndMessages(settleResult.ResponseCode, transaction);
                }
            }
            else
            {
                Log.Info("Settle not required");
            }
        }

        /// <summary>
        /// Searches for the terminal, then runs ExecuteTransaction again with the retry flag set,
        /// so a second ObjectStateException is not reinited again. The currency is passed as an
        /// empty string.
        /// </summary>
        private CardTerminalTransaction ReInitTerminal(string transactionId, int amount, DateTime createdAt,
                                              CardTerminalTransaction.TransactionType transactionType, string hash)                                              
        {
            CardTerminalTransaction transaction = null;
            try
            {
                InitTerminal();
                _retryingAfterReInit = true;
                // If InitTerminal found a port but Start failed, _cardTerminal is null here, and
                // the nested call returns ExecutionError from its general handler.
                transaction = ExecuteTransaction(transactionId, amount, createdAt, transactionType, hash, "");
            }
            catch(Host2tTerminalNotFoundException ex)
            {
                // TerminalNotFound covers both a search that found no answering port and a search
                // that failed with an exception.
                transaction = CreateEmptyTransaction(transactionId, amount, createdAt, transactionType,
                                              (int)ErrorCode.TerminalNotFound, string.Format("Host2tTerminalNotFoundException. Could not find terminal. Is the terminal connected to a serialport? Exception: {0}", ex.ToString()));
                _lastOnLocalModeEvent = DateTime.Now;
                transaction.TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Error;
            }
            catch (Exception ex)
            {
                transaction = CreateEmptyTransaction(transactionId, amount, createdAt, transactionType,
                                              (int)ErrorCode.ExecutionError, string.Format("Exception. Ex: {0}", ex.ToString()));
                _lastOnLocalModeEvent = DateTime.Now;
                transaction.TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Error;
            }
            // Cleared after either outcome so the next top-level call can reinit again.
            _retryingAfterReInit = false;

            LogTerminalObjectHash();
            return transaction;
        }

        private CardTerminalTransaction ExecuteSale(string transactionId, int amount)
        {
            var result = new SaleResult();
            // VAT is sent as zero, and the sale is sent with DirectCapture and ReceiptFlag both
            // false.
            var parameters = new SaleArguments { Amount = amount, Vat = 0, DirectCapture = false, ReceiptFlag = false };

            Log.InfoFormat("Before sale call to terminal. TransactionId {0}", transactionId);
            _cardTerminal.Sale(result, parameters);
            Log.InfoFormat("After sale call to terminal. TransactionId {0}", transactionId);
            Log.InfoFormat("Sales result; ResponseCode: {0} ", result.ResponseCode);

            return CreateTransactionResultSale(result);
        }

        private CardTerminalTransaction ExecuteRefund(string transactionId, int amount)
        {
            // Refunds send the password read from the settings file.
            var password = GetTerminalPassword();

            var result = new RefundResult();
            var parameters = new RefundArguments { Amount = amount, Vat = 0, Password = password };
            _cardTerminal.Refund(result, parameters);
            return CreateTransactionResultRefund(result);
        }

        /// <summary>
        /// A missing key is written with the default so the file shows the value used. An existing
        /// key is returned even when blank.
        /// </summary>
        private string GetTerminalPassword()
        {
            string password;
            var readValueResult = IniFile.GetValueRaw(ConfigurationHost2tConstants.PropertyNamePassword, "=", CardTerminalType.HOST2T);

            if (!readValueResult.Exist)
            {
                password = "2020";
                IniFile.SetValue(ConfigurationHost2tConstants.PropertyNamePassword, password, "=", CardTerminalType.HOST2T);
            }
            else
            {
                password = readValueResult.Value;
            }

            return password;
        }

        /// <summary>
        /// Result for calls that got no terminal answer: Success false, an Error result and empty
        /// strings, together with the request's id, amount, time and type. Callers such as
        /// CreateTransactionResultSettle overwrite fields afterwards.
        /// </summary>
        private CardTerminalTransaction CreateEmptyTransaction(string transactionId, int amount, DateTime createdAt, CardTerminalTransaction.TransactionType transactionType, int errorCode, string message)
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
                    TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Error,
                    TruncatedPan = "",
                    Type = transactionType
                };
        }

        private CardTerminalTransaction CreateTransactionResultRefund(RefundResult refundResult)
        {
            return CreateTransactionResultGeneral(refundResult);
        }

        /// <summary>
        /// PinUsed is the only field specific to sales, while refunds use the general mapping
        /// alone.
        /// </summary>
        private CardTerminalTransaction CreateTransactionResultSale(SaleResult saleResult)
        {
            var transactionResult = CreateTransactionResultGeneral(saleResult);
            transactionResult.PinUsed = saleResult.PinFlag;
            return transactionResult;
        }

        /// <summary>
        /// Starts from an empty transaction with id 0 and the current time. The amount comes from
        /// the settle result, and the mapping below sets the final result from the response code.
        /// </summary>
        private CardTerminalTransaction CreateTransactionResultSettle(SettleResult settleResult)
        {
            CardTerminalTransaction transactionResult = CreateEmptyTransaction("0", 0, DateTime.Now,
                                                CardTerminalTransaction.TransactionType.Settle,
                                                0, "");
            transactionResult.TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Succeeded;
            transactionResult.ResponseCode = settleResult.ResponseCode;
            transactionResult.AmountInOre = settleResult.Amount;
            MapToGeneralCodesAndMessages(settleResult.ResponseCode, transactionResult);
            return transactionResult;
        }

        /// <summary>
        /// Copies the terminal's authorization fields into a CardTerminalTransaction and leaves id,
        /// type and client time for ExecuteTransaction to fill. TransactionConditionCode joins
        /// entry, identification and authorization method, so C, P and O give CPO.
        /// </summary>
        private CardTerminalTransaction CreateTransactionResultGeneral(AuthorizationResult result)
        {
            var transaction = new CardTerminalTransaction
                {
                    Provider =
                        string.Format("{0};{1}", "Samport_Host2t",
                                      VersionHelper.GetInstalledVersionNumber(Assembly.GetEntryAssembly())),
                    TerminalType = "T4220",
                    AmountInOre = result.Amount,
                    TimeStamp = DateTime.Now,
                    AccountType = result.AccountType,
                    Bank = result.AcquiringBank,
                    ReferenceNumber = result.AcquirerReference,
                    CardName = result.CardProduct,
                    ExpiryDate = result.ExpiryDate,
                    TruncatedPan = result.Pan,
                    EncryptedPan = result.EncryptedPan,
                    TerminalId = result.TerminalId,
                    Aid = result.Aid,
                    Tsi = result.Tsi,
                    Tvr = result.Tvr,
                    AuthEntity = result.AuthEntity,
                    AuthMethod = result.AuthMethod,
                    BatchNumber = result.BatchNumber,
                    CardEntryMode = result.EntryMode,
                    IdentificationMode = result.IdMethod,
                    TransactionConditionCode =
                        string.Format("{0}{1}{2}", result.EntryMode, result.IdMethod, result.AuthMethod),
                    MerchantId = result.MerchantId,
                    RetrievalReferenceNumber = result.Rrn,
                    SwedbankFlag = result.ProcessCode,
                    AuthorizationIdentificationResponse = result.Auth,
                    SpdhResponseCode = result.SpdhResponseCode,
                    ReceiptNumber = result.ReceiptNumber
                };

            // Sets TransactionResult and ResponseCode, and for X codes also the numeric ErrorCode
            // and its message.
            MapToGeneralCodesAndMessages(result.ResponseCode, transaction);

            return transaction;
        }

        /// <summary>
        /// Compares the upper-cased code, so x6 and X6 both give error code 6, but ResponseCode
        /// keeps the code as received. X5 is tested before the X prefix, so it maps to Cancel
        /// rather than to error 7. The no-connection code sets Error without touching ErrorCode,
        /// and codes that match nothing give Uknown.
        /// </summary>
        private void MapToGeneralCodesAndMessages(string responseCode, CardTerminalTransaction transaction)
        {
            // A null response code throws NullReferenceException here.
            if (responseCode.ToUpper().Equals(_transactionResultApproved))
            {
                transaction.TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Succeeded;
            }
            else if (responseCode.ToUpper().Equals(_cancelledTransactionCode))
            {
                transaction.TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Cancel;
            }
            else if(responseCode.ToUpper().StartsWith(_errorCodePrefix))
            {
                transaction.TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Error;
                switch (responseCode.ToUpper())
                {
                    case "X1":
                        transaction.ErrorCode = 1;
                        transaction.ErrorMessage = "Illegal field/Missing field/Badly formatted field";
                        break;

                    case "X2":
                        transaction.ErrorCode = 2;
                        transaction.ErrorMessage = "Unsupported message type";
                        break;

                    case "X3":
                        transaction.ErrorCode = 3;
                        transaction.ErrorMessage = "Internal error";
                        break;

                    case "X4":
                        transaction.ErrorCode = 4;
                        transaction.ErrorMessage = "Communication error towards authorization host";
                        break;

                    case "X6":
                        transaction.ErrorCode = 6; 
                        transaction.ErrorMessage = "Settlement required";
                        break;

                    // Any other X code, for example X9, maps to 7.
                    default:
                        transaction.ErrorCode = 7;
                        transaction.ErrorMessage = "Unknown";
                        break;
                }
            }
            else if(responseCode.ToUpper().Equals(_timeoutCode))
            {
                transaction.TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Error;
                transaction.ErrorCode = 8;
                transaction.ErrorMessage = "Timeout";
            }
            else if(responseCode.ToUpper().Equals(_noConnectionToSamportServerCode))
            {
                transaction.TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Error;
            }
            else
            {
                transaction.TransactionResult = CardTerminalTransaction.TerminalTransactionResult.Uknown;
            }
            transaction.ResponseCode = responseCode;
        }

        #region Status
        /// <summary>
        /// Built from fields only, without asking the terminal. Readiness is reported as true
        /// whatever the state.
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

        /// <summary>
        /// Returns the base class's event history, which AddEventHistory fills from display
        /// callbacks, transactions, cancels and closes.
        /// </summary>
        public override CardTerminalEventHistory GetEventHistory()
        {
            return new CardTerminalEventHistory
            {
                TextOnScreen = CurrentTextOnTerminalDisplay,
                Status = _noPollingUsed,
                EventHistory = EventHistory
            };
        }
        #endregion

        #region Ui method calls
        /// <summary>
        /// Stops the terminal and clears the singleton, so the next GetSingleton builds a new
        /// provider that reads the port from the file again. A caller still holding this instance
        /// has a provider with a null terminal, which reinits on its next transaction.
        /// </summary>
        public override bool CloseConnection(bool newComPort)
        {
            string info = "Closing connection.";
            AddEventHistory("CloseConnection", info, LogLevel.Info, true);
            if (_cardTerminal != null)
            {
                _cardTerminal.Stop();
            }
            _cardTerminal = null;
            _host2tCardTerminalProvider = null;
            return true;
        }

        /// <summary>
        /// Counts every cancel call, refused ones included, to tell them apart in the logs.
        /// </summary>
        private int cancelCounter;

        /// <summary>
        /// Sends a cancel only while a transaction is marked as running and a terminal exists. The
        /// flag is cleared before the call, so a second cancel in the same transaction returns
        /// false.
        /// </summary>
        public override bool CancelTransaction()
        {
            LogTerminalObjectHash();
            this.cancelCounter++;
            // Init also sets the flag, and leaves no terminal when the port is missing or fails to
            // start, so there is then nothing to cancel.
            if (!_inTransaction || _cardTerminal == null)
            {
                Log.InfoFormat("Cancelled failed since not in transaction. TransactionId {0}", this.cancelCounter.ToString());
                return false;
            }
            _inTransaction = false;
            
            string info = "Cancel transaction.";
            AddEventHistory("CancelTransaction", info, LogLevel.Info, true);

            Log.InfoFormat("Before cancel call to terminal. CancelNumber {0}", this.cancelCounter.ToString());
            _cardTerminal.Cancel();
            Log.InfoFormat("After cancel call to terminal.. CancelNumber {0}", this.cancelCounter.ToString());
            LogTerminalObjectHash();
            return true;
        }

        /// <summary>
        /// new Uri throws for a null or malformed url before either field changes, so the receipt
        /// state stays as it was.
        /// </summary>
        public override void PrintReceipt(string url)
        {
            _receiptUrl = new Uri(url);
            _printReceipt = true;
        }

        /// <summary>
        /// Changes only the flag, so a url set earlier by PrintReceipt stays in place.
        /// </summary>
        public override void SetPrintReceipt(bool printReceipt)
        {
            _printReceipt = printReceipt;
        }

        private void ExecuteCancel()
        {
            _cardTerminal.Cancel();
        }

        public override CardTerminalProviderInfo GetInfo()
        {
            return base.GetInfo();
        }

        public override int GetCurrentSerialPort()
        {
            throw new NotImplementedException();
        }

        public override bool SetBankAuthorizationCode(string bankAuthorizationCode)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
