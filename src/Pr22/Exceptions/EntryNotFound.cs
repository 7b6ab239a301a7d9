namespace Pr22.Exceptions
{
	/// <summary>
	///     Entry not found.
	/// </summary>
	public class EntryNotFound : General
	{
		/// <summary>
		///     Creates an Exception with a message.
		/// </summary>
		/// <param name="message">The Exception message.</param>
		public EntryNotFound(string message) : base(ErrorCodes.ENOENT, message) { }
	}
}
