namespace Pr22.Exceptions
{
	/// <summary>
	///     Internal error detected by lower layers.
	/// </summary>
	public class AssertionOccurred : General
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public AssertionOccurred(string message) : base(ErrorCodes.EASSERT, message) { }
	}
}
