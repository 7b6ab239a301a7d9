using System;

namespace Pr22.Exceptions
{
	/// <summary>
	///     Scanner / Card connection lost.
	/// </summary>
	public class CommunicationError : General
	{
		/// <summary>
		///     Creates an Exception with a message.
		/// </summary>
		/// <param name="message">The Exception message.</param>
		public CommunicationError(string message) : base(ErrorCodes.ECOMM, message) { }
	}
}
