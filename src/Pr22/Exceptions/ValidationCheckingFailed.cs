namespace Pr22.Exceptions
{
	/// <summary>
	///     Failed to perform validation check.
	/// </summary>
	public class ValidationCheckingFailed : General
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public ValidationCheckingFailed(string message) : base(ErrorCodes.ECHECK, message) { }
	}
}
