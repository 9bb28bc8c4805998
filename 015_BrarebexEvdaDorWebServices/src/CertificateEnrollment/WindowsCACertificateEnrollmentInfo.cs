/*
 * Concrete type for WindowsCAEnrollmentInfo; it adds no members and inherits all its fields.
 */
using System;

namespace Brarebex.EvdaDor.WebServices.CertificateEnrollment
{
	[Serializable]
	// ReSharper disable once ClassNeverInstantiated.Global
	public sealed class WindowsCACertificateEnrollmentInfo : WindowsCAEnrollmentInfo
	{
	}
}
