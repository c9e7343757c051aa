/*
 * Reply that identifies the card terminal provider by id, name and assembly name and version.
 */
using System.Runtime.Serialization;

namespace Rallaria.CardTerminalCommunicator.DataContract
{


    [DataContract]
    public class GetCardTerminalProviderInfoResponse : Response
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string ProviderName { get; set; }

        [DataMember]
        public string ProviderAssemblyName { get; set; }

        /// <summary>
        /// The version is kept as a string, not as a System.Version.
        /// </summary>
        [DataMember]
        public string ProviderAssemblyVersion { get; set; }


    }
}
