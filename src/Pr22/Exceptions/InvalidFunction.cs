namespace Pr22.Exceptions
{
	/// <summary>
	///     Invalid function.
	/// </summary>
	public class InvalidFunction : General
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public InvalidFunction(string message) : base(ErrorCodes.EINVFUNC, message) { }
	}
}
