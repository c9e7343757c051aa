namespace Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier
{
    partial class SettingsForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelVersion = new System.Windows.Forms.Label();
            this.labelSettingsFile = new System.Windows.Forms.Label();
            this.labelCurrentPort = new System.Windows.Forms.Label();
            this.numericUpDownPort = new System.Windows.Forms.NumericUpDown();
            this.buttonSavePort = new System.Windows.Forms.Button();
            this.buttonFindPort = new System.Windows.Forms.Button();
            this.buttonAutoUpdatePort = new System.Windows.Forms.Button();
            this.labelPortResult = new System.Windows.Forms.Label();
            this.buttonStartService = new System.Windows.Forms.Button();
            this.buttonStopService = new System.Windows.Forms.Button();
            this.checkBoxAlwaysOnTop = new System.Windows.Forms.CheckBox();
            this.checkBoxMinimizeAfterTransaction = new System.Windows.Forms.CheckBox();
            this.labelEventHistory = new System.Windows.Forms.Label();
            this.textBoxEventHistory = new System.Windows.Forms.TextBox();
            this.buttonClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPort)).BeginInit();
            this.SuspendLayout();
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new System.Drawing.Point(12, 12);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(560, 13);
            this.labelVersion.TabIndex = 0;
            this.labelVersion.Text = "Version:";
            // 
            // labelSettingsFile
            // 
            this.labelSettingsFile.AutoSize = true;
            this.labelSettingsFile.Location = new System.Drawing.Point(12, 32);
            this.labelSettingsFile.Name = "labelSettingsFile";
            this.labelSettingsFile.Size = new System.Drawing.Size(560, 13);
            this.labelSettingsFile.TabIndex = 1;
            this.labelSettingsFile.Text = "Inställningsfil:";
            // 
            // labelCurrentPort
            // 
            this.labelCurrentPort.AutoSize = true;
            this.labelCurrentPort.Location = new System.Drawing.Point(12, 62);
            this.labelCurrentPort.Name = "labelCurrentPort";
            this.labelCurrentPort.Size = new System.Drawing.Size(300, 13);
            this.labelCurrentPort.TabIndex = 2;
            this.labelCurrentPort.Text = "Nuvarande port:";
            // 
            // numericUpDownPort
            // 
            this.numericUpDownPort.Location = new System.Drawing.Point(12, 82);
            this.numericUpDownPort.Name = "numericUpDownPort";
            this.numericUpDownPort.Size = new System.Drawing.Size(80, 20);
            this.numericUpDownPort.TabIndex = 3;
            this.numericUpDownPort.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            // 
            // buttonSavePort
            // 
            this.buttonSavePort.Location = new System.Drawing.Point(98, 80);
            this.buttonSavePort.Name = "buttonSavePort";
            this.buttonSavePort.Size = new System.Drawing.Size(100, 23);
            this.buttonSavePort.TabIndex = 4;
            this.buttonSavePort.Text = "Spara port";
            this.buttonSavePort.Click += new System.EventHandler(this.buttonSavePort_Click);
            // 
            // buttonFindPort
            // 
            this.buttonFindPort.Location = new System.Drawing.Point(204, 80);
            this.buttonFindPort.Name = "buttonFindPort";
            this.buttonFindPort.Size = new System.Drawing.Size(110, 23);
            this.buttonFindPort.TabIndex = 5;
            this.buttonFindPort.Text = "Sök terminal";
            this.buttonFindPort.Click += new System.EventHandler(this.buttonFindPort_Click);
            // 
            // buttonAutoUpdatePort
            // 
            this.buttonAutoUpdatePort.Location = new System.Drawing.Point(320, 80);
            this.buttonAutoUpdatePort.Name = "buttonAutoUpdatePort";
            this.buttonAutoUpdatePort.Size = new System.Drawing.Size(130, 23);
            this.buttonAutoUpdatePort.TabIndex = 6;
            this.buttonAutoUpdatePort.Text = "Sök och spara port";
            this.buttonAutoUpdatePort.Click += new System.EventHandler(this.buttonAutoUpdatePort_Click);
            // 
            // labelPortResult
            // 
            this.labelPortResult.AutoSize = true;
            this.labelPortResult.Location = new System.Drawing.Point(12, 110);
            this.labelPortResult.Name = "labelPortResult";
            this.labelPortResult.Size = new System.Drawing.Size(560, 13);
            this.labelPortResult.TabIndex = 7;
            this.labelPortResult.Text = "";
            // 
            // buttonStartService
            // 
            this.buttonStartService.Location = new System.Drawing.Point(12, 134);
            this.buttonStartService.Name = "buttonStartService";
            this.buttonStartService.Size = new System.Drawing.Size(130, 23);
            this.buttonStartService.TabIndex = 8;
            this.buttonStartService.Text = "Starta tjänsten";
            this.buttonStartService.Click += new System.EventHandler(this.buttonStartService_Click);
            // 
            // buttonStopService
            // 
            this.buttonStopService.Location = new System.Drawing.Point(148, 134);
            this.buttonStopService.Name = "buttonStopService";
            this.buttonStopService.Size = new System.Drawing.Size(130, 23);
            this.buttonStopService.TabIndex = 9;
            this.buttonStopService.Text = "Stoppa tjänsten";
            this.buttonStopService.Click += new System.EventHandler(this.buttonStopService_Click);
            // 
            // checkBoxAlwaysOnTop
            // 
            this.checkBoxAlwaysOnTop.AutoSize = true;
            this.checkBoxAlwaysOnTop.Location = new System.Drawing.Point(12, 168);
            this.checkBoxAlwaysOnTop.Name = "checkBoxAlwaysOnTop";
            this.checkBoxAlwaysOnTop.Size = new System.Drawing.Size(200, 17);
            this.checkBoxAlwaysOnTop.TabIndex = 10;
            this.checkBoxAlwaysOnTop.Text = "Alltid överst";
            this.checkBoxAlwaysOnTop.CheckedChanged += new System.EventHandler(this.checkBoxAlwaysOnTop_CheckedChanged);
            // 
            // checkBoxMinimizeAfterTransaction
            // 
            this.checkBoxMinimizeAfterTransaction.AutoSize = true;
            this.checkBoxMinimizeAfterTransaction.Location = new System.Drawing.Point(220, 168);
            this.checkBoxMinimizeAfterTransaction.Name = "checkBoxMinimizeAfterTransaction";
            this.checkBoxMinimizeAfterTransaction.Size = new System.Drawing.Size(250, 17);
            this.checkBoxMinimizeAfterTransaction.TabIndex = 11;
            this.checkBoxMinimizeAfterTransaction.Text = "Minimera efter transaktion";
            this.checkBoxMinimizeAfterTransaction.CheckedChanged += new System.EventHandler(this.checkBoxMinimizeAfterTransaction_CheckedChanged);
            // 
            // labelEventHistory
            // 
            this.labelEventHistory.AutoSize = true;
            this.labelEventHistory.Location = new System.Drawing.Point(12, 196);
            this.labelEventHistory.Name = "labelEventHistory";
            this.labelEventHistory.Size = new System.Drawing.Size(300, 13);
            this.labelEventHistory.TabIndex = 12;
            this.labelEventHistory.Text = "Terminalens händelser:";
            // 
            // textBoxEventHistory
            // 
            this.textBoxEventHistory.Location = new System.Drawing.Point(12, 214);
            this.textBoxEventHistory.Name = "textBoxEventHistory";
            this.textBoxEventHistory.Size = new System.Drawing.Size(560, 200);
            this.textBoxEventHistory.TabIndex = 13;
            this.textBoxEventHistory.Multiline = true;
            this.textBoxEventHistory.ReadOnly = true;
            this.textBoxEventHistory.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(497, 424);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 14;
            this.buttonClose.Text = "Stäng";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // SettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(584, 459);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.textBoxEventHistory);
            this.Controls.Add(this.labelEventHistory);
            this.Controls.Add(this.checkBoxMinimizeAfterTransaction);
            this.Controls.Add(this.checkBoxAlwaysOnTop);
            this.Controls.Add(this.buttonStopService);
            this.Controls.Add(this.buttonStartService);
            this.Controls.Add(this.labelPortResult);
            this.Controls.Add(this.buttonAutoUpdatePort);
            this.Controls.Add(this.buttonFindPort);
            this.Controls.Add(this.buttonSavePort);
            this.Controls.Add(this.numericUpDownPort);
            this.Controls.Add(this.labelCurrentPort);
            this.Controls.Add(this.labelSettingsFile);
            this.Controls.Add(this.labelVersion);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Inställningar";
            this.Load += new System.EventHandler(this.SettingsForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPort)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.Label labelSettingsFile;
        private System.Windows.Forms.Label labelCurrentPort;
        private System.Windows.Forms.NumericUpDown numericUpDownPort;
        private System.Windows.Forms.Button buttonSavePort;
        private System.Windows.Forms.Button buttonFindPort;
        private System.Windows.Forms.Button buttonAutoUpdatePort;
        private System.Windows.Forms.Label labelPortResult;
        private System.Windows.Forms.Button buttonStartService;
        private System.Windows.Forms.Button buttonStopService;
        private System.Windows.Forms.CheckBox checkBoxAlwaysOnTop;
        private System.Windows.Forms.CheckBox checkBoxMinimizeAfterTransaction;
        private System.Windows.Forms.Label labelEventHistory;
        private System.Windows.Forms.TextBox textBoxEventHistory;
        private System.Windows.Forms.Button buttonClose;
    }
}
