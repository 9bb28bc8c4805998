using System;

namespace Brarebex.EvdaDor.MessageTracking
{
	/// <summary>
	/// Declares for which mail directions a module is made.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
	public sealed class MailDirectionsAttribute : Attribute
	{
		/// <summary>
		/// Gets the directions the module handles.
		/// </summary>
		public MailDirections MailDirections { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="MailDirectionsAttribute"/> class.
		/// </summary>
		/// <param name="mailDirections">The directions the module handles.</param>
		public MailDirectionsAttribute(MailDirections mailDirections)
		{
			MailDirections = mailDirections;
		}
	}
}
