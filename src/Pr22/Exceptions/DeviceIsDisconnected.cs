namespace Pr22.Exceptions
{
	/// <summary>
	///     Device disconnected from computer.
	/// </summary>
	public class DeviceIsDisconnected : General
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public DeviceIsDisconnected(string message) : base(ErrorCodes.EDISCON, message) { }
	}
}
