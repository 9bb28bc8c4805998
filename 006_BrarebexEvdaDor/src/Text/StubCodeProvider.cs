using JetBrains.Annotations;
using Microsoft.CSharp;

namespace Brarebex.EvdaDor.Text
{
	/// <summary>
	/// This is required for Razor.
	/// It is never used because we are compiling the templates ourselves.
	/// </summary>
	[UsedImplicitly]
	internal sealed class StubCodeProvider : CSharpCodeProvider
	{
	}
}
