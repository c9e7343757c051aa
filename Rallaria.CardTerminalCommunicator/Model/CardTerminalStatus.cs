/*
 * Models one status snapshot from a terminal: screen text, recent event times, readiness and
 * receipt flags, and an error record.
 */
using System;

namespace Rallaria.CardTerminalCommunicator.Model
{
    public struct ErrorItem
    {
        public bool HasOccurred;
        public DateTime ErrorTime;
        public int ErrorCode;
    }

    public class CardTerminalStatus
    {
        public string Status { get; set; }
        public string TextOnScreen { get; set; }
        public DateTime LastOnLocalModeEvent { get; set; }
        public DateTime LastNewTransaction { get; set; }
        /// <summary>
        /// ErrorItem is a struct, so this getter hands back a copy; assign a whole new ErrorItem
        /// instead of setting its fields through the property.
        /// </summary>
        public ErrorItem ErrorOccurrence { get; set; }
        public bool TerminalIsReadyForTransaction { get; set; }
        public bool BankAuthorizationCodeRequired { get; set; }
        public bool PrintReceipt { get; set; }
        public Uri ReceiptUrl { get; set; }
    }
}
