/*
 * Copies a model provider info record field by field into the matching service response.
 */
using Rallaria.CardTerminalCommunicator.DataContract;
using Rallaria.CardTerminalCommunicator.Model;

namespace Rallaria.CardTerminalCommunicator.Service
{
    public static class CardTerminalProviderInfoExtensionMethods
    {
        public static GetCardTerminalProviderInfoResponse ConvertToGetCardTerminalProviderInfoResponse(this CardTerminalProviderInfo cardTerminalProviderInfo)
        {
            // Success is fixed at 1 because nothing in this conversion checks the copied values,
            // so an empty Id or name still yields a successful response.
            return new GetCardTerminalProviderInfoResponse
            {
                Id = cardTerminalProviderInfo.Id,
                ProviderName = cardTerminalProviderInfo.ProviderName,
                ProviderAssemblyName = cardTerminalProviderInfo.ProviderAssemblyName,
                ProviderAssemblyVersion = cardTerminalProviderInfo.ProviderAssemblyVersion,
                Success = 1
            };
        }
    }
}
