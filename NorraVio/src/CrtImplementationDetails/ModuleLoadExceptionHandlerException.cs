/*
 * Extends the module load exception to carry a second, nested exception beside the primary
 * InnerException. The nested exception is kept through serialization and printed with the primary
 * one in ToString. The serialization constructor and GetObjectData must use the same
 * "NestedException" key, or the value is lost on a round trip.
 */
using System;

using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;

namespace CrtImplementationDetails
{
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            NestedException = (System.Exception)info.GetValue("NestedException", typeof(System.Exception));
        }
        
        public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException) : base(message, innerException)
        {
            NestedException = nestedException;
        }

        public System.Exception NestedException { get; set; }

        public override string ToString()
        {
            // A null inner or nested exception prints as an empty section, so the start and end
            // markers for both always appear.
            return string.Format("\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n", new object[] { GetType(), Message, (InnerException != null) ? InnerException.ToString() : string.Empty, (NestedException != null) ? NestedException.ToString() : string.Empty });
        }

        [SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Stored with declared type System.Exception, the same type the deserializing
            // constructor asks for when it reads the value back.
            info.AddValue("NestedException", NestedException, typeof(System.Exception));
        }
    }
}
