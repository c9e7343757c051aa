/*
 * Reply that reports the serial port number currently in use.
 */
using System.Runtime.Serialization;

namespace Rallaria.CardTerminalCommunicator.DataContract
{
    [DataContract]
    public class GetCurrentSerialPortResponse : Response
    {
        [DataMember]
        public int Port { get; set; }
    }
}
