/*
 * Internal serializable exception that adds nothing to System.Exception: each constructor forwards
 * its arguments unchanged to the matching base constructor, and the protected one is the
 * deserialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace CrtImplementationDetails
{
	[Serializable]
	internal class Exception : global::System.Exception
	{
		protected Exception(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public Exception(string message, global::System.Exception innerException)
			: base(message, innerException)
		{
		}

		public Exception(string message)
			: base(message)
		{
		}
	}
}
