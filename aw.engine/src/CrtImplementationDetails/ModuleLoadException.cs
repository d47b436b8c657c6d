/*
 * Internal serializable exception whose constructors pass straight through to System.Exception,
 * plus one public constant message for a failure nested after the primary one.
 */
using System;
using System.Runtime.Serialization;

namespace CrtImplementationDetails
{
	[Serializable]
	internal class ModuleLoadException : global::System.Exception
	{
		/// <summary>
		/// Being const, this text is copied into every compiled use site, so changing it needs
		/// those callers rebuilt.
		/// </summary>
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

		protected ModuleLoadException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ModuleLoadException(string message, global::System.Exception innerException)
			: base(message, innerException)
		{
		}

		public ModuleLoadException(string message)
			: base(message)
		{
		}
	}
}
