/*
 * Holds the same id, name and assembly name and version that ICardTerminalProvider exposes, as
 * returned by its GetInfo.
 */
namespace Rallaria.CardTerminalCommunicator.Model
{
    public class CardTerminalProviderInfo
    {
        public string Id { get; set; }
        public string ProviderName { get; set; }
        public string ProviderAssemblyName { get; set; }
        public string ProviderAssemblyVersion { get; set; }
    }
}
