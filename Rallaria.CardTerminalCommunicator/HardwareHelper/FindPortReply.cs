/*
 * Result of a port search: whether a terminal answered, and its port number.
 */
namespace Rallaria.CardTerminalCommunicator.HardwareHelper
{
    public struct FindPortReply
    {
        public bool Found;
        public int? PortNumber;
    }
}
