namespace Pr22.Exceptions
{
	/// <summary>
	///     Cannot write to file.
	/// </summary>
	public class FileWrite : FileException
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public FileWrite(string message) : base(ErrorCodes.EWRITE, message) { }
	}
}
