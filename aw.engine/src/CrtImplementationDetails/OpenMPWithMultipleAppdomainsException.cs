/*
 * Serializable exception with only a parameterless constructor and the deserialization
 * constructor, so it carries the base default message.
 */
using System;
using System.Runtime.Serialization;

namespace CrtImplementationDetails
{
	[Serializable]
	internal class OpenMPWithMultipleAppdomainsException : global::System.Exception
	{
		protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public OpenMPWithMultipleAppdomainsException()
		{
		}
	}
}
