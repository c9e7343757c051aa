using System;

namespace Rallaria.CardTerminalCommunicator.CardTerminalProvider.Base
{
    /// <summary>
    /// Simple attribute class for storing String Values
    /// </summary>
    public class StringValueAttribute : System.Attribute
    {
        private string _value;
        /// <summary>
        /// Label text attached to an enum field and read by ValueStringEnum.GetStringValue.
        /// </summary>
        public StringValueAttribute(string value)
        {
            _value = value;
        }

        public string Value
        {
            get { return _value; }
        }

    }
}
