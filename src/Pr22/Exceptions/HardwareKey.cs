namespace Pr22.Exceptions
{
	/// <summary>
	///     Missing or wrong hardware lock.
	/// </summary>
	public class HardwareKey : General
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public HardwareKey(string message) : base(ErrorCodes.EHWKEY, message) { }
	}
}
