using System;


namespace Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier
{
    /// <summary>
    /// Extra data for the settle method, ExecuteSettle, which runs on its own thread.
    /// </summary>
    public class ThreadSettle
    {
        /// <summary>
        /// Date and time of the settle.
        /// </summary>
        public DateTime Now { get; set; }
        /// <summary>
        /// Hash that confirms the operation.
        /// </summary>
        public string Hash { get; set; }
    }
}
