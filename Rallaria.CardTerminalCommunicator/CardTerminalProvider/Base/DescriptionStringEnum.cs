/*
 * Reads the text attached to an enum member by StringDescriptionAttribute, using reflection on the
 * enum field that has the member's name.
 */
using System;

namespace Rallaria.CardTerminalCommunicator.CardTerminalProvider.Base
{
    public static class DescriptionStringEnum
    {
        #region string Value
        /// <summary>
        /// Returns the Value of the first attribute found, or null when the member has no
        /// StringDescriptionAttribute.
        /// </summary>
        public static string GetStringDescription(Enum value)
        {
            string output = null;
            Type type = value.GetType();
            //Look for our 'StringDescriptionAttribute' in the field's custom attributes
            System.Reflection.FieldInfo fi = type.GetField(value.ToString());
            StringDescriptionAttribute[] attrs =
               fi.GetCustomAttributes(typeof(StringDescriptionAttribute),
                                       false) as StringDescriptionAttribute[];
            if (attrs.Length > 0)
            {
                output = attrs[0].Value;
            }
            return output;
        }

        #endregion
    }
}
