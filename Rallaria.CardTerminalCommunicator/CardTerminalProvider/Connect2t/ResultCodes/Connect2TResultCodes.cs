/*
 * Defines numeric result codes in groups that start at 100, 200 and 300, plus a three-way
 * transaction outcome. Members without an explicit value count up from the value before them.
 */
namespace Rallaria.CardTerminalCommunicator.CardTerminalProvider.Connect2t.ResultCodes
{
    public enum Connect2TResultCodes
    {
        /// <summary>
        /// Successful has no explicit value, so as the first member it is 0.
        /// </summary>
        Successful,

        GeneralError = 100,
        /// <summary>
        /// ServiceNotResponding is 101, and the run continues up to NoPrinter at 108.
        /// </summary>
        ServiceNotResponding,
        ServiceTimeout,
        BrokeMessage,
        IllegalField,
        MissingField,
        FieldFormatError,
        UnsupportedProtocolVersion,
        NoPrinter,

        /// <summary>
        /// This group runs from 200 to AmountInDecrementHigherThanTotalReservedAmount at 230, so
        /// inserting or reordering a member shifts every later value.
        /// </summary>
        Cancelled = 200,
        ParameterUpdateError,
        SoftwareUpdateError,
        SoftwareUpdateWillReboot,
        SettlementRequired,
        PasswordError,
        FailedToGetTransaction,
        ParametersInvalid,
        GeneralConfigurationError,
        NoCommunication,
        CardNotRead,
        CardNotAllowed,
        TokenAlreadyAcquired,
        TokenAlreadyReleased,
        TokenLimitReached,
        AcquiredTokensExist,
        TokenLocked,
        AmountToHigh,
        TerminalBusy,
        TerminalBlocked,
        PrinterOutOfPaper,
        InvalidUser,
        MobilePayReferenseNotFound,
        MobilePayTransactionAlreadyRefunded,
        MobilePayTechnicalError,
        MobilePayPaymentAlreadyExistAndHasBeenPaid,
        PreauthorizationReferenceInvalid,
        CompletionAmountInvalid,
        DccDataNeededForCompletionCouldNotBeFetched,
        CompletionCurrencyNotTheSameAsInThePreauthorizationTransaction,
        AmountInDecrementHigherThanTotalReservedAmount,

        NetworkError = 300,
        /// <summary>
        /// NetworkTimeout is 301.
        /// </summary>
        NetworkTimeout
    }
    
    /// <summary>
    /// Approved is 0, Declined 1 and Cancelled 2. This Cancelled is separate from
    /// Connect2TResultCodes.Cancelled, which is 200.
    /// </summary>
    public enum TransactionResult
    {
        Approved,
        Declined,
        Cancelled
    }
}
