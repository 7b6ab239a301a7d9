namespace Pr22.Exceptions
{
	/// <summary>
	///     Timeout occured during a capturing process.
	/// </summary>
	public class FunctionTimedOut : General
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public FunctionTimedOut(string message) : base(ErrorCodes.ETIMEDOUT, message) { }
	}
}
