/*
 * Supplies the key names and the key-value separator for Host2T configuration entries as string
 * properties. Each getter returns a constant literal, so callers can compare or build "key=value"
 * text against these names.
 */
namespace Rallaria.CardTerminalCommunicator.Constants
{
    public static class ConfigurationHost2tConstants
    {
        /// <summary>
        /// The "ComPort" key holds the serial port setting. The first six key names and the
        /// separator match those in the iPOS constants exactly.
        /// </summary>
        public static string PropertyNameSerialPort
        {
            get { return "ComPort"; }
        }

        public static string PropertyNameHashKey1
        {
            get { return "Key1"; }
        }

        public static string PropertyNameHashKey2
        {
            get { return "Key2"; }
        }

        public static string PropertyNameTerminalId
        {
            get { return "TerminalId"; }
        }

        public static string PropertyNamePassword
        {
            get { return "Password"; }
        }

        public static string PropertyNameLastValidCallDateTime
        {
            get { return "LastValidCallDateTime"; }
        }

        public static string PopertyValueSeparator
        {
            get { return "="; }
        }

        /// <summary>
        /// The last three properties lack the PropertyName prefix but still return key names, not
        /// values.
        /// </summary>
        public static string BaudRate
        {
            get { return "BaudRate"; }
        }

        public static string Connect2tLogMode
        {
            get { return "Connect2tLogMode"; }
        }

        public static string RallariaLogMode
        {
            get { return "RallariaLogMode"; }
        }
    }
}
