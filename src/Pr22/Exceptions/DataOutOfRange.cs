using System;

namespace Pr22.Exceptions
{
	/// <summary>
	///     Input data too large.
	/// </summary>
	public class DataOutOfRange : General
	{
		/// <summary>
		///     Creates an Exception with a message.
		/// </summary>
		/// <param name="message">The Exception message.</param>
		public DataOutOfRange(string message) : base(ErrorCodes.ERANGE, message) { }
	}
}
