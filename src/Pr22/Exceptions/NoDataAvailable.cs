using System;

namespace Pr22.Exceptions
{
	/// <summary>
	///     No data available.
	/// </summary>
	public class NoDataAvailable : General
	{
		/// <summary>
		///     Creates an Exception with a message.
		/// </summary>
		/// <param name="message">The Exception message.</param>
		public NoDataAvailable(string message) : base(ErrorCodes.EDATA, message) { }
	}
}
