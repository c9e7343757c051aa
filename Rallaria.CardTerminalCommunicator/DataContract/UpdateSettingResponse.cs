/*
 * Reply to a setting update, with a set indicator that is an int, not a bool.
 */
using System.Runtime.Serialization;

namespace Rallaria.CardTerminalCommunicator.DataContract
{
    [DataContract]
    public class UpdateSettingResponse : Response
    {
        [DataMember]
        public int IsSet { get; set; }
    }
}
