namespace Pr22.Exceptions
{
	/// <summary>
	///     Invalid image.
	/// </summary>
	public class InvalidImage : General
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public InvalidImage(string message) : base(ErrorCodes.EINVIMG, message) { }
	}
}
