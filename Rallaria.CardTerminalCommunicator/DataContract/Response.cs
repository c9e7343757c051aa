/*
 * Abstract base for every reply type here, which gives each of them a Success code.
 */
using System.Runtime.Serialization;

namespace Rallaria.CardTerminalCommunicator.DataContract
{
    [DataContract]
    public abstract class Response
    {
        /// <summary>
        /// An int, not a bool; the serializer writes it before the members of any derived class.
        /// </summary>
        [DataMember]
        public int Success { get; set; }
    }

}
