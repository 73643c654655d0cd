/*
 * Declares a serializable exception with no message or state of its own; its constructors pass
 * only serialization data to the base.
 */
using System;

using System.Runtime.Serialization;
using System.Security.Permissions;

namespace CrtImplementationDetails
{
	[Serializable]
	internal class OpenMPWithMultipleAppdomainsException : System.Exception
	{
		protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public OpenMPWithMultipleAppdomainsException()
		{
		}
	}
}
