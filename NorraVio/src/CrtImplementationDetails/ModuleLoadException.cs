/*
 * Provides a serializable exception for module load failures. Its constructors pass straight to
 * System.Exception.
 */
using System;

using System.Runtime.Serialization;
using System.Security.Permissions;

namespace CrtImplementationDetails
{
    [Serializable]
	internal class ModuleLoadException : System.Exception
	{
		protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		
		public ModuleLoadException(string message, System.Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Fixed message text for a failure that occurs after the primary one. It ends with a
		/// newline character.
		/// </summary>
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
		
		public ModuleLoadException(string message) : base(message)
		{
		}
	}
}
