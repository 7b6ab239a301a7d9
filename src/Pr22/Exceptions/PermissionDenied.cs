using System;

namespace Pr22.Exceptions
{
	/// <summary>
	///     Permission denied.
	/// </summary>
	public class PermissionDenied : General
	{
		/// <summary>
		///     Creates an Exception with a message.
		/// </summary>
		/// <param name="message">The Exception message.</param>
		public PermissionDenied(string message) : base(ErrorCodes.EACCES, message) { }
	}
}
