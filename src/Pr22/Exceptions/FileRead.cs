namespace Pr22.Exceptions
{
	/// <summary>
	///     Cannot read file.
	/// </summary>
	public class FileRead : FileException
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public FileRead(string message) : base(ErrorCodes.EREAD, message) { }
	}
}
