using System;


namespace Rallaria.CardTerminalCommunicator.WindowsFormsApplication.Cashier
{
    /// <summary>
    /// Дополнительная информация для метода сеток
    /// </summary>
    public class ThreadSettle
    {
        /// <summary>
        /// Дата и время сеток
        /// </summary>
        public DateTime Now { get; set; }
        /// <summary>
        /// Хэш подтверждения операции
        /// </summary>
        public string Hash { get; set; }
    }
}
