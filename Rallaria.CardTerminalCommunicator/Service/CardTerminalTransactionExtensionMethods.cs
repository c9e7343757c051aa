/*
 * Builds the response a client receives after ExecuteTransaction, from the transaction model the
 * provider returns. Text fields go through a null-to-empty check, and enum values are sent as
 * their underlying integers. The timestamp is split into separate date and time strings, and the
 * PIN flag becomes 1 or 0. The service casts the int it receives to a TransactionType before
 * calling the provider, and TypeAsInt casts it back, so a client gets back the same kind of number
 * it sent.
 */
using System;

namespace Rallaria.CardTerminalCommunicator.Service
{
    using DataContract;
    using Model;

    /// <summary>
    /// Keeps no state: each call reads only the transaction passed in and builds a fresh response
    /// object, and a null transaction throws at the first field read.
    /// </summary>
    public static class CardTerminalTransactionExtensionMethods
    {
        /// <summary>
        /// Null text fields become empty strings so the client always receives a value; fields
        /// copied without this check may still arrive null.
        /// </summary>
        public static ExecuteTransactionResponse ConvertToExecuteTransactionResponse(this CardTerminalTransaction transaction)
        {
            // Because IsNullOrEmpty is the test, only null actually changes: a null Id gives "",
            // "" stays "", and "A1" stays "A1". ToShortDateString and ToShortTimeString format
            // with the current culture, so the same TimeStamp can read differently on hosts with
            // other regional settings, and the short time pattern normally leaves out seconds.
            // AuthNumber is filled from RetrievalReferenceNumber and CustomerReceiptData from
            // CardHolderReceiptData, so names differ between model and contract. Success is 1
            // whatever TransactionResult holds, so clients must read TransactionResultAsInt and
            // ErrorCode to learn the outcome.
            return new ExecuteTransactionResponse
            {
                Id = String.IsNullOrEmpty(transaction.Id) ? String.Empty : transaction.Id,
                AccountType = String.IsNullOrEmpty(transaction.AccountType) ? String.Empty : transaction.AccountType,
                Bank = String.IsNullOrEmpty(transaction.Bank) ? String.Empty : transaction.Bank,
                ReferenceNumber = String.IsNullOrEmpty(transaction.ReferenceNumber) ? String.Empty : transaction.ReferenceNumber,
                Aid = String.IsNullOrEmpty(transaction.Aid) ? String.Empty : transaction.Aid,
                CardName = String.IsNullOrEmpty(transaction.CardName) ? String.Empty : transaction.CardName,
                ExpiryDate = String.IsNullOrEmpty(transaction.ExpiryDate) ? String.Empty : transaction.ExpiryDate,
                CreatedAtDateTimeClientSide = transaction.CreatedAtDateTimeClientSide,
                Tsi = String.IsNullOrEmpty(transaction.Tsi) ? String.Empty : transaction.Tsi,
                Tvr = String.IsNullOrEmpty(transaction.Tvr) ? String.Empty : transaction.Tvr,
                AuthEntity = String.IsNullOrEmpty(transaction.AuthEntity) ? String.Empty : transaction.AuthEntity,
                AuthMethod = String.IsNullOrEmpty(transaction.AuthMethod) ? String.Empty : transaction.AuthMethod,
                BatchNumber = String.IsNullOrEmpty(transaction.BatchNumber) ? String.Empty : transaction.BatchNumber,
                CardEntryMode = String.IsNullOrEmpty(transaction.CardEntryMode) ? String.Empty : transaction.CardEntryMode,
                EncryptedPan = String.IsNullOrEmpty(transaction.EncryptedPan) ? String.Empty : transaction.EncryptedPan,
                IdentificationMode = String.IsNullOrEmpty(transaction.IdentificationMode) ? String.Empty : transaction.IdentificationMode,
                SwedbankFlag = transaction.SwedbankFlag,
                TypeAsInt = (int)transaction.Type,
                AmountInOre = transaction.AmountInOre,
                TransactionResultAsInt = (int)transaction.TransactionResult,
                TransactionConditionCode = String.IsNullOrEmpty(transaction.TransactionConditionCode) ? String.Empty : transaction.TransactionConditionCode,
                TruncatedPan = String.IsNullOrEmpty(transaction.TruncatedPan) ? String.Empty : transaction.TruncatedPan,
                ReceiptNumber = String.IsNullOrEmpty(transaction.ReceiptNumber) ? String.Empty : transaction.ReceiptNumber,
                CompleteAnswer = String.IsNullOrEmpty(transaction.CompleteAnswer) ? String.Empty : transaction.CompleteAnswer,
                AuthorizationIdentificationResponse = String.IsNullOrEmpty(transaction.AuthorizationIdentificationResponse) ? String.Empty : transaction.AuthorizationIdentificationResponse,
                TimeStampDate = transaction.TimeStamp.ToShortDateString(),
                TimeStampTime = transaction.TimeStamp.ToShortTimeString(),
                SpdhResponseCode = String.IsNullOrEmpty(transaction.SpdhResponseCode) ? String.Empty : transaction.SpdhResponseCode,
                ResponseCode = String.IsNullOrEmpty(transaction.ResponseCode) ? String.Empty : transaction.ResponseCode,
                ErrorCode = transaction.ErrorCode,
                ErrorMessage = String.IsNullOrEmpty(transaction.ErrorMessage) ? String.Empty : transaction.ErrorMessage,
                AuthNumber = transaction.RetrievalReferenceNumber,
                Provider = String.IsNullOrEmpty(transaction.Provider) ? String.Empty : transaction.Provider,
                TerminalType = String.IsNullOrEmpty(transaction.TerminalType) ? String.Empty : transaction.TerminalType,
                TerminalId = String.IsNullOrEmpty(transaction.TerminalId) ? String.Empty : transaction.TerminalId,
                MerchantId = String.IsNullOrEmpty(transaction.MerchantId) ? String.Empty : transaction.MerchantId,
                MerchantReceiptData = transaction.MerchantReceiptData,
                CustomerReceiptData = transaction.CardHolderReceiptData,
                PinUsed = transaction.PinUsed ? 1 : 0,
                Success = 1
            };
        }
    }
}
