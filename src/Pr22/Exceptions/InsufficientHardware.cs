namespace Pr22.Exceptions
{
	/// <summary>
	///     Option not supported by the device.
	/// </summary>
	public class InsufficientHardware : General
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public InsufficientHardware(string message) : base(ErrorCodes.EWEAKDEV, message) { }
	}
}
