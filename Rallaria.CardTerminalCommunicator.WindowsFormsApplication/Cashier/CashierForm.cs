/*
 * Shows a card terminal's state in a window that mostly lives in the system tray, talking to a
 * local Windows service through a WCF client. The constructor runs setup in a fixed order: it
 * finds the terminal type and settings file, reads timer settings from the ini file, waits for the
 * service, creates the cross-thread delegates, and then starts two BackgroundWorkers and the
 * update timer. The terminal poller uses those delegates with Invoke to update labels, show or
 * hide the window, switch serial port, close the connection, ask for a bank code and print
 * receipts. When the service stops answering, the terminal poller clears
 * _windowsServiceIsAvailable and exits, and the service poller restarts it once the service is
 * Running again. The timer checks for new versions; an update downloads an updater zip, starts the
 * updater and closes the form. Closing the window hides it to the tray unless _closeApplication is
 * set or Windows is shutting down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.Net;
using System.ServiceModel;
using System.ServiceProcess;
using Common.Logging;
using Rallaria.CardTerminalCommunicator.Constants;
using Rallaria.CardTerminalCommunicator.UpdateHelper;
using Ionic.Zip;
using Rallaria.CardTerminalCommunicator.HardwareHelper;
using Rallaria.CardTerminalCommunicator.Model;
using Rallaria.Encryption;

namespace Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier
{
    public partial class CashierForm : Form
    {
        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Constructors

        /// <summary>
        /// Result of one poll's window decision; Unchanged leaves the window alone so a poll with
        /// no new event does not override what the cashier did with the window.
        /// </summary>
        private enum WindowsVisibility
        {
            Show,
            Hide,
            Unchanged
        }

        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Constructors_Private

        #endregion

        #endregion
        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Private

        #region  Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Delegates

        /// <summary>
        /// Signatures used with Control.Invoke so the polling threads can run these UI methods on
        /// the form's thread.
        /// </summary>
        private delegate void AuthorizationRequiredDelegate();
        private delegate void AutoUpdateSerialPortDelegate();
        private delegate void ButtonEnabledDelegate(bool enabled);
        private delegate void CloseConnectionDelegate(bool newComPort);
        private delegate void LabelValueDelegate(string value);
        private delegate void PrintReceiptDelegate(Uri url);
        private delegate void ShowWindowDelegate(bool show);

        #endregion

        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Fields

        /// <summary>
        /// Used both as the port test time handed to the serial port search and as the factor
        /// turning the ini file's second values into milliseconds, e.g. 5 seconds * 1000 = 5000 ms.
        /// </summary>
        private const int TimespanSerialPortTestAfterOpenInMilliseconds = 1000;
        /// <summary>
        /// Key/value separator used when reading and writing the ini settings, as in "ComPort=3".
        /// </summary>
        private const string BaxiSettingsSeparator = "=";
        /// <summary>
        /// Folder under the executable's directory that is emptied and refilled with the downloaded
        /// updater.
        /// </summary>
        private const string UpdateApplicationDirectoryRelativePath = "UpdaterApplication";
        /// <summary>
        /// Compared with &lt;=, so a failed update is retried while the report counts 0 or 1
        /// attempts and left alone from 2 on.
        /// </summary>
        private const int MaxNumberOfUpdateAttempts = 1;

        /// <summary>
        /// Cleared by AutoUpdateSerialPort during the port search; while false the terminal poll
        /// loop skips the poll body.
        /// </summary>
        private bool _enableTerminalPolling = true;
        /// <summary>
        /// Set false by the terminal poller just before it exits on a service error; the service
        /// poller then restarts terminal polling and sets it back.
        /// </summary>
        private bool _windowsServiceIsAvailable = true;
        /// <summary>
        /// True only until the first timer tick, so the optional update dialog can show on the
        /// first automatic check and not on later ones.
        /// </summary>
        private bool _isFirstAutomaticUpdateCheck = true;

        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Fields_SystemTray

        /// <summary>
        /// Right-click menu of the tray icon, built in SetTrayIcon.
        /// </summary>
        private ContextMenu trayIconContextMenu;
        private MenuItem trayIconMenuItemClose;
        private MenuItem trayIconMenuItemShow;
        private MenuItem trayIconMenuItemMinimize;

        #endregion

        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Fields_PollingDelegates

        /// <summary>
        /// Delegate fields created in SetPollingDelegates before any worker starts, since the
        /// workers Invoke them.
        /// </summary>
        private ShowWindowDelegate _showWindowDelegate;

        private LabelValueDelegate _setLabelWindowsServiceTextDelegate;

        private LabelValueDelegate _setLabelCardTerminalTextDelegate;

        private AutoUpdateSerialPortDelegate _autoUpdateSerialPortDelegate;

        private ButtonEnabledDelegate _setCancelButtonEnabledDelegate;

        private CloseConnectionDelegate _closeConnectionDelegate;

        private AuthorizationRequiredDelegate _authorizationRequiredDelegate;

        private PrintReceiptDelegate _printReceiptDelegate;

        #endregion

        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Fields_Local

        private ILog _log;

        private CtcServiceReference.CardTerminalProviderServiceClient _webServiceClient;

        private ServiceController _windowsServiceController;

        private string _windowsServiceSettingsFilePath;

        /// <summary>
        /// Sleep between terminal status polls, from StatusPollingInSeconds * 1000.
        /// </summary>
        private int _timespanStatusPollingInMilliseconds;

        /// <summary>
        /// Set by CloseApplication so FormClosing lets the close through instead of hiding the
        /// window.
        /// </summary>
        private bool _closeApplication;
        private int _checkForUpdateFirstTimeSecond;
        private int _checkForUpdateEverySecond;
        /// <summary>
        /// Upper bound for the startup wait on the Windows service; default 120 seconds.
        /// </summary>
        private int _secondsToWaitUntilWindowsServiceIsStarted;
        private int _timespanWindowsServicePollingInMilliseconds;
        /// <summary>
        /// True while the bank authorization input box is open, so a poll does not open a second
        /// one.
        /// </summary>
        private bool _requireBankAuthorizationCodePopupIsShown;
        /// <summary>
        /// Guards the update check against re-entry; a modal MessageBox pumps messages, so the
        /// timer can tick again while a dialog from an earlier check is still open.
        /// </summary>
        private bool _updateIsActive;
        private CardTerminalType _cardTerminalType;
        private bool _logToFile;
        private string _providerTypeName;

        #endregion

        #endregion

        #endregion

        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Properties

        /// <summary>
        /// AppSettings key for the version XML URL read by AutomaticApplicationUpdate.
        /// </summary>
        public string ConfigurationPropertyNameVersionXmlUrl
        {
            get
            {
                return "VersionXmlUrl";
            }
        }

        /// <summary>
        /// AppSettings key for the URL the updater zip is downloaded from.
        /// </summary>
        public string ConfigurationPropertyNameUpdaterUrl
        {
            get
            {
                return "UpdaterUrl";
            }
        }

        /// <summary>
        /// AppSettings key for the updater zip's file name, which is used both as download name and
        /// as the file opened after download.
        /// </summary>
        public string ConfigurationPropertyNameUpdaterFileName
        {
            get
            {
                return "UpdaterFileName";
            }
        }

        #endregion

        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Methods

        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Methods_Constructors



        #endregion

        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Methods_Constructors_Public

        /// <summary>
        /// Steps depend on earlier ones: InitWindowsService creates the ServiceController,
        /// GetTimerSettings supplies the wait time, and both are needed by
        /// WaitUntilWindowsServiceIsStarted; SetPollingDelegates must precede the two worker
        /// starts.
        /// </summary>
        public CashierForm()
        {
            InitLog();

            _log.Info("Init windows forms application. START.");

            InitializeComponent();

            // Also sets _cardTerminalType as a side effect, which GetCurrentPortSetting and the
            // settle command later rely on.
            InitWindowsService();

            GetTimerSettings();

            // Blocks the constructor for up to the configured seconds before the form is shown; on
            // timeout it warns and carries on.
            WaitUntilWindowsServiceIsStarted();

            SetPollingDelegates();

            // Enables the update timer here, but its ticks only arrive once the message loop runs,
            // and SetAutomaticUpdateTimer sets the first interval before that.
            InitWindowsServicePolling();

            InitCardTerminalWebService();

            SetTrayIcon();

            SetLabelCurrentPort();

            UpdateLocalIntranetSettings();

            SetBackgroundWorkerCardTerminalPolling();

            SetAutomaticUpdateTimer();

            UpdateTopMost();

            MinimizeWindow();

            CenterToScreen();

            // Read after the terminal poller has started, so until this line runs the poller sees
            // false and writes no minute log; any value other than 1 turns file logging off.
            _logToFile = (Convert.ToInt32(GetValueFromFile("RallariaLogMode", "0")) == 1);

            _log.Info("Init windows forms application. FINISHED.");
        }
        /// <summary>
        /// Each setting missing from the ini file is written there with its default; with defaults
        /// the status poll is 1 * 1000 = 1000 ms and the service poll 5 * 1000 = 5000 ms.
        /// Convert.ToInt32 throws on a non-numeric value, which then leaves the constructor.
        /// </summary>
        private void GetTimerSettings()
        {
            _timespanStatusPollingInMilliseconds = Convert.ToInt32(GetValueFromFile("StatusPollingInSeconds", "1")) * TimespanSerialPortTestAfterOpenInMilliseconds;
            _checkForUpdateEverySecond = Convert.ToInt32(GetValueFromFile("CheckForUpdateEverySecond", "3600"));
            _checkForUpdateFirstTimeSecond = Convert.ToInt32(GetValueFromFile("CheckForUpdateFirstTimeSecond", "30"));
            _secondsToWaitUntilWindowsServiceIsStarted = Convert.ToInt32(GetValueFromFile("SecondsToWaitUntilWindowsServiceIsStarted", "120"));
            _timespanWindowsServicePollingInMilliseconds = Convert.ToInt32(GetValueFromFile("WindowsServicePollingInSeconds", "5")) * TimespanSerialPortTestAfterOpenInMilliseconds;
        }
        /// <summary>
        /// Failures are only logged, so the form still starts when the registry cannot be changed.
        /// </summary>
        private void UpdateLocalIntranetSettings()
        {
            try
            {
                _log.Info("Updating local intranet zone settings.");

                UpdateHelper.RegistryHelper.UpdateLocalIntranetZoneRegistry();

                _log.Info("Updae of local intranet zone settings was successful.");
            }
            catch (Exception error)
            {
                _log.ErrorFormat("Failed to update local intranet settings. Error: {0}", error.ToString());
            }
        }
        /// <summary>
        /// Picks the appSettings key for the terminal type and keeps its value as _providerTypeName
        /// for the settings dialog; the settings file path and the service controller are stored
        /// for later use.
        /// </summary>
        private void InitWindowsService()
        {
            _log.Info("InitWindowsService");

            // This call sets _cardTerminalType, which the switch below reads; any type other than
            // HOST2T or CONNECT2T throws and stops the constructor.
            string currentDirectoryPath = GetFullPathToIniFile();
            string serviceSettingKey;

            switch (_cardTerminalType)
            {
                case CardTerminalType.HOST2T:
                    serviceSettingKey = "WindowsServiceSettingsFileNameHost2t";
                    break;
                case CardTerminalType.CONNECT2T:
                    serviceSettingKey = "WindowsServiceSettingsFileNameCONNECT2T";
                    break;
                default:
                    throw new Exception("Could not set serviceSettingKey.");
            }

            string serviceSettingValue = System.Configuration.ConfigurationManager.AppSettings[serviceSettingKey];

            _log.InfoFormat("Current directory path: {0}", currentDirectoryPath);
            _log.InfoFormat("Service setting fileName: {0}", serviceSettingValue);

            _windowsServiceSettingsFilePath = GetFullPathToIniFile();
            _providerTypeName = serviceSettingValue;
            _windowsServiceController = new ServiceController(WindowsServiceConstants.WindowsServiceName);
        }

        /// <summary>
        /// Builds "&lt;executable directory&gt;\&lt;settings file name&gt;", where the file name
        /// comes from appSettings keyed by the terminal type that Terminal.GetTerminalProviderType
        /// detects in that directory; anything but HOST2T uses the CONNECT2T key.
        /// </summary>
        private string GetFullPathToIniFile()
        {
            string directoryPath = Path.GetDirectoryName(Assembly.GetAssembly(GetType()).Location);

            string serviceSettingKey = "WindowsServiceSettingsFileNameCONNECT2T";

            _cardTerminalType = Terminal.GetTerminalProviderType(directoryPath);

            if (_cardTerminalType == CardTerminalType.HOST2T)
            {
                serviceSettingKey = "WindowsServiceSettingsFileNameHost2t";
            }

            string serviceSettingValue = System.Configuration.ConfigurationManager.AppSettings[serviceSettingKey];

            directoryPath = string.Format(@"{0}\{1}", directoryPath, serviceSettingValue);

            return directoryPath;
        }

        /// <summary>
        /// Only ServiceProcess.TimeoutException is caught; any other exception from the controller
        /// leaves the constructor.
        /// </summary>
        private void WaitUntilWindowsServiceIsStarted()
        {
            TimeSpan timeout = new TimeSpan(0, 0, _secondsToWaitUntilWindowsServiceIsStarted);

            //check if Windows service is started
            try
            {
                _log.InfoFormat("Checking Windows service.");

                _windowsServiceController.WaitForStatus(ServiceControllerStatus.Running, timeout);

                _log.InfoFormat("Windows service is up and running. Application start proceeding.");
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                _log.ErrorFormat("Windows service is not started");

                ShowWindow(true);

                MessageBox.Show
                    (
                         this,
                         Resource.WindowsServiceUnavailableText,
                         Resource.WindowsServiceUnavailableCaption,
                         MessageBoxButtons.OK,
                         MessageBoxIcon.Warning
                    );

            }
        }

        /// <summary>
        /// Passing true clears the report's Executed flag, so the success message shows only on the
        /// first start after an update.
        /// </summary>
        private void FirstExecutionAfterUpdate()
        {
            _log.Info("FirstExecutionAfterUpdate");

            if (ApplicationHasBeenUpdatedSinceLastStart(true))
            {
                ShowWindow(true);

                MessageBox.Show
                    (
                        this,
                        Resource.UpdateSuccessfulText
                    );
            }
        }

        /// <summary>
        /// First interval only, e.g. 30 seconds -&gt; 30000 ms; the first tick switches to the
        /// regular interval.
        /// </summary>
        private void SetAutomaticUpdateTimer()
        {
            _log.Info("SetAutomaticUpdateTimer");

            timerAutomaticUpdate.Interval = (_checkForUpdateFirstTimeSecond * TimespanSerialPortTestAfterOpenInMilliseconds);
        }

        /// <summary>
        /// Both steps read the update report; UpdateIfFailed can start the updater and close the
        /// form from here.
        /// </summary>
        private void CashierForm_Load(object sender, EventArgs e)
        {
            try
            {
                FirstExecutionAfterUpdate();
                UpdateIfFailed();
            }
            catch (EndpointNotFoundException)
            {
                ShowWindow(true);
                MessageBox.Show(this, Resource.TerminalNotAvailable);
            }
            catch (Exception error)
            {
                ShowWindow(true);
                MessageBox.Show(this, error.ToString());
            }
        }

        /// <summary>
        /// A missing report file or folder means no update has run. A report asking for a retry
        /// starts the updater again while NumberOfAttempts is at most MaxNumberOfUpdateAttempts: 1
        /// retries, 2 is only logged.
        /// </summary>
        private void UpdateIfFailed()
        {
            _log.Info("Checking if earlier update was successful.");

            UpdateReport report;

            try
            {
                report = ReportHelper.ReadXml<UpdateReport>(UpdateConstants.XmlReportPath);
            }
            catch (DirectoryNotFoundException)
            {
                _log.Info("No earlier update was found.");
                return;
            }
            catch (FileNotFoundException)
            {
                _log.Info("No earlier update was found.");
                return;
            }

            if (!report.TryAgain)
            {
                _log.Info("Earlier update was successful.");
                return;
            }

            _log.InfoFormat("Earlier update failed. Attempt: {0}", report.NumberOfAttempts.ToString());

            if (report.NumberOfAttempts <= MaxNumberOfUpdateAttempts)
            {

                _log.Info("Retry to do an update. Wish me better luck.");

                // false keeps the existing report instead of resetting it, so the attempt count
                // read above is not cleared.
                UpdateApplication(false);
            }
            else
            {
                _log.InfoFormat("Number of update attempts ({0}) exceeds limit ({1}). ", report.NumberOfAttempts.ToString(), MaxNumberOfUpdateAttempts.ToString());
            }
        }

        private void SetLabelStatus(string message)
        {
            labelStatus.Text = message;
        }

        #endregion

        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Methods_Constructors_Private

        /// <summary>
        /// Wraps the UI methods that the worker threads call through Invoke; before this runs the
        /// fields are null and Invoke would fail.
        /// </summary>
        private void SetPollingDelegates()
        {
            _log.Info("SetPollingDelegates");

            _autoUpdateSerialPortDelegate = new AutoUpdateSerialPortDelegate(AutoUpdateSerialPort);

            _authorizationRequiredDelegate = new AuthorizationRequiredDelegate(RequireBankAuthorizationCode);

            _setLabelCardTerminalTextDelegate = new LabelValueDelegate(SetLabelCardTerminalText);

            _setLabelWindowsServiceTextDelegate = new LabelValueDelegate(SetLabelWindowsServiceText);

            _showWindowDelegate = new ShowWindowDelegate(ShowWindow);

            _setCancelButtonEnabledDelegate = new ButtonEnabledDelegate(SetCancelButtonEnabled);

            _closeConnectionDelegate = new CloseConnectionDelegate(CloseConnection);

            _printReceiptDelegate = new PrintReceiptDelegate(PrintReceipt);
        }

        private void InitLog()
        {
            _log = LogManager.GetLogger(GetType());

            _log.Info("Windows Application started");
        }

        /// <summary>
        /// The service poller loops for the life of the process; it checks the service status and
        /// restarts terminal polling when needed.
        /// </summary>
        private void InitWindowsServicePolling()
        {
            _log.Info("InitWindowsServicePolling");

            timerAutomaticUpdate.Enabled = true;

            backgroundWorkerServicePolling.RunWorkerAsync();
        }

        /// <summary>
        /// Only checks that the ComPort key exists in the terminal's settings file and shows a
        /// message when it does not; no label is written here.
        /// </summary>
        private void SetLabelCurrentPort()
        {
            _log.Info("SetLabelCurrentPort");

            if (!GetCurrentPortSetting().Exist)
            {
                ShowWindow(true);

                MessageBox.Show(this, Resource.ReadSettingNotFound);
            }
        }

        private void InitCardTerminalWebService()
        {
            _log.Info("InitCardTerminalWebService");

            _webServiceClient = new CtcServiceReference.CardTerminalProviderServiceClient();
        }

        /// <summary>
        /// Also passed to SettingsForm so a changed AlwaysOnTop setting applies at once.
        /// </summary>
        private void UpdateTopMost()
        {
            _log.Info("UpdateTopMost");

            TopMost = Properties.Settings.Default.AlwaysOnTop;
        }

        /// <summary>
        /// Reads ComPort with "=" as separator from the settings file of the detected terminal
        /// type; Exist tells whether the key was found.
        /// </summary>
        private ReadSettingReply GetCurrentPortSetting()
        {
            return IniFile.GetValueRaw("ComPort", "=", _cardTerminalType);
        }

        private void SetCancelButtonEnabled(bool enabled)
        {
            buttonCancel.Enabled = enabled;

        }

        /// <summary>
        /// The same call is made from Close, the tray Minimize item and FormClosing, so hiding the
        /// window also cancels a running transaction.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            CancelTransaction();
        }

        /// <summary>
        /// ShowWindow(false) hides the window only when MinimizeAfterTransaction is set.
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            CancelTransaction();
            ShowWindow(false);
        }

        /// <summary>
        /// Service faults are shown in the status label instead of thrown; exceptions other than
        /// CommunicationException and its subtypes still propagate.
        /// </summary>
        private void CancelTransaction()
        {
            try
            {
                _webServiceClient.CancelTransaction();
            }
            catch (EndpointNotFoundException)
            {
                SetLabelStatus(Resource.TerminalNotAvailable);
            }
            catch (CommunicationException)
            {
                SetLabelStatus(Resource.TerminalNotAvailable);
            }
        }

        /// <summary>
        /// newComPort is passed through to the service; AutoUpdateSerialPort passes true before a
        /// port search and the poll loop passes false for connection errors.
        /// </summary>
        private void CloseConnection(bool newComPort)
        {
            try
            {
                _webServiceClient.CloseConnection(newComPort);
            }
            catch (EndpointNotFoundException)
            {
                SetLabelStatus(Resource.TerminalNotAvailable);
            }
            catch (CommunicationException)
            {
                SetLabelStatus(Resource.TerminalNotAvailable);
            }
        }

        /// <summary>
        /// Returns null when the service endpoint is missing, after writing the unavailable text to
        /// the status label; the settings dialog calls this through a delegate.
        /// </summary>
        private DataContract.GetCardTerminalEventHistoryResponse GetCardTerminalEventHistory()
        {
            DataContract.GetCardTerminalEventHistoryResponse response = null;

            try
            {
                response = _webServiceClient.GetCardTerminalEventHistory();
            }
            catch (EndpointNotFoundException)
            {
                Invoke(_setLabelCardTerminalTextDelegate, Resource.TerminalNotAvailable);
            }

            return response;
        }

        private void SetBackgroundWorkerCardTerminalPolling()
        {
            _log.Info("SetBackgroundWorkderCardTerminalPolling");

            backgroundWorkerCardTerminalPolling.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread, so every UI change goes through Invoke. status holds the last
        /// text shown, so the label is written only when the terminal text changes.
        /// </summary>
        private void backgroundWorkerCardTerminalPolling_DoWork(object sender, DoWorkEventArgs e)
        {
            var status = string.Empty;
            // A transaction or local mode event later than the previous poll's start is new.
            var previousPoll = DateTime.Now;

            while (true) // the loop is left when the service does not respond
            {
                // Cancellation is only checked while polling is enabled.
                if (_enableTerminalPolling)
                {
                    if (backgroundWorkerCardTerminalPolling.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    DataContract.GetCardTerminalStatusResponse response;
                    var pollStart = DateTime.Now;

                    try
                    {
                        // An unreachable endpoint ends this worker after showing the window; other
                        // communication errors end it without showing it. In both cases the
                        // service poller restarts it.
                        response = _webServiceClient.GetCardTerminalStatus();
                    }
                    catch (EndpointNotFoundException)
                    {
                        if (labelStatus.InvokeRequired)
                        {
                            labelStatus.Invoke(_setLabelCardTerminalTextDelegate, Resource.TerminalNotAvailable);
                        }
                        else
                        {
                            SetLabelStatus(Resource.TerminalNotAvailable);
                        }

                        if (this.InvokeRequired)
                        {
                            Invoke(_showWindowDelegate, true);
                        }
                        else
                        {
                            ShowWindow(true);
                        }

                        _windowsServiceIsAvailable = false;

                        break;
                    }
                    catch (CommunicationException)
                    {
                        if (labelStatus.InvokeRequired)
                        {
                            labelStatus.Invoke(_setLabelCardTerminalTextDelegate, Resource.TerminalNotAvailable);
                        }
                        else
                        {
                            SetLabelStatus(Resource.TerminalNotAvailable);
                        }

                        _windowsServiceIsAvailable = false;

                        break;
                    }

                    //Determine window visibility

                    WindowsVisibility windowsVisibility = WindowsVisibility.Unchanged;

                    //Window should be showed if there has been a new transaction since last check
                    if (response.LastNewTransaction >= response.LastOnLocalModeEvent)
                    {
                        // The later of the last transaction and the last local mode event decides;
                        // it counts only when it is later than the previous poll's start. With the
                        // previous poll at 10:00:00, a transaction at 10:00:01 and local mode at
                        // 09:59:00 give Show, unless the terminal error is 2011, 7101, 7103 or
                        // 7104, which are handled further down. Equal times take this branch.
                        if (response.LastNewTransaction > previousPoll)
                        {
                            if (response.ErrorOccurrence.ErrorCode != 2011 && response.ErrorOccurrence.ErrorCode != 7101 && response.ErrorOccurrence.ErrorCode != 7103 && response.ErrorOccurrence.ErrorCode != 7104)
                            {
                                _log.Info("New transaction. Show window.");
                                windowsVisibility = WindowsVisibility.Show;
                            }
                            else
                            {
                                _log.InfoFormat("New transaction. Do not show window since error code {0}.", response.ErrorOccurrence.ErrorCode.ToString());
                            }
                        }
                    }

                    //Window should be hidden if there has been a new OnLocalMode event since last check
                    if (response.LastNewTransaction < response.LastOnLocalModeEvent)
                    {
                        // With local mode at 10:00:02 after a transaction at 10:00:01, both past
                        // the previous poll, the result is Hide.
                        if (response.LastOnLocalModeEvent > previousPoll)
                        {
                            _log.Info("New OnLocalMode. Hide window.");
                            windowsVisibility = WindowsVisibility.Hide;
                        }
                    }

                    if (windowsVisibility != WindowsVisibility.Unchanged)
                    {
                        this._log.InfoFormat("Show window : {0}, LastNewTransaction: {1}, LastOnLocalModeEvent: {2}, Later than previous poll: {3} ", windowsVisibility.ToString(), response.LastNewTransaction.ToString(), response.LastOnLocalModeEvent.ToString(), previousPoll.ToString());

                        if (this.InvokeRequired)
                        {
                            // Hide goes through MinimizeWindow, so it only hides when
                            // MinimizeAfterTransaction is set.
                            Invoke(_showWindowDelegate, windowsVisibility == WindowsVisibility.Show);
                        }
                        else
                        {
                            ShowWindow(windowsVisibility == WindowsVisibility.Show);
                        }
                    }
                    // Uses the start of this poll, so an event stamped while the call was in
                    // flight is still later than the next poll's threshold.
                    previousPoll = pollStart;

                    // InvokeRequired is true on this worker thread; Invoke waits for the input box
                    // to close, so polling pauses until the cashier answers.
                    if (response.BankAuthorizationCodeRequired && !_requireBankAuthorizationCodePopupIsShown && this.InvokeRequired)
                    {
                        Invoke(_authorizationRequiredDelegate);
                    }

                    //Is the card terminal status the same? If yes, do nothing. If not, update.

                    if (response.TextOnScreen != status)
                    {
                        if (labelStatus.InvokeRequired)
                        {
                            labelStatus.Invoke(_setLabelCardTerminalTextDelegate, response.TextOnScreen);
                        }
                        else
                        {
                            SetLabelStatus(response.TextOnScreen);
                        }

                        status = response.TextOnScreen;
                    }

                    //Write a minute by minute indication that the polling is active
                    if (DateTime.Now.Second == 0 && _logToFile)
                    {
                        _log.Info("polling is active");
                    }

                    #region ErrorHandling

                    //handle errors in local mode 

                    //errors that indicate faulty communication due to wrong port
                    if (response.ErrorOccurrence.HasOccurred)
                    {
                        // The error code cases below are independent ifs; other codes are only
                        // logged here.
                        _log.Info("response.ErrorOccurrence is true");

                        // Code 2011: the port search runs on the UI thread through Invoke and
                        // turns polling off while it runs; this thread waits for it, then asks to
                        // hide the window.
                        if (response.ErrorOccurrence.ErrorCode == 2011)
                        {
                            _log.Info("ErrorCode 2011. The terminal does not exist on current port. New port needs to be found and terminal reinitialized (without dispose).");

                            if (this.InvokeRequired)
                            {
                                // need to wrap these in if/else block because access to buttons
                                Invoke(_autoUpdateSerialPortDelegate);
                            }
                            else
                            {
                                AutoUpdateSerialPort();
                            }

                            _log.Info("Autoupdate has been called.");

                            if (this.InvokeRequired)
                            {
                                Invoke(_showWindowDelegate, false);
                            } else {
                                ShowWindow(false);
                            }
                        }

                        //errors that indicate faulty connection - emergency - close connection, dispose and init information.
                        if (response.ErrorOccurrence.ErrorCode == 7101 || response.ErrorOccurrence.ErrorCode == 7103)
                        {
                            // Codes 7101 and 7103 close the connection on the current port without
                            // searching for a new one.
                            _log.Info("Error in terminal connection. The terminal is on current port but need to be disposed and reinitialized.");
                            if (this.InvokeRequired)
                            {
                                Invoke(_closeConnectionDelegate, false);
                            }
                            else
                            {
                                CloseConnection(false);
                            }
                        }
                    }
                    #endregion

                    #region customer receipt

                    //print customer receipt

                    if (response.PrintReceipt)
                    {
                        // PrintReceipt runs on the UI thread because it creates a WebBrowser
                        // control, which needs the form's thread.
                        Uri receiptUrl = response.ReceiptUrl;

                        if (receiptUrl != null)
                        {
                            if (this.InvokeRequired)
                            {
                                Invoke(_printReceiptDelegate, receiptUrl);
                            }
                            else
                            {
                                PrintReceipt(receiptUrl);
                            }
                        }
                    }

                    #endregion

                    #region enable cancel button
                    // cross-thread issue
                    if (buttonCancel.InvokeRequired)
                    {
                        // The Cancel button follows the terminal's TerminalIsReadyForTransaction
                        // flag on every poll.
                        buttonCancel.Invoke(_setCancelButtonEnabledDelegate, response.TerminalIsReadyForTransaction);
                    }
                    else
                    {
                        buttonCancel.Enabled = response.TerminalIsReadyForTransaction;
                    }
                    #endregion

                    // Default 1000 ms between polls.
                    Thread.Sleep(_timespanStatusPollingInMilliseconds);

                }
            }
        }

        private void SetLabelCardTerminalText(string value)
        {
            SetLabelStatus(value);
        }

        private void SetLabelWindowsServiceText(string value)
        {
            labelWindowsServiceStatus.Text = value;
        }

        /// <summary>
        /// Starts the service only from Stopped or Paused, then waits with no timeout until it
        /// reports Running; called from the settings dialog.
        /// </summary>
        private void StartWindowsService()
        {
            if (_windowsServiceController.Status == ServiceControllerStatus.Stopped || _windowsServiceController.Status == ServiceControllerStatus.Paused)
            {
                _windowsServiceController.Start();
            }

            _windowsServiceController.WaitForStatus(ServiceControllerStatus.Running);

            SetServiceControls();
        }

        /// <summary>
        /// Mirrors StartWindowsService: stops only a running service and waits without timeout for
        /// Stopped.
        /// </summary>
        private void StopWindowsService()
        {
            if (_windowsServiceController.Status == ServiceControllerStatus.Running)
            {
                _windowsServiceController.Stop();
            }

            _windowsServiceController.WaitForStatus(ServiceControllerStatus.Stopped);

            SetServiceControls();
        }

        /// <summary>
        /// Refresh reloads the status from the system. The label is written only when called off
        /// the UI thread, so calls from the settings dialog leave it to the service poller's next
        /// round.
        /// </summary>
        private void SetServiceControls()
        {
            _windowsServiceController.Refresh();

            // cross-thread issue
            if (labelWindowsServiceStatus.InvokeRequired)
            {
                labelWindowsServiceStatus.Invoke(_setLabelWindowsServiceTextDelegate, _windowsServiceController.Status.ToString());
            }
        }

        /// <summary>
        /// Runs until the process ends. Once terminal polling has stopped on a service error and
        /// the service reports Running, it starts the terminal worker again and writes the
        /// available text. The pause defaults to 5000 ms.
        /// </summary>
        private void backgroundWorkerWindowsServicePolling_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                SetServiceControls();

                if (!_windowsServiceIsAvailable && _windowsServiceController.Status == ServiceControllerStatus.Running)
                {
                    backgroundWorkerCardTerminalPolling.RunWorkerAsync();

                    labelStatus.Invoke(_setLabelCardTerminalTextDelegate, Resource.TerminalAvailable);
                    _windowsServiceIsAvailable = _windowsServiceController.Status == ServiceControllerStatus.Running;
                }

                Thread.Sleep(_timespanWindowsServicePollingInMilliseconds);
            }
        }

        /// <summary>
        /// Runs on the UI thread through Invoke. The input box starts with a default from the
        /// resources; Cancel sends nothing, otherwise whatever was typed is sent to the service.
        /// </summary>
        private void RequireBankAuthorizationCode()
        {
            _requireBankAuthorizationCodePopupIsShown = true;
            string value = Resource.ImputBoxBankAuthorizationCodeDefaultValue;

            DialogResult result = InputBox(Resource.ImputBoxBankAuthorizationCodeTitle, Resource.ImputBoxBankAuthorizationCodeText,
                                           ref value);
            _requireBankAuthorizationCodePopupIsShown = false;

            if (result == DialogResult.Cancel)
            {
                return;
            }

            _webServiceClient.SetBankAuthorizationCode(value);
        }

        /// <summary>
        /// true always hides; false hides only when MinimizeAfterTransaction is set. Hide keeps the
        /// tray icon, from which the window can be shown again.
        /// </summary>
        private void MinimizeWindow(bool overrideMinimizeSetting)
        {
            if (overrideMinimizeSetting)
            {
                Hide();
            }
            else
            {
                if (Properties.Settings.Default.MinimizeAfterTransaction)
                {
                    Hide();
                }
            }
        }

        private void MinimizeWindow()
        {
            MinimizeWindow(false);
        }

        #endregion

        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Methods_Events

        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Methods_Events_SystemTray

        /// <summary>
        /// Menu order is Show, Minimize, Close; Close ends the application, while closing the
        /// window itself only hides it.
        /// </summary>
        private void SetTrayIcon()
        {
            _log.Info("SetTrayIcon");

            components = new System.ComponentModel.Container();

            this.trayIconContextMenu = new ContextMenu();
            trayIconMenuItemClose = new MenuItem
            {
                Text = Resource.TrayIconClose
            };
            trayIconMenuItemClose.Click += menuItemClose_Click;

            trayIconMenuItemShow = new MenuItem
            {
                Text = Resource.TrayIconShow
            };
            trayIconMenuItemShow.Click += menuItemShow_Click;

            trayIconMenuItemMinimize = new MenuItem
            {
                Text = Resource.TrayIconMinimize
            };
            trayIconMenuItemMinimize.Click += menuItemMinimize_Click;

            trayIconContextMenu.MenuItems.AddRange
            (
                new[]
                {
                    trayIconMenuItemShow,
                    trayIconMenuItemMinimize,
                    trayIconMenuItemClose
                }
            );

            notifyIcon.ContextMenu = trayIconContextMenu;
        }
        private void notifyIcon_DoubleClick(object sender, MouseEventArgs e)
        {
            ShowWindow(true);
        }
        private void notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            // The right button opens the tray menu; Mono reports its click after the menu closes,
            // where showing the window would undo Minimera.
            if (e.Button != MouseButtons.Right)
            {
                ShowWindow(true);
            }
        }
        private void menuItemShow_Click(object Sender, EventArgs e)
        {
            ShowWindow(true);
        }
        /// <summary>
        /// Hides regardless of MinimizeAfterTransaction, after cancelling any running transaction.
        /// </summary>
        private void menuItemMinimize_Click(object Sender, EventArgs e)
        {
            CancelTransaction();

            this.Hide();
        }
        private void menuItemClose_Click(object Sender, EventArgs e)
        {
            CloseApplication(false);
        }
        /// <summary>
        /// The designer starts the form Minimized, so the state is set to Normal before Show;
        /// Activate brings it in front. false goes to MinimizeWindow(false), which may leave the
        /// window visible.
        /// </summary>
        private void ShowWindow(bool show)
        {
            if (show)
            {
                WindowState = FormWindowState.Normal;
                CenterToScreen();
                Show();
                Activate();

            }
            else
            {
                MinimizeWindow();
            }
        }
        /// <summary>
        /// A transaction is cancelled on every close attempt, also when the close only hides the
        /// window.
        /// </summary>
        private void CashierForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            CancelTransaction();

            if (_closeApplication || e.CloseReason == CloseReason.WindowsShutDown)
            {
                _log.Info("Application closed.");
                notifyIcon.Visible = false;
            }
            else
            {
                // Any other close, such as the title bar X, is cancelled and the window is hidden
                // to the tray.
                notifyIcon.Visible = true;
                e.Cancel = true;
                MinimizeWindow(true);
            }
        }
        /// <summary>
        /// The flag is set before Close so FormClosing does not turn this close into a hide; the
        /// relaunch runs after Close returns.
        /// </summary>
        private void CloseApplication(bool restartAsAdmin)
        {
            _closeApplication = true;
            Close();

            if (restartAsAdmin)
            {
                Common.ExecuteAsAdmin(Application.ExecutablePath);
            }
        }

        #endregion

        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Methods_Events_Menu

        private void toolStripMenuItemClose_Click(object sender, EventArgs e)
        {
            CloseApplication(false);
        }
        /// <summary>
        /// Hides always, unlike the Close button, which respects MinimizeAfterTransaction.
        /// </summary>
        private void toolStripMenuItemMinimize_Click(object sender, EventArgs e)
        {
            MinimizeWindow(true);
        }
        private void toolStripMenuItemSettings_Click(object sender, EventArgs e)
        {
            OpenSettingsDialog();
        }

        private void CheckForUpdateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ManuallyTriggeredCheckForNewVersion();
        }

        /// <summary>
        /// The confirmation warns that the terminal connection will be shut down and the computer
        /// restarted.
        /// </summary>
        private void resetApplicationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Det här kommer att stänga ned kopplingen till terminalen och starta om datorn. Vill du fortsätta?", "Omstart", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                ResetApplication();
            }
        }

        /// <summary>
        /// Any failure, including the reset call, is logged and shown; the restart command runs
        /// only after a second confirmation.
        /// </summary>
        private void ResetApplication()
        {
            try
            {
                labelStatus.Text = "Återställer terminalen. Detta kan ta några minuter. Det går inte att avbryta återställningen.";

                //Update the screen
                Application.DoEvents(); 

                // DoEvents above lets the label repaint before this call blocks the UI thread.
                _webServiceClient.ResetTerminal();

                if (MessageBox.Show("Datorn kommer nu att startas om. Vill du fortsätta?", "Omstart", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                {
                    // shutdown /r restarts Windows.
                    Process.Start("ShutDown", "/r");
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Terminalen kunde inte hittas. Exception: {0}", ex.ToString());
                MessageBox.Show("Terminalkopplingen kunde inte återställas. Kontrollera att terminalen är inkopplad.", "Terminalen ej tillgänlig", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #endregion

        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Methods_Events_Helpers_AutomaticApplicationUpdate
        /// <summary>
        /// Mandatory or forced changes update at once for admins; non-admins may restart as admin.
        /// An optional update past LastUpdateDate is offered the same way; before that date it is
        /// offered only when showOptionalUpdateDialog is set and the user is admin. _updateIsActive
        /// is cleared before each dialog that may close the app and at the end.
        /// </summary>
        private void AutomaticApplicationUpdate(bool showOptionalUpdateDialog)
        {
            if (_updateIsActive)
            {
                return;
            }

            // Asked before the check is marked active, so a service that does not answer leaves no
            // check marked active for good.
            string providerName = _webServiceClient.GetCardTerminalProviderInfo().ProviderName;
            // Marked active only after the call above succeeds.
            _updateIsActive = true;

            bool startUpdate = false;

            // Obtain info about new version
            Uri url = new Uri(System.Configuration.ConfigurationManager.AppSettings[ConfigurationPropertyNameVersionXmlUrl]);

            // Without internet the check writes the NoInternet text and returns without updating.
            ApplicationVersion versionInfo;

            try
            {
                versionInfo = VersionHelper.GetApplicationVersionFromXml(url);
            }
            catch (WebException)
            {
                Invoke(_setLabelCardTerminalTextDelegate, Resource.NoInternet);
                _updateIsActive = false;
                return;
            }

            if (ThereIsAMandatoryUpdateFor(versionInfo, providerName) || ThereIsAForcedVersionChangeFor(versionInfo, providerName))
            {
                if (!Common.UserIsAdmin())
                {
                    ShowWindow(true);

                    _updateIsActive = false;

                    if (MessageBox.Show(this, Resource.UpdateMandatoryNotAdminText, Resource.UpdateMandatoryCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        CloseApplication(true);
                    }

                    return;
                }

                ShowWindow(true);

                MessageBox.Show(this, Resource.UpdateMandatoryText, Resource.UpdateMandatoryCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                startUpdate = true;

            }
            else if (ThereIsAnOptionalUpdateFor(versionInfo, providerName))
            {
                if (DateTime.Now > versionInfo.LastUpdateDate) // Update is mandatory but user might delay it
                {
                    if (!Common.UserIsAdmin())
                    {
                        ShowWindow(true);

                        _updateIsActive = false;

                        if (MessageBox.Show(this, Resource.UpdateOptionalNotAdminText, Resource.UpdateOptionalCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            CloseApplication(true);
                        }

                        return;
                    }

                    startUpdate = NotifyUserOfOptionalUpdate();
                }
                else if (showOptionalUpdateDialog)
                {
                    if (Common.UserIsAdmin())
                    {
                        startUpdate = NotifyUserOfOptionalUpdate();
                    }

                }
            }

            if (startUpdate)
            {
                UpdateApplication(true);
            }

            _updateIsActive = false;
        }
        private bool NotifyUserOfOptionalUpdate()
        {
            ShowWindow(true);

            return MessageBox.Show(this, Resource.UpdateOptionalText, Resource.UpdateOptionalCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
        }

        private bool ThereIsAMandatoryUpdateFor(ApplicationVersion versionInfo, string providerName)
        {
            ProviderVersion currentVersion = versionInfo.MandatoryVersion.SingleOrDefault(providerVersion => providerVersion.ProviderName.ToLower().Equals(providerName.ToLower()));

            if (currentVersion == null)
            {
                return false;
            }

            Version installedVersionNumber = GetInstalledVersionOfApplication();
            Version mandatoryVersionNumber = new Version(currentVersion.Version);

            return installedVersionNumber < mandatoryVersionNumber;
        }

        private bool ThereIsAForcedVersionChangeFor(ApplicationVersion versionInfo, string providerName)
        {
            string installedVersionNumber = GetInstalledVersionOfApplication().ToString().ToLower();

            return versionInfo.ForcedVersionChanges.Any(versionChange => versionChange.From.ToLower() == installedVersionNumber);
        }

        /// <summary>
        /// Compares the general Version of the XML with the installed version, for every provider.
        /// </summary>
        private bool ThereIsAnOptionalUpdateFor(ApplicationVersion versionInfo, string providerName)
        {
            Version optionalVersionNumber = new Version(versionInfo.Version);
            Version installedVersionNumber = GetInstalledVersionOfApplication();

            return optionalVersionNumber > installedVersionNumber;
        }
        /// <summary>
        /// After the automatic check, the user is asked whether to run the updater anyway;
        /// non-admins are offered a restart as admin instead. If another check is still running, it
        /// returns without asking.
        /// </summary>
        private void ManuallyTriggeredCheckForNewVersion()
        {
            AutomaticApplicationUpdate(true);

            // The application is closing when an update was started above.
            if (_updateIsActive || _closeApplication)
            {
                return;
            }

            _updateIsActive = true;

            if (!Common.UserIsAdmin())
            {
                ShowWindow(true);

                if (MessageBox.Show(this, Resource.UpdateSameNotAdminDialogText, Resource.UpdateSameDialogCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    CloseApplication(true);
                }
            }
            else
            {
                ShowWindow(true);

                if (MessageBox.Show(this, Resource.UpdateSameDialogText, Resource.UpdateSameDialogCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    UpdateApplication(true);
                }                
            }

            _updateIsActive = false;            
        }

        private Version GetInstalledVersionOfApplication()
        {
            return VersionHelper.GetInstalledVersionNumber(Assembly.GetEntryAssembly());
        }

        /// <summary>
        /// True only when the report says an update was executed and succeeded; with
        /// setToNotUpdated it saves Executed = false so the next call returns false.
        /// </summary>
        private bool ApplicationHasBeenUpdatedSinceLastStart(bool setToNotUpdated)
        {
            UpdateReport updateReport = null;
            string xmlReportPath = UpdateConstants.XmlReportPath;

            try
            {
                updateReport = ReportHelper.ReadXml<UpdateReport>(xmlReportPath);
            }
            catch (DirectoryNotFoundException)
            {
                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }

            bool success = updateReport.Executed && updateReport.Success;

            if (success && setToNotUpdated)
            {
                updateReport.Executed = false;
                ReportHelper.SaveXml(updateReport, xmlReportPath);
            }

            return success;
        }

        /// <summary>
        /// true starts a fresh report for a new update; false, used for a retry, keeps it. The
        /// updater is started and then this application closes.
        /// </summary>
        private void UpdateApplication(bool resetReport)
        {
            if (resetReport) // prepare report file
            {
                ReportHelper.ResetReport(UpdateConstants.XmlReportPath);
            }

            string updaterApplicationDirectoryPath = Path.Combine(Path.GetDirectoryName(Assembly.GetAssembly(GetType()).Location), UpdateApplicationDirectoryRelativePath);

            string updaterConsoleApplicationExePath = UpdateConsoleApplicationUpdater(updaterApplicationDirectoryPath);

            StartUpdateApplication(updaterConsoleApplicationExePath);
            CloseApplication(false);
        }

        /// <summary>
        /// Creates the folder if needed and deletes its top-level files, then downloads the zip
        /// named in appSettings. The executable to start is the first entry whose name ends in
        /// "exe"; the match is case-sensitive, and a zip without one makes First throw.
        /// </summary>
        private string UpdateConsoleApplicationUpdater(string updaterDirectoryPath)
        {
            string exeFileName = String.Empty;

            DirectoryInfo updateDirectoryInfo = new DirectoryInfo(updaterDirectoryPath);

            if (!updateDirectoryInfo.Exists)  // Create directory if it does not exist
            {
                updateDirectoryInfo.Create();
            }

            foreach (FileInfo file in updateDirectoryInfo.GetFiles()) // Delete old files in directory
            {
                file.Delete();
            }

            Uri url = new Uri(System.Configuration.ConfigurationManager.AppSettings[ConfigurationPropertyNameUpdaterUrl]);
            string zipFileName = System.Configuration.ConfigurationManager.AppSettings[ConfigurationPropertyNameUpdaterFileName];

            List<DownloadFile> downloadFileList = new List<DownloadFile> { new DownloadFile { Extract = true, Url = url.ToString(), Name = zipFileName } };

            try
            {
                DownloadHelper.Download(downloadFileList, updaterDirectoryPath, _log); // Download zip file with new version
            }
            catch (Exception)
            {
                throw;
            }

            using (ZipFile zipFile = Ionic.Zip.ZipFile.Read(Path.Combine(updaterDirectoryPath, zipFileName))) // Get file name of exe file in package
            {
                exeFileName = zipFile.Entries.Where(entry => entry.FileName.EndsWith("exe")).First().FileName; // exe file has to be on top level, not in any folder!

                try
                {
                    zipFile.ExtractAll(updaterDirectoryPath, ExtractExistingFileAction.OverwriteSilently);
                }
                catch (Exception)
                {
                    throw;
                }
            }

            return Path.Combine(updaterDirectoryPath, exeFileName);
        }

        /// <summary>
        /// Starts the updater with no arguments and does not wait for it.
        /// </summary>
        private void StartUpdateApplication(string updaterExePath)
        {
            _log.Info("Updating application.");

            Process consoleProccess = new Process
            {
                StartInfo =
                {
                    FileName = updaterExePath,
                    Arguments = ""
                }
            };

            consoleProccess.Start();
        }
        #endregion

        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Methods_Events_Helpers_Serial

        /// <summary>
        /// Searches the ports for the detected terminal type, giving each opened port 1000 ms to
        /// answer.
        /// </summary>
        private FindPortReply FindSerialPort()
        {
            return SerialPortHelper.GetSerialPort(_cardTerminalType, TimespanSerialPortTestAfterOpenInMilliseconds);
        }

        /// <summary>
        /// The service writes ComPort into the settings file with "=" as separator; failures are
        /// shown in a message box, not thrown.
        /// </summary>
        private void SetSerialPort(int port)
        {
            try
            {
                _webServiceClient.UpdateProviderSetting(_windowsServiceSettingsFilePath, "ComPort", port.ToString(), BaxiSettingsSeparator);
            }
            catch (Exception error)
            {
                ShowWindow(true);

                MessageBox.Show(this, error.ToString());
            }
        }

        /// <summary>
        /// Polling is turned off for the search so the poll loop does not use the connection
        /// meanwhile, and turned back on whether a port was found or not. Called through Invoke it
        /// runs on the UI thread, so the window does not respond during the search.
        /// </summary>
        private void AutoUpdateSerialPort()
        {
            _log.InfoFormat("AutoUpdating Serial Port. START. Old port: {0}", GetCurrentPortSetting().Value);

            _enableTerminalPolling = false;

            CloseConnection(true);

            FindPortReply response = FindSerialPort();

            if (!response.Found)
            {
                _log.Error("AutoUpdateSerialPort did not find any terminal.");
                SetLabelStatus(Resource.UpdatePortCardTerminalNotFound);
                _enableTerminalPolling = true;
                return;
            }

            SetSerialPort(response.PortNumber.Value);

            _enableTerminalPolling = true;

            SetLabelStatus(Resource.PortSettingUpdatedSuccess);

            _log.InfoFormat("AutoUpdating Serial Port. DONE. New port: {0}", GetCurrentPortSetting().Value);
        }

        #endregion

        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Methods_Events_Helpers_Forms

        /// <summary>
        /// The settings dialog gets callbacks into this form for service control, port handling and
        /// event history; after it closes, a requested restart as admin closes and relaunches the
        /// application.
        /// </summary>
        private void OpenSettingsDialog()
        {
            SettingsForm settingsForm = new SettingsForm
                (
                    _windowsServiceSettingsFilePath,
                    TimespanSerialPortTestAfterOpenInMilliseconds,
                    BaxiSettingsSeparator,
                    StartWindowsService,
                    StopWindowsService,
                    UpdateTopMost,
                    SetLabelCurrentPort,
                    GetCurrentPortSetting,
                    GetCardTerminalEventHistory,
                    SetSerialPort,
                    FindSerialPort,
                    AutoUpdateSerialPort,
                    GetInstalledVersionOfApplication(),
                    _providerTypeName
                );

            settingsForm.ShowDialog();

            if (settingsForm.RestartProgramAsAdmin)
            {
                CloseApplication(true);
            }
        }
        # region Receipt

        private void PrintReceipt(Uri url)
        {
            //First thing to do!
            _webServiceClient.SetPrintReceipt(false);

            // The page loads asynchronously; printing happens in PrintDocument once loading
            // completes. Clearing the print flag first keeps a poll during the load from printing
            // the same receipt again.
            WebBrowser wbForPrintLog = new WebBrowser();

            wbForPrintLog.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(PrintDocument);

            wbForPrintLog.Url = url;

        }

        private void PrintDocument(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            ((WebBrowser)sender).Print();
            ((WebBrowser)sender).Dispose();
        }
        #endregion

        #endregion

        #region Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier_CashierForm_Methods_Events_Automatic

        /// <summary>
        /// The first tick switches to the regular interval, e.g. 3600 seconds -&gt; 3,600,000 ms.
        /// Errors are only logged so the timer keeps running.
        /// </summary>
        private void timerAutomaticUpdate_Tick(object sender, EventArgs e)
        {
            timerAutomaticUpdate.Interval = (_checkForUpdateEverySecond * TimespanSerialPortTestAfterOpenInMilliseconds);

            try
            {
                AutomaticApplicationUpdate(_isFirstAutomaticUpdateCheck);
            }
            catch (Exception error)
            {
                _log.ErrorFormat(error.ToString());
            }

            _isFirstAutomaticUpdateCheck = false;
        }

        #endregion

        /// <summary>
        /// The settle command is signed with a hash of the current time's string and two keys read
        /// from the terminal's settings file; the same time value goes with it. It runs on its own
        /// thread so the UI stays responsive.
        /// </summary>
        private void dagsavslutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowWindow(true);
            var result = MessageBox.Show(this, Resource.ConfirmSettleText, Resource.ConfirmSettleCaption, MessageBoxButtons.OKCancel);
            if (result == DialogResult.Cancel)
            {
                return;
            }

            string hashKey1 = IniFile.GetValue(ConfigurationHost2tConstants.PropertyNameHashKey1, "=", _cardTerminalType);
            string hashKey2 = IniFile.GetValue(ConfigurationHost2tConstants.PropertyNameHashKey2, "=", _cardTerminalType);
            try
            {
                var now = DateTime.Now;
                var hash = Hash.GetValidHash(now.ToString(), hashKey1, hashKey2);
                ThreadSettle threadSettle = new ThreadSettle();
                threadSettle.Now = now;
                threadSettle.Hash = hash;
                Thread backgroundThread = new Thread(new ParameterizedThreadStart(ExecuteSettle));
                backgroundThread.Start(threadSettle);
            }
            catch (Exception ex)
            {
                ShowWindow(true);
                MessageBox.Show(this, ex.ToString(), Resource.SettleCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds a modal prompt: Enter gives OK and Esc gives Cancel. The form is at least 300
        /// wide, or the label's right edge + 10 when that is wider. value holds the box text
        /// afterwards even on Cancel.
        /// </summary>
        public static DialogResult InputBox(string title, string promptText, ref string value)
        {
            Form form = new Form();
            Label label = new Label();
            TextBox textBox = new TextBox();
            Button buttonOk = new Button();
            Button buttonCancel = new Button();

            form.Text = title;
            label.Text = promptText;
            textBox.Text = value;

            buttonOk.Text = "OK";
            buttonCancel.Text = "Cancel";
            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.DialogResult = DialogResult.Cancel;
            
            label.SetBounds(9, 20, 372, 13);
            textBox.SetBounds(12, 36, 372, 20);
            buttonOk.SetBounds(228, 72, 75, 23);
            buttonCancel.SetBounds(309, 72, 75, 23);

            label.AutoSize = true;
            textBox.Anchor = textBox.Anchor | AnchorStyles.Right;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            form.ClientSize = new Size(396, 107);
            form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
            form.ClientSize = new Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;

            DialogResult dialogResult = form.ShowDialog();
            value = textBox.Text;
            form.Dispose();
            return dialogResult;
        }

        /// <summary>
        /// Runs on the thread started by the settle menu item, so the label update goes through
        /// Invoke.
        /// </summary>
        protected void ExecuteSettle(object threadSettle)
        {
            ThreadSettle settle = threadSettle as ThreadSettle;
            try
            {
                _webServiceClient.ExecuteTransaction("0", 0, settle.Now, (int)CardTerminalTransaction.TransactionType.Settle, settle.Hash);
            }
            catch (CommunicationException)
            {
                // A missing endpoint or a fault too. Uncaught on this thread, it would end the
                // application.
                Invoke(_setLabelCardTerminalTextDelegate, Resource.TerminalNotAvailable);
            }
        }

        /// <summary>
        /// Always reads the CONNECT2T settings file, whatever the terminal type. A missing key is
        /// written with defaultValue, or with a new GUID when createDefaultValueFromGuid is set, so
        /// later runs find it.
        /// </summary>
        private string GetValueFromFile(string key, string defaultValue = "", bool createDefaultValueFromGuid = false)
        {
            var value = IniFile.GetValueRaw(key, BaxiSettingsSeparator, CardTerminalType.CONNECT2T);
            if (!value.Exist)
            {
                if (createDefaultValueFromGuid)
                {
                    defaultValue = Guid.NewGuid().ToString();
                }
                IniFile.SetValue(key, defaultValue, BaxiSettingsSeparator, CardTerminalType.CONNECT2T);
                return defaultValue;
            }
            return value.Value;
        }

        #endregion

        #endregion

        /// <summary>
        /// Wired to the panel's Paint event in the designer; adds nothing to the panel's own
        /// painting.
        /// </summary>
        private void panelResponse_Paint(object sender, PaintEventArgs e)
        {

        }
    }
}
