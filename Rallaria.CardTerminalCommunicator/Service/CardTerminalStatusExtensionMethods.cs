/*
 * Turns the provider's status model into the status response contract. Each field is copied across
 * under the same name, and the nested error record is rebuilt as a new contract ErrorItem rather
 * than passed through. The service calls this on the result of the provider's GetStatus.
 */
namespace Rallaria.CardTerminalCommunicator.Service
{
    using DataContract;
    using Model;

    public static class CardTerminalStatusExtensionMethods
    {
        /// <summary>
        /// Flattens the model status into the data contract and always sets Success = 1.
        /// </summary>
        public static GetCardTerminalStatusResponse ConvertToGetCardTerminalStatusResponse(this CardTerminalStatus cardTerminalStatus)
        {
            // ErrorOccurrence is read three times without a null check, so a status whose
            // ErrorOccurrence is null throws a NullReferenceException here instead of returning a
            // response.
            return new GetCardTerminalStatusResponse
            {
                Status = cardTerminalStatus.Status,
                TextOnScreen = cardTerminalStatus.TextOnScreen,
                LastOnLocalModeEvent = cardTerminalStatus.LastOnLocalModeEvent,
                LastNewTransaction = cardTerminalStatus.LastNewTransaction,
                TerminalIsReadyForTransaction = cardTerminalStatus.TerminalIsReadyForTransaction,
                BankAuthorizationCodeRequired = cardTerminalStatus.BankAuthorizationCodeRequired,
                PrintReceipt = cardTerminalStatus.PrintReceipt,
                ReceiptUrl = cardTerminalStatus.ReceiptUrl,
                ErrorOccurrence = new DataContract.ErrorItem
                {
                    ErrorCode = cardTerminalStatus.ErrorOccurrence.ErrorCode,
                    ErrorTime = cardTerminalStatus.ErrorOccurrence.ErrorTime,
                    HasOccurred = cardTerminalStatus.ErrorOccurrence.HasOccurred
                },
                Success = 1
            };
        }
    }
}
