/*
 * Names who a receipt is meant for, the cardholder or the merchant, with Unknown as the zero value
 * that an unset field takes.
 */
using Bambora.Connect2T;
using Rallaria.CardTerminalCommunicator.CardTerminalProvider.Base;
using Rallaria.CardTerminalCommunicator.CardTerminalProvider.Connect2t.ResultCodes;
using Rallaria.CardTerminalCommunicator.Constants;

namespace Rallaria.CardTerminalCommunicator.CardTerminalProvider.Connect2t
{
    internal enum ReceiptRecieverType
    {
        Unknown = 0,
        CardHolderReceipt = 1,
        MerchantReceipt = 2
    }
}
