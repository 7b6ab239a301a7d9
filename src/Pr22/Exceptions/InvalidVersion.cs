namespace Pr22.Exceptions
{
	/// <summary>
	///     Unsupported firmware.
	/// </summary>
	public class InvalidVersion : General
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public InvalidVersion(string message) : base(ErrorCodes.EVERSION, message) { }
	}
}
