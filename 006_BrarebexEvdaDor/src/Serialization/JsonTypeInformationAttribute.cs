using System;

namespace Brarebex.EvdaDor.Serialization
{
	/// <summary>
	/// Marks a base type whose concrete type is written to JSON with the value (the type name the
	/// serializers add with TypeNameHandling.Auto), so the value is read back as that type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
	public sealed class JsonTypeInformationAttribute : Attribute
	{
	}
}
