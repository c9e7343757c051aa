/*
 * Carries one terminal transaction: the request (type, amount, id, creation time), its result and
 * error details, and the card, authorization and receipt data reported back.
 * ICardTerminalProvider.ExecuteTransaction returns one of these.
 */
using System;

namespace Rallaria.CardTerminalCommunicator.Model
{
    public class CardTerminalTransaction
    {
        /// <summary>
        /// Members are numbered explicitly from 1, so a default or unset TransactionType is 0,
        /// which matches no named member.
        /// </summary>
        public enum TransactionType
        {
            Purchase = 1,
            Refund = 2,
            Settle = 3,
            PurchaseWithManualEntryOfPan = 4,
            RefundWithManualEntryOfPan = 5
        }

        /// <summary>
        /// Members take implicit values 0 to 4, so an unset TransactionResult reads as Failed, not
        /// Uknown.
        /// </summary>
        public enum TerminalTransactionResult
        {
            Failed,
            Succeeded,
            Cancel,
            Error,
            Uknown
        }

        /// <summary>
        /// Success is a separate flag, and nothing in this class keeps it in step with
        /// TransactionResult, so code reading one should not assume the other.
        /// </summary>
        public bool Success { get; set; }
        public string Id { get; set; }
        public DateTime CreatedAtDateTimeClientSide { get; set; }
        /// <summary>
        /// Whole units in an int, so no fractions, and nothing above 2,147,483,647.
        /// </summary>
        public int AmountInOre { get; set; }
        public TerminalTransactionResult TransactionResult { get; set; }
        public string TransactionConditionCode { get; set; }
        public string TruncatedPan { get; set; }
        public string EncryptedPan { get; set; }
        public string CompleteAnswer { get; set; }
        public DateTime TimeStamp { get; set; }
        public string ResponseCode { get; set; }
        public TransactionType Type { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }

        public String Provider { get; set; }
        public String TerminalType { get; set; }
        public String TerminalId { get; set; }
        public String MerchantId { get; set; }
        public Boolean PinUsed { get; set; }
        public String AccountType { get; set; }
        public String Bank { get; set; }
        public String ReferenceNumber { get; set; }
        public String Aid { get; set; }
        public String AuthEntity { get; set; }
        public String AuthMethod { get; set; }
        public String BatchNumber { get; set; }
        public String CardName { get; set; }
        public String CardEntryMode { get; set; }
        public String ExpiryDate { get; set; }
        public String IdentificationMode { get; set; }
        public String Tsi { get; set; }
        public String Tvr { get; set; }
        public String RetrievalReferenceNumber { get; set; }
        public Int32 SwedbankFlag { get; set; }
        public String AuthorizationIdentificationResponse { get; set; }
        public String ReceiptNumber { get; set; }
        public String SpdhResponseCode { get; set; }
        public String MerchantReceiptData { get; set; }
        public String CardHolderReceiptData { get; set; }
    }
}
