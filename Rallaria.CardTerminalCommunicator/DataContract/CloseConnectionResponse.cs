/*
 * Reply to a close-connection request: it adds a closed flag to the inherited Success code.
 */
using System.Runtime.Serialization;

namespace Rallaria.CardTerminalCommunicator.DataContract
{
    [DataContract]
    public class CloseConnectionResponse : Response
    {
        [DataMember]
        public bool IsClosed { get; set; }
    }
}
