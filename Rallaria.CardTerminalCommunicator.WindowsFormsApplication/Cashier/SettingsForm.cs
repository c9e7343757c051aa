/*
 * Shows the installed version, the settings file, the current serial port and the terminal's event
 * history, and lets the cashier change the port, start or stop the Windows service and switch two
 * window settings. Every action on the service or the port goes through a delegate given to the
 * constructor, so the form holds no connection of its own. On load it reads the port and the
 * history once, and it reads the port again after each save or automatic update. Starting or
 * stopping the service first checks for administrator rights, and may instead close the form with
 * RestartProgramAsAdmin set.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Rallaria.CardTerminalCommunicator.DataContract;
using Rallaria.CardTerminalCommunicator.HardwareHelper;
using Rallaria.CardTerminalCommunicator.UpdateHelper;

namespace Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier
{
    /// <summary>
    /// Verktyg → Inställningar: the service's settings file and port, the Windows service, the
    /// window's own settings and the terminal's event history. The cashier window hands in what it does.
    /// </summary>
    public partial class SettingsForm : Form
    {
        /// <summary>
        /// The form owns none of the state behind these delegates; it only calls them, each time a
        /// button or checkbox asks for it.
        /// </summary>
        private readonly Action _startWindowsService;
        private readonly Action _stopWindowsService;
        private readonly Action _updateTopMost;
        private readonly Action _setLabelCurrentPort;
        private readonly Func<ReadSettingReply> _getCurrentPortSetting;
        private readonly Func<GetCardTerminalEventHistoryResponse> _getCardTerminalEventHistory;
        private readonly Action<int> _setSerialPort;
        private readonly Func<FindPortReply> _findSerialPort;
        private readonly Action _autoUpdateSerialPort;

        public SettingsForm(string settingsFilePath, int timespanSerialPortTestAfterOpenInMilliseconds, string settingsSeparator,
            Action startWindowsService, Action stopWindowsService, Action updateTopMost, Action setLabelCurrentPort,
            Func<ReadSettingReply> getCurrentPortSetting, Func<GetCardTerminalEventHistoryResponse> getCardTerminalEventHistory,
            Action<int> setSerialPort, Func<FindPortReply> findSerialPort, Action autoUpdateSerialPort,
            Version installedVersion, string providerTypeName)
        {
            // This must come first, because the controls assigned below are created here.
            InitializeComponent();

            _startWindowsService = startWindowsService;
            _stopWindowsService = stopWindowsService;
            _updateTopMost = updateTopMost;
            _setLabelCurrentPort = setLabelCurrentPort;
            _getCurrentPortSetting = getCurrentPortSetting;
            _getCardTerminalEventHistory = getCardTerminalEventHistory;
            _setSerialPort = setSerialPort;
            _findSerialPort = findSerialPort;
            _autoUpdateSerialPort = autoUpdateSerialPort;

            labelVersion.Text = string.Format("Version: {0}", installedVersion);
            labelSettingsFile.Text = string.Format("Inställningsfil: {0} ({1})", providerTypeName, settingsFilePath);
            // The boxes start unchecked, so a stored True fires the CheckedChanged handlers
            // already wired up. They save the same value again and, for AlwaysOnTop, call
            // _updateTopMost while the form is still being built.
            checkBoxAlwaysOnTop.Checked = Properties.Settings.Default.AlwaysOnTop;
            checkBoxMinimizeAfterTransaction.Checked = Properties.Settings.Default.MinimizeAfterTransaction;
        }

        /// <summary>
        /// This is set to true only when a user without administrator rights agrees to restart, and
        /// the form closes right after.
        /// </summary>
        public bool RestartProgramAsAdmin { get; private set; }

        private void SettingsForm_Load(object sender, EventArgs e)
        {
            ShowCurrentPort();
            ShowEventHistory();
        }

        private void ShowCurrentPort()
        {
            labelCurrentPort.Text = string.Format("Nuvarande port: {0}", _getCurrentPortSetting().Value);
        }

        private void ShowEventHistory()
        {
            // A null response or a null list leaves the text box as it was, which is empty on
            // first load.
            var response = _getCardTerminalEventHistory();
            if (response == null || response.EventHistory == null)
            {
                return;
            }

            // Each event takes one line: local time as year-month-day hours:minutes:seconds, then
            // the event type, a colon and the details. The lines are joined with
            // Resource.LineSeparator.
            textBoxEventHistory.Text = string.Join(Resource.LineSeparator,
                response.EventHistory.Select(item => string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}", item.eventTime, item.eventType, item.details)));
        }

        private void buttonSavePort_Click(object sender, EventArgs e)
        {
            // The box allows whole numbers from 0 to 255, so the cast keeps the value as shown.
            _setSerialPort((int)numericUpDownPort.Value);
            // The cashier window's label is updated first, and then this form's label is read back
            // through _getCurrentPortSetting.
            _setLabelCurrentPort();
            ShowCurrentPort();
            labelPortResult.Text = Resource.PortSettingUpdatedSuccess;
        }

        private void buttonFindPort_Click(object sender, EventArgs e)
        {
            var reply = _findSerialPort();
            if (!reply.Found)
            {
                labelPortResult.Text = Resource.FindComPortNotFound;
                return;
            }

            // This only fills the box, and nothing is saved until the save button is pressed.
            // NumericUpDown throws for any value outside 0 to 255.
            numericUpDownPort.Value = reply.PortNumber.Value;
            labelPortResult.Text = string.Format("Terminalen hittades på port {0}. Spara porten för att använda den.", reply.PortNumber.Value);
        }

        private void buttonAutoUpdatePort_Click(object sender, EventArgs e)
        {
            // The delegate both finds and saves the port, so the label is read again afterwards.
            _autoUpdateSerialPort();
            ShowCurrentPort();
        }

        private void buttonStartService_Click(object sender, EventArgs e)
        {
            // True means the user is not an administrator, whatever they answered, so the service
            // is left alone.
            if (OfferRestartAsAdmin())
            {
                return;
            }
            _startWindowsService();
        }

        private void buttonStopService_Click(object sender, EventArgs e)
        {
            if (OfferRestartAsAdmin())
            {
                return;
            }
            _stopWindowsService();
            // The message is shown once _stopWindowsService has returned.
            labelPortResult.Text = Resource.ConnectionClosed;
        }

        /// <summary>
        /// Starting and stopping the service takes an administrator; others may restart as one.
        /// </summary>
        private bool OfferRestartAsAdmin()
        {
            // An administrator goes straight through, and no question is asked.
            if (Common.UserIsAdmin())
            {
                return false;
            }

            if (MessageBox.Show(this, "Tjänsten kan bara startas och stoppas av en administratör. Vill du starta om programmet som administratör?",
                    "Administratör", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // This is set before Close so that it can already be read once the form has
                // closed.
                RestartProgramAsAdmin = true;
                Close();
            }
            // The service action is cancelled whether the user chose Yes or No.
            return true;
        }

        private void checkBoxAlwaysOnTop_CheckedChanged(object sender, EventArgs e)
        {
            // The setting is saved before _updateTopMost runs, so the stored value is already the
            // new one when it does.
            Properties.Settings.Default.AlwaysOnTop = checkBoxAlwaysOnTop.Checked;
            Properties.Settings.Default.Save();
            _updateTopMost();
        }

        private void checkBoxMinimizeAfterTransaction_CheckedChanged(object sender, EventArgs e)
        {
            // This setting is only stored, and no delegate is called.
            Properties.Settings.Default.MinimizeAfterTransaction = checkBoxMinimizeAfterTransaction.Checked;
            Properties.Settings.Default.Save();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
