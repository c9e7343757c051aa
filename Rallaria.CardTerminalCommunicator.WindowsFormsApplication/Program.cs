using System;
using System.Threading;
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
            // It also completes them on pool threads, two of which the window's polling workers hold
            // for good; Mono's pool starts with one a core and adds more only slowly.
            ThreadPool.SetMinThreads(8, 8);
            Application.Run(new CashierForm());
        }
    }
}
