/*
 * Exception that carries only a message and can be rebuilt from SerializationInfo through its
 * protected constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Quavono.Framework
{
    [Serializable]
    public class LockAcquisitionException : Exception
    {
        public LockAcquisitionException(string message) : base(message)
        {
        }

        protected LockAcquisitionException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
        }
    }
}
