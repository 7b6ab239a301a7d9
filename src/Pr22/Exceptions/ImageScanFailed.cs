namespace Pr22.Exceptions
{
	/// <summary>
	///     Scanning failed.
	/// </summary>
	public class ImageScanFailed : General
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public ImageScanFailed(string message) : base(ErrorCodes.ECAPTURE, message) { }
	}
}
