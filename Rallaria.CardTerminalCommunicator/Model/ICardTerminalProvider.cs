/*
 * Defines what a card terminal provider must offer: identity and info, status, running and
 * cancelling transactions, event history, connection and serial port handling, bank authorization
 * codes, receipt printing and reset.
 */
using System;

namespace Rallaria.CardTerminalCommunicator.Model
{
    public interface ICardTerminalProvider
    {
        string Id { get; }
        string ProviderName { get; }
        string ProviderAssemblyVersion { get; }
        string ProviderAssemblyName { get; }

        CardTerminalProviderInfo GetInfo();
        CardTerminalStatus GetStatus();

        /// <summary>
        /// Returns a CardTerminalTransaction for the request; transactionType picks one of the five
        /// TransactionType members.
        /// </summary>
        CardTerminalTransaction ExecuteTransaction(string transactionId, int amount, DateTime createdAt, CardTerminalTransaction.TransactionType transactionType, string hash, string currency);
        CardTerminalEventHistory GetEventHistory();

        bool CloseConnection(bool newComPort);

        bool CancelTransaction();
        bool SetBankAuthorizationCode(string bankAuthorizationCode);

        int GetCurrentSerialPort();

        void PrintReceipt(string url);
        void SetPrintReceipt(bool printReceipt);
        void ResetTerminal();
    }
}
