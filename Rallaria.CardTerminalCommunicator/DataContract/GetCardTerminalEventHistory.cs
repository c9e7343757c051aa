/*
 * Reply to a request for the terminal's event history: the current status, the screen text and a
 * list of past events.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Rallaria.CardTerminalCommunicator.DataContract
{
    [DataContract]
    public class GetCardTerminalEventHistoryResponse : Response
    {
        [DataMember]
        public string Status { get; set; }

        [DataMember]
        public string TextOnScreen { get; set; }

        /// <summary>
        /// The list may be null or empty; each item is a plain struct.
        /// </summary>
        [DataMember]
        public List<EventHistoryItem> EventHistory { get; set; }


    }

    /// <summary>
    /// This struct has no [DataContract], so DataContractSerializer falls back to serializing all
    /// four public fields.
    /// </summary>
    public struct EventHistoryItem
    {
        public string transactionId;
        public DateTime eventTime;
        public string eventType;
        public string details;
    }


}
