/*
 * Exception type for this client library. It offers the standard four constructors, including the
 * protected one that rebuilds an instance from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace Dalnonix.Lorlatix.Client.Models
{
    [Serializable]
    public class LorlatixException : Exception
    {
        public LorlatixException()
        {
        }

        public LorlatixException(string message) : base(message)
        {
        }

        public LorlatixException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Used with [Serializable] so that formatter-based serialization can restore the exception
        /// from its stored data.
        /// </summary>
        protected LorlatixException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
