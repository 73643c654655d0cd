/*
 * Three serializable exception types for module-load failures and general errors, each passing its
 * message, inner exception or serialized state straight to System.Exception.
 * ModuleLoadExceptionHandlerException adds a second, nested exception beside the inner one. Its
 * GetObjectData writes that exception under the key "NestedException" and its serialization
 * constructor reads the same key back, so both sides must keep that name and type.
 */
using System;
using System.Security;
using System.Runtime.Serialization;


namespace CrtImplementationDetails {
#pragma warning disable S3925 // "ISerializable" should be implemented correctly
    [Serializable()]
    class Exception : System.Exception {
        protected
            Exception(SerializationInfo i_Info, StreamingContext i_Context) : base(i_Info, i_Context) {
        }

        public
            Exception(string message, System.Exception innerException) : base(message, innerException) {
        }

        public
            Exception(string message) : base(message) {
        }
    }

    [Serializable]
    internal class ModuleLoadException : System.Exception {
        protected
            ModuleLoadException(SerializationInfo i_Info, StreamingContext i_Context) : base(i_Info, i_Context) {
        }

        public
            ModuleLoadException(string message, System.Exception innerException) : base(message, innerException) {
        }

        public
            ModuleLoadException(string message) : base(message) {
        }



        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
    }

    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException {
        /// <summary>
        /// The primary failure goes to InnerException through the base constructor; nestedException
        /// is the later failure and may be null.
        /// </summary>
        public
            ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException)
            : base(message, innerException) {
            NestedException = nestedException;
        }


        protected
            ModuleLoadExceptionHandlerException(SerializationInfo i_Info, StreamingContext i_Context)
            : base(i_Info, i_Context) {
            // GetValue throws SerializationException when the stream holds no "NestedException"
            // entry, so the data must come from this type's GetObjectData.
            NestedException = (System.Exception)i_Info.GetValue("NestedException", typeof(System.Exception));
        }

        public override string ToString() {
            // A missing inner or nested exception prints as an empty block rather than failing.
            string innerException = InnerException != null ? InnerException.ToString() : string.Empty;
            string nestedException = NestedException != null ? NestedException.ToString() : string.Empty;

            // For a nested-only failure the text is the type name and message, an empty primary
            // block, then the nested exception's own ToString between its markers.
            return String.Format("\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n", GetType(), Message ?? string.Empty, innerException, nestedException);
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);

            info.AddValue("NestedException", NestedException, typeof(System.Exception));
        }

        public System.Exception NestedException { get; set; }
    }
#pragma warning restore S3925 // "ISerializable" should be implemented correctly
}
