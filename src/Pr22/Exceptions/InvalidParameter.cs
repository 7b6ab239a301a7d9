using System;

namespace Pr22.Exceptions
{
	/// <summary>
	///     Invalid Function Parameter.
	/// </summary>
	public class InvalidParameter : General
	{
		/// <summary>
		///     Creates an Exception with a message.
		/// </summary>
		/// <param name="message">The Exception message.</param>
		public InvalidParameter(string message) : base(ErrorCodes.EINVAL, message) { }
	}
}
