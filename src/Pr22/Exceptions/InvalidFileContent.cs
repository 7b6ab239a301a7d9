namespace Pr22.Exceptions
{
	/// <summary>
	///     Invalid format of file.
	/// </summary>
	public class InvalidFileContent : FileException
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public InvalidFileContent(string message) : base(ErrorCodes.EFILE, message) { }
	}
}
