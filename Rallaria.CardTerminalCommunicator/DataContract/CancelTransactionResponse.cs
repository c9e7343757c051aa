/*
 * Reply to a cancel-transaction request: it adds a cancelled flag to the inherited Success code.
 */
using System.Runtime.Serialization;

namespace Rallaria.CardTerminalCommunicator.DataContract
{
    [DataContract]
    public class CancelTransactionResponse : Response
    {
        [DataMember]
        public bool IsCancelled { get; set; }
    }
}
