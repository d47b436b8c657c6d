/*
 * Extends ModuleLoadException with a second, nested exception kept beside the inner one, and
 * carries it through serialization and into ToString. GetObjectData stores it under the key
 * "NestedException" and the deserialization constructor reads that same key back, so the two names
 * must stay in step. ToString puts the runtime type, the message, the inner exception text and the
 * nested exception text into one fixed template, with empty text for any part that is null.
 */
using System;
using System.Runtime.Serialization;
using System.Security;

namespace CrtImplementationDetails
{
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

		/// <summary>
		/// Backing field for NestedException; it may be null, and ToString then leaves the nested
		/// block empty.
		/// </summary>
		private global::System.Exception nested;

		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			string name;
			Type returnType = typeof(global::System.Exception);
			
			name = "NestedException";
			
			// SerializationInfo.GetValue throws SerializationException when the key is absent, so
			// data written without this entry cannot be read back.
			NestedException = (global::System.Exception)info.GetValue(name: name, type: returnType);
			
			GC.KeepAlive(this);
		}

		public ModuleLoadExceptionHandlerException(string message, global::System.Exception innerException, global::System.Exception nestedException)
			: base(message, innerException)
		{
			NestedException = nestedException;
		}

		public global::System.Exception NestedException
		{
			get
			{
				return nested;
			}
			set
			{
				nested = value;
			}
		}

		/// <summary>
		/// Example: with no inner exception and a nested exception e, the primary block between its
		/// start and end markers is empty and the nested block holds e.ToString().
		/// </summary>
		public override string ToString()
		{
			object[] args;
			string text, ex;
			if (InnerException != null)
			{
				ex = InnerException.ToString();
			}
			else
			{
				ex = string.Empty;
			}
			
			if (NestedException != null)
			{
				text = NestedException.ToString();
			}
			else
			{
				text = string.Empty;
			}
			
			args = new object[4];
			string text2, text3, text4;
			Type returnType = GetType();
			
			// GetType() gives the runtime type, so a subclass prints its own type name in the {0}
			// slot.
			args[0] = returnType;
			if (Message != null)
			{
				text4 = Message;
			}
			else
			{
				text4 = string.Empty;
			}
			
			args[1] = text4;
			if (ex != null)
			{
				text3 = ex;
			}
			else
			{
				text3 = string.Empty;
			}
			
			args[2] = text3;
			if (text != null)
			{
				text2 = text;
			}
			else
			{
				text2 = string.Empty;
			}
			
			args[3] = text2;
			String a = string.Format(formatString, args);
			GC.KeepAlive(this);
			return a;
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			string name;
			Type returnType;
			// Base data is written first so the standard exception fields travel with the
			// NestedException entry.
			base.GetObjectData(info, context);
			global::System.Exception nestedException;
			returnType = typeof(global::System.Exception);
			
			nestedException = NestedException;
			
			name = "NestedException";
			info.AddValue(name: name, value: nestedException, type: returnType);
			GC.KeepAlive(this);
		}
	}
}
