namespace Pr22.Exceptions
{
	/// <summary>
	///     Cannot open file.
	/// </summary>
	public class FileOpen : FileException
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public FileOpen(string message) : base(ErrorCodes.EOPEN, message) { }
	}
}
