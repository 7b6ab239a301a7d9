namespace Pr22.Exceptions
{
	/// <summary>
	///     Basic class of the file handling exceptions.
	/// </summary>
	public class FileException : General
	{
		/// <summary>
		///     Creates an Exception with a specified code and message.
		/// </summary>
		/// <param name="code">Error code.</param>
		/// <param name="message">The Exception message.</param>
		public FileException(ErrorCodes code, string message) : base(code, message) { }
	}
}
