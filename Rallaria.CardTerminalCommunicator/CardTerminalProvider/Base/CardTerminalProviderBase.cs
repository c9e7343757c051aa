/*
 * Abstract base for card terminal providers: it declares the terminal operations that each
 * concrete provider must implement and supplies shared helpers for identity, logging, event
 * history and a local copy of the terminal's display text. Nothing here assigns the protected id,
 * name and assembly fields, so derived classes set them, and GetInfo and the read-only properties
 * expose them. UpdateLocallyStoredText merges display rows that arrive close together into one
 * running text, while AddEventHistory writes to the log and appends to an in-memory list that is
 * created on first use. The first read of Log also changes the process's current directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Common.Logging;
using Rallaria.CardTerminalCommunicator.Model;
using Rallaria.Encryption;

namespace Rallaria.CardTerminalCommunicator.CardTerminalProvider.Base
{
    public abstract class CardTerminalProviderBase : ICardTerminalProvider
    {
        /// <summary>
        /// If card terminal skip writing several rows for the same information in screen after each other.
        /// Rows within 5 seconds will be combined. Extra empty row if 0.31 seconds has passed.
        /// </summary>
        double _textBufferTimeInSeconds = 5d;
        double _separateRowsInSeconds = 0.31d;
        /// <summary>
        /// Holds the text most recently stored, so a repeat of the same row inside the buffer
        /// window is dropped instead of appended; it starts empty.
        /// </summary>
        private string _lastAddedText = string.Empty;
        /// <summary>
        /// Starts at DateTime.MinValue, so the elapsed time on the first update is huge and the
        /// first text always replaces rather than appends.
        /// </summary>
        private DateTime _lastTextItemInCurrentTextOnTerminalDisplayDateTime;
        /// <summary>
        /// Starts null and is first filled by the replace branch of UpdateLocallyStoredText, which
        /// the first call always takes.
        /// </summary>
        private string _currentTextOnTerminalDisplay;
        protected string _id;
        private ILog _log;
        protected string _providerName;
        protected string _providerAssemblyVersion;
        protected string _providerAssemblyName;
        /// <summary>
        /// Starts as not occurred, with code 0 and the minimum time; nothing in this class reads or
        /// changes it.
        /// </summary>
        protected ErrorItem _errorNeedToReinitTerminal = new ErrorItem { HasOccurred = false, ErrorCode = 0, ErrorTime = DateTime.MinValue };
        /// <summary>
        /// Created on the first read of EventHistory; if the setter stores null, the next read
        /// creates a new empty list.
        /// </summary>
        private List<EventHistoryItem> _eventHistory;

        #region Abstract methods
        public abstract CardTerminalTransaction ExecuteTransaction(string transactionId, int amount, DateTime createdAt,
                                     CardTerminalTransaction.TransactionType transactionType, string hash, string currency);
        public abstract CardTerminalStatus GetStatus();
        public abstract CardTerminalEventHistory GetEventHistory();
        public abstract bool CloseConnection(bool newComPort);
        public abstract bool CancelTransaction();
        public abstract int GetCurrentSerialPort();
        public abstract bool SetBankAuthorizationCode(string bankAuthorizationCode);
        public abstract void PrintReceipt(string url);
        /// <summary>
        /// Sends a message to Bancontakt terminal to turn receipt printing on or off
        /// </summary>
        /// <param name="printReceipt">If true the terminal will print receipts. If false the terminal will not print receipts</param>
        public abstract void SetPrintReceipt(bool printReceipt);
        /// <summary>
        /// Sends a "soft reset" message to the terminal. 
        /// Used after failed transactions to clear internal buffers.
        /// </summary>
        public abstract void ResetTerminal();
        #endregion

        #region Protected properties

        public string Id
        {
            get { return _id; }
        }

        public string ProviderName
        {
            get { return _providerName; }
        }

        public string ProviderAssemblyVersion
        {
            get { return _providerAssemblyVersion; } 
        }

        public string ProviderAssemblyName
        {
            get { return _providerAssemblyName; } 
        }

        protected DateTime LastTextItemInCurrentTextOnTerminalDisplayDateTime
        {
            get { return _lastTextItemInCurrentTextOnTerminalDisplayDateTime; }
            set { _lastTextItemInCurrentTextOnTerminalDisplayDateTime = value; }
        }

        protected string CurrentTextOnTerminalDisplay 
        {
            get { return _currentTextOnTerminalDisplay; }
            set { _currentTextOnTerminalDisplay = value; }
        }

        protected ILog Log
        {
            // On the first access this sets the whole process's current directory to the
            // application base directory before creating the logger, so relative paths resolve
            // from there. The logger is keyed by the runtime type, so each derived provider logs
            // under its own type.
            get
            {
                if (_log == null)
                {
                    //Set current working directory to www catalogue
                    System.IO.Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                    _log = LogManager.GetLogger(GetType());
                }
                return _log;
            }
        }

        protected List<EventHistoryItem> EventHistory
        {
            get
            {
                if (_eventHistory == null)
                {
                    _eventHistory = new List<EventHistoryItem>();
                }

                return _eventHistory;
            }
            set { _eventHistory = value; }
        }

        #endregion

        #region protected methods

        /// <summary>
        /// If more than 5 seconds have passed since the last update, or clearPreviousText is set,
        /// the new text replaces the stored text. Otherwise a different text is appended on a new
        /// line, with an extra blank line if more than 0.31 seconds have passed, and a repeat of
        /// the last text is ignored. Example: "Insert card" at 0 s, "PIN" at 0.2 s gives two
        /// adjacent rows; "PIN" again at 1 s changes nothing; "Approved" at 2 s follows a blank
        /// line; any text at 8 s replaces everything.
        /// </summary>
        protected void UpdateLocallyStoredText(string newText, bool clearPreviousText = false, bool logToFile = true)
        {
            if (logToFile == true)
            {
                Log.DebugFormat("UpdateLocallyStoredText. NewText: {0}",newText);                
            }
            // Local clock time; the same clock stamps every update.
            double secondsSinceLastUpdate = DateTime.Now.Subtract(_lastTextItemInCurrentTextOnTerminalDisplayDateTime).TotalSeconds;
            if (((secondsSinceLastUpdate > _textBufferTimeInSeconds)) || (clearPreviousText == true))
            {
                if (logToFile == true)
                {
                    Log.DebugFormat("UpdateLocallyStoredText clear previous text.");                
                }
                _currentTextOnTerminalDisplay = newText;
                _lastAddedText = newText;
            }
            else
            {
                // The comparison is exact and case-sensitive, so only an identical repeat is
                // skipped.
                if (!newText.Equals(_lastAddedText))
                {
                    if (logToFile == true)
                    {
                        Log.DebugFormat("UpdateLocallyStoredText append to previous text.");
                    }
                    _currentTextOnTerminalDisplay = _currentTextOnTerminalDisplay + System.Environment.NewLine;
                    if ((secondsSinceLastUpdate > _separateRowsInSeconds))
                    {
                        _currentTextOnTerminalDisplay = _currentTextOnTerminalDisplay + System.Environment.NewLine;
                    }
                    _currentTextOnTerminalDisplay = _currentTextOnTerminalDisplay + newText;
                    _lastAddedText = newText;
                }
            }
            // The timestamp moves even when a repeat was skipped, so a stream of repeats keeps the
            // 5-second window open.
            _lastTextItemInCurrentTextOnTerminalDisplayDateTime = DateTime.Now;
        }

        /// <summary>
        /// Returns a new snapshot of the identity fields as they are now; derived classes may
        /// override it.
        /// </summary>
        public virtual CardTerminalProviderInfo GetInfo()
        {
            return new CardTerminalProviderInfo { Id = _id, ProviderName = _providerName, ProviderAssemblyName = _providerAssemblyName, ProviderAssemblyVersion = _providerAssemblyVersion};
        }

        /// <summary>
        /// Sends "eventType. details" to the logger method for the given level when logToFile is
        /// true; a level that no case matches is not logged. The history entry is added in every
        /// case, even when logging is off.
        /// </summary>
        protected void AddEventHistory(string eventType, string details, LogLevel logLevel, bool logToFile = true)
        {
            if (logToFile == true)
            {
                switch (logLevel)
                {
                    case LogLevel.Debug:
                        Log.DebugFormat("{0}. {1}",eventType,details);
                        break;
                    case LogLevel.Error:
                        Log.ErrorFormat("{0}. {1}", eventType, details);
                        break;
                    case LogLevel.Fatal:
                        Log.FatalFormat("{0}. {1}", eventType, details);
                        break;
                    case LogLevel.Info:
                        Log.InfoFormat("{0}. {1}", eventType, details);
                        break;
                    case LogLevel.Trace:
                        Log.TraceFormat("{0}. {1}", eventType, details);
                        break;
                    case LogLevel.Warn:
                        Log.WarnFormat("{0}. {1}", eventType, details);
                        break;
                    default:
                        break;
                }                
            }
            EventHistory.Add(new EventHistoryItem{ eventTime = DateTime.Now, eventType = eventType, details = details});
        }

        /// <summary>
        /// Recomputes the hash from the value and both keys with Hash.GetValidHash and compares it
        /// to the supplied hash by exact, case-sensitive equality; a null hash throws instead of
        /// returning false.
        /// </summary>
        public bool ValidateHash(string valueToHash, string hash, string key1, string key2)
        {
            string resultHash = Hash.GetValidHash(valueToHash, key1, key2);

            return hash.Equals(resultHash);
        }

        /// <summary>
        /// Returns the name and version data of the assembly that defines the given type.
        /// </summary>
        public AssemblyName GetAsssemblyName(Type t)
        {
            return Assembly.GetAssembly(t).GetName();
        }

        #endregion

    }
}
