namespace Brarebex.EvdaDor.Disclaimer
{
	/// <summary>
	/// The file format of a disclaimer image.
	/// </summary>
	public enum DisclaimerImageFormat
	{
		Png,
		Jpeg,
		Gif
	}
}
