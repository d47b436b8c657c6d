/*
 * Assembly-level, multiply applicable attribute whose constructor receives one string and retains
 * nothing.
 */
using System;

namespace vc.cppcli.attributes.j
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal class CppInlineNamespaceAttribute : Attribute
	{
		public CppInlineNamespaceAttribute(string A_0)
		{
		}
	}
}
