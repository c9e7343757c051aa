using System;
using System.Windows.Forms;
using Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier;

namespace Rallaria.CardTerminalCommunicator.WindowsFormsApplication
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Mono's WCF client completes its HTTP calls through the current synchronization context;
            // on the UI thread that is the thread the call blocks, so the window gets none.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            Application.Run(new CashierForm());
        }
    }
}
