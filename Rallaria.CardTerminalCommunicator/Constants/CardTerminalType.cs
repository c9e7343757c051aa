/*
 * Assigns each supported card terminal kind a fixed integer value, starting at zero.
 */
namespace Rallaria.CardTerminalCommunicator.Constants
{
    public enum CardTerminalType
    {
        HOST2T = 0,
        CONNECT2T = 1,
        BAXI = 2,
        IPOS = 3
    }
}
