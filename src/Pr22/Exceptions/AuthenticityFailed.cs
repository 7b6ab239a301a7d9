namespace Pr22.Exceptions
{
	/// <summary>
	///     Authenticity failed.
	/// </summary>
	public class AuthenticityFailed : General
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public AuthenticityFailed(string message) : base(ErrorCodes.EAUTH, message) { }
	}
}
