using System;

namespace Talverio.Api
{
	/// <summary>
	/// Holds the string form that an enum member carries.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class EnumStringValue : Attribute
	{
		public EnumStringValue (string value)
		{
			Value = value;
		}

		public string Value { get; private set; }
	}
}
