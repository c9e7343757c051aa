/*
 * Negative process exit codes: -99 for missing administrator rights, -98 for the wrong framework.
 */
namespace Rallaria.CardTerminalCommunicator.Constants
{
    public enum ExitCode
    {
        NoAdminRights = -99,
        WrongFramework = -98,
    }
}
