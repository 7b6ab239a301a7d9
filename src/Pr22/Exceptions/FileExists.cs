namespace Pr22.Exceptions
{
	/// <summary>
	///     File exists.
	/// </summary>
	public class FileExists : FileException
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public FileExists(string message) : base(ErrorCodes.EEXIST, message) { }
	}
}
