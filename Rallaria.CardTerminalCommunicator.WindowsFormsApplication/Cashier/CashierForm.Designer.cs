namespace Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier
{
    partial class CashierForm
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CashierForm));
            this.labelStatus = new System.Windows.Forms.Label();
            this.backgroundWorkerCardTerminalPolling = new System.ComponentModel.BackgroundWorker();
            this.labelWindowsServiceStatus = new System.Windows.Forms.Label();
            this.backgroundWorkerServicePolling = new System.ComponentModel.BackgroundWorker();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.menuStripTopMenu = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemMinimize = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemClose = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTools = new System.Windows.Forms.ToolStripMenuItem();
            this.dagsavslutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.checkForUpdateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetApplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.panelResponse = new System.Windows.Forms.Panel();
            this.timerAutomaticUpdate = new System.Windows.Forms.Timer(this.components);
            this.buttonClose = new System.Windows.Forms.Button();
            this.menuStripTopMenu.SuspendLayout();
            this.panelResponse.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatus.Location = new System.Drawing.Point(3, 1);
            this.labelStatus.MaximumSize = new System.Drawing.Size(380, 0);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(0, 24);
            this.labelStatus.TabIndex = 0;
            // 
            // backgroundWorkerCardTerminalPolling
            // 
            this.backgroundWorkerCardTerminalPolling.WorkerSupportsCancellation = true;
            this.backgroundWorkerCardTerminalPolling.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerCardTerminalPolling_DoWork);
            // 
            // labelWindowsServiceStatus
            // 
            this.labelWindowsServiceStatus.AutoSize = true;
            this.labelWindowsServiceStatus.Location = new System.Drawing.Point(541, 568);
            this.labelWindowsServiceStatus.Name = "labelWindowsServiceStatus";
            this.labelWindowsServiceStatus.Size = new System.Drawing.Size(52, 13);
            this.labelWindowsServiceStatus.TabIndex = 16;
            this.labelWindowsServiceStatus.Text = "Waiting...";
            // 
            // backgroundWorkerServicePolling
            // 
            this.backgroundWorkerServicePolling.WorkerSupportsCancellation = true;
            this.backgroundWorkerServicePolling.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerWindowsServicePolling_DoWork);
            // 
            // notifyIcon
            // 
            this.notifyIcon.BalloonTipText = "Rallaria Card Terminal Communicator";
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "Rallaria Card Terminal Communicator";
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseClick);
            this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_DoubleClick);
            // 
            // menuStripTopMenu
            // 
            this.menuStripTopMenu.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("menuStripTopMenu.BackgroundImage")));
            this.menuStripTopMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.toolStripMenuItemTools});
            this.menuStripTopMenu.Location = new System.Drawing.Point(0, 0);
            this.menuStripTopMenu.Name = "menuStripTopMenu";
            this.menuStripTopMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.menuStripTopMenu.Size = new System.Drawing.Size(622, 24);
            this.menuStripTopMenu.TabIndex = 21;
            this.menuStripTopMenu.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemMinimize,
            this.toolStripMenuItemClose});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
            this.fileToolStripMenuItem.Text = "Arkiv";
            // 
            // toolStripMenuItemMinimize
            // 
            this.toolStripMenuItemMinimize.Name = "toolStripMenuItemMinimize";
            this.toolStripMenuItemMinimize.Size = new System.Drawing.Size(162, 22);
            this.toolStripMenuItemMinimize.Text = "Minimera";
            this.toolStripMenuItemMinimize.Click += new System.EventHandler(this.toolStripMenuItemMinimize_Click);
            // 
            // toolStripMenuItemClose
            // 
            this.toolStripMenuItemClose.Name = "toolStripMenuItemClose";
            this.toolStripMenuItemClose.Size = new System.Drawing.Size(162, 22);
            this.toolStripMenuItemClose.Text = "Avsluta program";
            this.toolStripMenuItemClose.Click += new System.EventHandler(this.toolStripMenuItemClose_Click);
            // 
            // toolStripMenuItemTools
            // 
            this.toolStripMenuItemTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dagsavslutToolStripMenuItem,
            this.toolStripMenuItemSettings,
            this.checkForUpdateToolStripMenuItem,
            this.resetApplicationToolStripMenuItem});
            this.toolStripMenuItemTools.Name = "toolStripMenuItemTools";
            this.toolStripMenuItemTools.Size = new System.Drawing.Size(58, 20);
            this.toolStripMenuItemTools.Text = "Verktyg";
            // 
            // dagsavslutToolStripMenuItem
            // 
            this.dagsavslutToolStripMenuItem.Name = "dagsavslutToolStripMenuItem";
            this.dagsavslutToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
            this.dagsavslutToolStripMenuItem.Text = "Gör dagsavslut på terminal";
            this.dagsavslutToolStripMenuItem.Click += new System.EventHandler(this.dagsavslutToolStripMenuItem_Click);
            // 
            // toolStripMenuItemSettings
            // 
            this.toolStripMenuItemSettings.Name = "toolStripMenuItemSettings";
            this.toolStripMenuItemSettings.Size = new System.Drawing.Size(215, 22);
            this.toolStripMenuItemSettings.Text = "Inställningar";
            this.toolStripMenuItemSettings.Click += new System.EventHandler(this.toolStripMenuItemSettings_Click);
            // 
            // checkForUpdateToolStripMenuItem
            // 
            this.checkForUpdateToolStripMenuItem.Name = "checkForUpdateToolStripMenuItem";
            this.checkForUpdateToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
            this.checkForUpdateToolStripMenuItem.Text = "Sök efter uppdatering";
            this.checkForUpdateToolStripMenuItem.Click += new System.EventHandler(this.CheckForUpdateToolStripMenuItem_Click);
            // 
            // resetApplicationToolStripMenuItem
            // 
            this.resetApplicationToolStripMenuItem.Name = "resetApplicationToolStripMenuItem";
            this.resetApplicationToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
            this.resetApplicationToolStripMenuItem.Text = "Återställ applikation";
            this.resetApplicationToolStripMenuItem.Click += new System.EventHandler(this.resetApplicationToolStripMenuItem_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(425, 568);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(116, 13);
            this.label1.TabIndex = 23;
            this.label1.Text = "Windowsservicestatus:";
            // 
            // buttonCancel
            // 
            this.buttonCancel.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCancel.Image = ((System.Drawing.Image)(resources.GetObject("buttonCancel.Image")));
            this.buttonCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonCancel.Location = new System.Drawing.Point(428, 49);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(145, 58);
            this.buttonCancel.TabIndex = 27;
            this.buttonCancel.Text = "Avbryt      ";
            this.buttonCancel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonCancel.UseVisualStyleBackColor = false;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // panelResponse
            // 
            this.panelResponse.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.panelResponse.Controls.Add(this.labelStatus);
            this.panelResponse.Location = new System.Drawing.Point(12, 48);
            this.panelResponse.Name = "panelResponse";
            this.panelResponse.Size = new System.Drawing.Size(386, 533);
            this.panelResponse.TabIndex = 2;
            this.panelResponse.Paint += new System.Windows.Forms.PaintEventHandler(this.panelResponse_Paint);
            // 
            // timerAutomaticUpdate
            // 
            this.timerAutomaticUpdate.Interval = 10000;
            this.timerAutomaticUpdate.Tick += new System.EventHandler(this.timerAutomaticUpdate_Tick);
            // 
            // buttonClose
            // 
            this.buttonClose.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonClose.Image = ((System.Drawing.Image)(resources.GetObject("buttonClose.Image")));
            this.buttonClose.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonClose.Location = new System.Drawing.Point(428, 113);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(145, 58);
            this.buttonClose.TabIndex = 28;
            this.buttonClose.Text = "Stäng       ";
            this.buttonClose.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonClose.UseVisualStyleBackColor = false;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // CashierForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(622, 616);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelWindowsServiceStatus);
            this.Controls.Add(this.panelResponse);
            this.Controls.Add(this.menuStripTopMenu);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStripTopMenu;
            this.MaximumSize = new System.Drawing.Size(638, 655);
            this.MinimumSize = new System.Drawing.Size(638, 655);
            this.Name = "CashierForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Rallaria kortterminal";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CashierForm_FormClosing);
            this.Load += new System.EventHandler(this.CashierForm_Load);
            this.menuStripTopMenu.ResumeLayout(false);
            this.menuStripTopMenu.PerformLayout();
            this.panelResponse.ResumeLayout(false);
            this.panelResponse.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelStatus;
        private System.ComponentModel.BackgroundWorker backgroundWorkerCardTerminalPolling;
        private System.Windows.Forms.Label labelWindowsServiceStatus;
        private System.ComponentModel.BackgroundWorker backgroundWorkerServicePolling;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.MenuStrip menuStripTopMenu;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemMinimize;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemClose;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemTools;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSettings;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Panel panelResponse;
        private System.Windows.Forms.ToolStripMenuItem checkForUpdateToolStripMenuItem;
        private System.Windows.Forms.Timer timerAutomaticUpdate;
        private System.Windows.Forms.ToolStripMenuItem dagsavslutToolStripMenuItem;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.ToolStripMenuItem resetApplicationToolStripMenuItem;
    }
}
