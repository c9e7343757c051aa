/*
 * Supplies the key names and separator for iPOS configuration entries. Every string equals its
 * Host2T counterpart, so the two kinds share key spelling.
 */
namespace Rallaria.CardTerminalCommunicator.Constants
{
    public static class ConfigurationIposConstants
    {
        public static string PropertyNameSerialPort
        {
            get { return "ComPort"; }
        }

        public static string PropertyNameHashKey1
        {
            get { return "Key1";}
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

        /// <summary>
        /// Joins key and value, so a terminal id entry reads "TerminalId=" followed by its value.
        /// </summary>
        public static string PopertyValueSeparator
        {
            get { return "="; }
        }
    }
}
