using System;

namespace Pr22.Exceptions
{
	/// <summary>
	///     No such device.
	/// </summary>
	public class NoSuchDevice : General
	{
		/// <summary>
		///     Creates an Exception with a message.
		/// </summary>
		/// <param name="message">The Exception message.</param>
		public NoSuchDevice(string message) : base(ErrorCodes.ENODEV, message) { }
	}
}
