/*
 * The update report XML path is relative, so it resolves against the current working directory.
 */
namespace Rallaria.CardTerminalCommunicator.Constants
{
    public static class UpdateConstants
    {
        public static string XmlReportPath => ".\\UpdateReport.xml";
    }
}
