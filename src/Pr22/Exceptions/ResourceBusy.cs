using System;

namespace Pr22.Exceptions
{
	/// <summary>
	///     Resource busy.
	/// </summary>
	public class ResourceBusy : General
	{
		/// <summary>
		///     Creates an Exception with a message.
		/// </summary>
		/// <param name="message">The Exception message.</param>
		public ResourceBusy(string message) : base(ErrorCodes.EBUSY, message) { }
	}
}
