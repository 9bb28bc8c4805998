/*
 * Immutable wrapper around a single disclaimer image name string.
 */
namespace Brarebex.EvdaDor.Disclaimer
{
	public class DisclaimerImageName
	{
		public DisclaimerImageName(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}
}
