/*
 * Reply to a status query: the terminal's state and screen text, timestamps of recent events, the
 * last error, readiness and receipt flags, and a receipt link.
 */
using System;
using System.Runtime.Serialization;

namespace Rallaria.CardTerminalCommunicator.DataContract
{
    [DataContract]
    public class GetCardTerminalStatusResponse : Response
    {
        [DataMember]
        public string Status { get; set; }

        [DataMember]
        public string TextOnScreen { get; set; }

        [DataMember]
        public DateTime LastOnLocalModeEvent { get; set; }

        [DataMember]
        public DateTime LastNewTransaction { get; set; }

        /// <summary>
        /// ErrorItem is a struct, so this is never null; read HasOccurred before trusting ErrorTime
        /// or ErrorCode.
        /// </summary>
        [DataMember]
        public ErrorItem ErrorOccurrence { get; set; }

        [DataMember]
        public bool TerminalIsReadyForTransaction { get; set; }

        [DataMember]
        public bool BankAuthorizationCodeRequired { get; set; }

        [DataMember]
        public bool PrintReceipt { get; set; }

        /// <summary>
        /// A Uri reference that can be null when no receipt link is given.
        /// </summary>
        [DataMember]
        public Uri ReceiptUrl { get; set; }
    }

    /// <summary>
    /// This struct has no [DataContract], so the serializer writes all three of its public fields.
    /// </summary>
    public struct ErrorItem
    {
        public bool HasOccurred;
        public DateTime ErrorTime;
        public int ErrorCode;

    }


}
