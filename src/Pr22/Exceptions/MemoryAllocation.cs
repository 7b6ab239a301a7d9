using System;

namespace Pr22.Exceptions
{
	/// <summary>
	///     Not enough memory.
	/// </summary>
	public class MemoryAllocation : General
	{
		/// <summary>
		///     Creates an Exception with a message.
		/// </summary>
		/// <param name="message">The Exception message.</param>
		public MemoryAllocation(string message) : base(ErrorCodes.ENOMEM, message) { }
	}
}
