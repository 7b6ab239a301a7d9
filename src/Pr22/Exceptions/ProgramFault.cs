using System;

namespace Pr22.Exceptions
{
	/// <summary>
	///     Program fault.
	/// </summary>
	public class ProgramFault : General
	{
		/// <summary>
		///     Creates an Exception with a message.
		/// </summary>
		/// <param name="message">The Exception message.</param>
		public ProgramFault(string message) : base(ErrorCodes.EFAULT, message) { }
	}
}
