/*
 * SwissSign certificate kinds: production class 3, test class 3 or user; None is the default.
 */
namespace Brarebex.EvdaDor.Cryptography
{
	public enum SwissSignCertificateType
	{
		None,

		ProductionClass3,

		TestClass3,

		User
	}
}
