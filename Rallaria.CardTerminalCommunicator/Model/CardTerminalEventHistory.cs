/*
 * Groups a terminal's status and on-screen text with a list of events, each recording a
 * transaction id, a time, an event type and free-text details.
 */
using System;
using System.Collections.Generic;

namespace Rallaria.CardTerminalCommunicator.Model
{
    public struct EventHistoryItem
    {
        public String transactionId;
        public DateTime eventTime;
        public String eventType;
        public String details;
    }

    public class CardTerminalEventHistory
    {
        public string Status { get; set; }
        public string TextOnScreen { get; set; }

        public List<EventHistoryItem> EventHistory { get; set; }
    }
}
