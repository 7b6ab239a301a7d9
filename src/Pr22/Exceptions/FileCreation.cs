namespace Pr22.Exceptions
{
	/// <summary>
	///     Cannot create file.
	/// </summary>
	public class FileCreation : FileException
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public FileCreation(string message) : base(ErrorCodes.ECREAT, message) { }
	}
}
