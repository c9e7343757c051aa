/*
 * Reads the text attached to an enum member by StringValueAttribute, using reflection on the enum
 * field that has the member's name.
 */
using System;

namespace Rallaria.CardTerminalCommunicator.CardTerminalProvider.Base
{
    public static class ValueStringEnum
    {
        #region string Value
        /// <summary>
        /// Returns the Value of the first attribute found, or null when the member carries no
        /// StringValueAttribute.
        /// </summary>
        public static string GetStringValue(Enum value)
        {
            string output = null;
            Type type = value.GetType();
            //Look for our 'StringValueAttribute' in the field's custom attributes
            System.Reflection.FieldInfo fi = type.GetField(value.ToString());
            StringValueAttribute[] attrs =
               fi.GetCustomAttributes(typeof(StringValueAttribute),
                                       false) as StringValueAttribute[];
            if (attrs.Length > 0)
            {
                output = attrs[0].Value;
            }
            return output;
        }

        #endregion
    }
}
