/*
 * Serializable exception whose public constructor sets no message or inner exception, so it
 * reports only its type and the base default message.
 */
using System;
using System.Runtime.Serialization;
using System.Security;

namespace CrtImplementationDetails {
#pragma warning disable S3925 // "ISerializable" should be implemented correctly
    [Serializable()]
    class OpenMPWithMultipleAppdomainsException : System.Exception {
        protected
            OpenMPWithMultipleAppdomainsException(SerializationInfo i_Info, StreamingContext i_Context) : base(i_Info, i_Context) {
        }

        public
            OpenMPWithMultipleAppdomainsException() { }
    }
#pragma warning restore S3925 // "ISerializable" should be implemented correctly
}
