/*
 * Attribute that stores one fixed text, which DescriptionStringEnum reads back from enum members.
 */
using System;

namespace Rallaria.CardTerminalCommunicator.CardTerminalProvider.Base
{
    public class StringDescriptionAttribute : System.Attribute
    {
        private string _value;

        public StringDescriptionAttribute(string value)
        {
            _value = value;
        }

        public string Value
        {
            get { return _value; }
        }

    }
}
