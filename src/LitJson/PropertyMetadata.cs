/*
 * Holds a MemberInfo, a Type and an IsField flag; because this is a struct, every copy is
 * independent.
 */
using System;
using System.Reflection;

namespace LitJson
{
	internal struct PropertyMetadata
	{
		public MemberInfo Info;

		public bool IsField;

		public Type Type;
	}
}
