/*
 * Exception thrown when another instance already holds the single-instance mutex; it provides the
 * standard exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace SingleAppInstance
{
    [Serializable]
    public class AppAlreadyRunningException : Exception
    {
        public AppAlreadyRunningException()
        {
        }

        public AppAlreadyRunningException(string message)
            : base(message)
        {
        }

        public AppAlreadyRunningException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor, paired with the Serializable attribute, so the exception can
        /// be rebuilt from serialized data.
        /// </summary>
        protected AppAlreadyRunningException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
