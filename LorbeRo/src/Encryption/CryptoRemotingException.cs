/*
 * Exception type derived from RemotingException; it adds no fields, so every constructor and the
 * serialization override only forward to the base class.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Remoting;

namespace LorbeRo.Encryption
{
    [Serializable()]
    public class CryptoRemotingException : RemotingException, ISerializable
    {
        public CryptoRemotingException() { }

        public CryptoRemotingException(string message) : base(message) { }

        public CryptoRemotingException(string message, Exception innerException)
            : base(message, innerException) { }

        /// <summary>
        /// Serialization constructor, used when the exception is rebuilt from SerializationInfo
        /// after crossing a remoting or serialization boundary.
        /// </summary>
        protected CryptoRemotingException(SerializationInfo info, StreamingContext context) :
                                 base(info, context) { }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
