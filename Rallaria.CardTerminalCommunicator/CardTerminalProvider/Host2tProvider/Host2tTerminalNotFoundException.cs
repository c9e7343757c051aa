/*
 * Declares a serializable exception type with no data or behavior of its own; each constructor
 * passes its arguments unchanged to the base Exception.
 */
using System;

namespace Rallaria.CardTerminalCommunicator.CardTerminalProvider.Host2tProvider
{
    [Serializable]
    public class Host2tTerminalNotFoundException : Exception
    {
        public Host2tTerminalNotFoundException()
        {
        }

        public Host2tTerminalNotFoundException(string message) : base(message)
        {
        }

        public Host2tTerminalNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// The runtime formatter calls this constructor to rebuild the exception from stored
        /// serialization data, so the Serializable attribute can round-trip it.
        /// </summary>
        protected Host2tTerminalNotFoundException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
