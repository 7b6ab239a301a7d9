namespace Pr22.Exceptions
{
	/// <summary>
	///     Error during image processing.
	/// </summary>
	public class ImageProcessingFailed : General
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public ImageProcessingFailed(string message) : base(ErrorCodes.EIMGPROC, message) { }
	}
}
