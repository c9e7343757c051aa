/*
 * Maps a model event history onto the service response by copying the status and screen text,
 * rebuilding each event as a data-contract item and marking the response successful.
 */
namespace Rallaria.CardTerminalCommunicator.Service
{
    using System.Linq;
    using DataContract;
    using Model;

    public static class CardTerminalEventHistoryExtensionMethods
    {
        public static GetCardTerminalEventHistoryResponse ConvertToGetCardTerminalEventHistoryResponse(this CardTerminalEventHistory cardTerminalEventHistory)
        {
            return new GetCardTerminalEventHistoryResponse
            {
                Status = cardTerminalEventHistory.Status,
                TextOnScreen = cardTerminalEventHistory.TextOnScreen,
                EventHistory = cardTerminalEventHistory.EventHistory
                .Select(modelItem => new DataContract.EventHistoryItem
                {
                    eventTime = modelItem.eventTime,
                    eventType = modelItem.eventType,
                    details = modelItem.details,
                    transactionId = modelItem.transactionId
                })
                .ToList(),
                Success = 1
            };
        }
    }
}
