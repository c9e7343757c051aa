/*
 * Defines the operations that the service exposes over WCF: provider information and status,
 * transactions and their cancellation, event history, the serial port and its settings, receipts
 * and terminal reset. Every reply type comes from the DataContract namespace, which the client
 * reuses.
 */
using System;
using System.ServiceModel;
using Rallaria.CardTerminalCommunicator.DataContract;

namespace Rallaria.CardTerminalCommunicator.Contracts
{
    /// <summary>
    /// The WCF contract that the till and the cashier window call.
    /// </summary>
    [ServiceContract(Namespace = "Rallaria.CardTerminalCommunicator.Contracts/")]
    public interface ICardTerminalProviderService
    {
        [OperationContract]
        GetCardTerminalProviderInfoResponse GetCardTerminalProviderInfo();

        /// <summary>
        /// Both the amount and the transaction type are plain ints rather than enums, and currency
        /// is the last argument.
        /// </summary>
        [OperationContract]
        ExecuteTransactionResponse ExecuteTransaction(string transactionId, int amount, DateTime createdAt, int transactionTypeAsInt, string hash, string currency);

        [OperationContract]
        GetCardTerminalStatusResponse GetCardTerminalStatus();

        [OperationContract]
        GetCardTerminalEventHistoryResponse GetCardTerminalEventHistory();

        [OperationContract]
        CloseConnectionResponse CloseConnection(bool newComPort);

        [OperationContract]
        CancelTransactionResponse CancelTransaction();

        [OperationContract]
        SetBankAuthorizationCodeResponse SetBankAuthorizationCode(string bankAuthorizationCode);

        [OperationContract]
        GetCurrentSerialPortResponse GetCurrentSerialPort();

        /// <summary>
        /// The file path and the key-value separator come with each call, so the caller chooses
        /// which settings file is edited.
        /// </summary>
        [OperationContract]
        UpdateSettingResponse UpdateProviderSetting(string settingsFilePath, string property, string value, string propertyValueSeparator);

        [OperationContract]
        void PrintReceipt(string url);

        [OperationContract]
        void SetPrintReceipt(bool printReceipt);

        [OperationContract]
        void ResetTerminal();
    }
}
