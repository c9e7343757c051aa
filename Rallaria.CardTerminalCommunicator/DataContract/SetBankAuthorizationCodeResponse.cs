/*
 * Reply to setting a bank authorization code, adding a flag that says whether it was set.
 */
using System.Runtime.Serialization;

namespace Rallaria.CardTerminalCommunicator.DataContract
{
    [DataContract]
    public class SetBankAuthorizationCodeResponse : Response
    {
        [DataMember]
        public bool IsSet { get; set; }
    }
}
