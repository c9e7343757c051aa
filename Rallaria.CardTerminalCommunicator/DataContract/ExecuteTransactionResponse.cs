/*
 * Reply to an execute-transaction request that carries the terminal's full transaction record,
 * including card, terminal, authorization and receipt data, next to the inherited Success code.
 * Enumerated values travel as plain ints, and date and time stamps travel as separate strings. No
 * member sets an Order, so DataContractSerializer writes Success first and then these members in
 * alphabetical order, not in declaration order.
 */
using System;
using System.Runtime.Serialization;

namespace Rallaria.CardTerminalCommunicator.DataContract
{
    [DataContract]
    public class ExecuteTransactionResponse: Response
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public DateTime CreatedAtDateTimeClientSide { get; set; }

        /// <summary>
        /// The card number is held in two forms, this encrypted one and TruncatedPan; neither is
        /// derived from the other here.
        /// </summary>
        [DataMember]
        public string EncryptedPan { get; set; }

        /// <summary>
        /// Kind of transaction, stored as a raw int so that no enum type has to be shared with
        /// clients.
        /// </summary>
        [DataMember]
        public int TypeAsInt { get; set; }

        /// <summary>
        /// A whole-number amount in öre, with no fractional part; an int caps it at int.MaxValue.
        /// </summary>
        [DataMember]
        public int AmountInOre { get; set; }

        /// <summary>
        /// Transaction outcome stored as an int code, separate from the inherited Success and from
        /// ErrorCode.
        /// </summary>
        [DataMember]
        public int TransactionResultAsInt { get; set; }

        [DataMember]
        public string TransactionConditionCode { get; set; }

        [DataMember]
        public string TruncatedPan { get; set; }

        [DataMember]
        public string CompleteAnswer { get; set; }

        /// <summary>
        /// Date and time arrive as two unparsed strings, unlike CreatedAtDateTimeClientSide, which
        /// is a DateTime.
        /// </summary>
        [DataMember]
        public string TimeStampDate { get; set; }

        [DataMember]
        public string TimeStampTime { get; set; }

        [DataMember]
        public string ResponseCode { get; set; }

        /// <summary>
        /// The numeric error sits beside the text in ErrorMessage; the two are set independently.
        /// </summary>
        [DataMember]
        public int ErrorCode { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public string Provider { get; set; }

        [DataMember]
        public string TerminalType { get; set; }

        [DataMember]
        public string TerminalId { get; set; }

        [DataMember]
        public string MerchantId { get; set; }

        /// <summary>
        /// PIN use is carried as an int rather than a bool.
        /// </summary>
        [DataMember]
        public int PinUsed { get; set; }

        [DataMember]
        public string AccountType { get; set; }

        [DataMember]
        public string Bank { get; set; }

        [DataMember]
        public string ReferenceNumber { get; set; }

        [DataMember]
        public string Aid { get; set; }

        [DataMember]
        public string CardName { get; set; }

        [DataMember]
        public string ExpiryDate { get; set; }

        [DataMember]
        public string Tsi { get; set; }

        [DataMember]
        public string Tvr { get; set; }

        [DataMember]
        public string AuthEntity { get; set; }

        [DataMember]
        public string AuthMethod { get; set; }

        [DataMember]
        public string BatchNumber { get; set; }

        [DataMember]
        public string CardEntryMode { get; set; }

        [DataMember]
        public string IdentificationMode { get; set; }

        [DataMember]
        public int SwedbankFlag { get; set; }

        [DataMember]
        public string ReceiptNumber { get; set; }

        [DataMember]
        public string AuthorizationIdentificationResponse { get; set; }

        [DataMember]
        public string SpdhResponseCode { get; set; }

        [DataMember]
        public string AuthNumber { get; set; }

        /// <summary>
        /// Merchant and customer receipt text are kept as two separate strings.
        /// </summary>
        [DataMember]
        public string MerchantReceiptData { get; set; }

        [DataMember]
        public string CustomerReceiptData { get; set; }

    }
}
