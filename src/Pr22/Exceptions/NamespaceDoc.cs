namespace Pr22.Exceptions
{
	/// <summary>
	///     Exeption list and handling.
	/// </summary>
	/// <remarks>
	///     If a method fails, an exception is thrown.
	///     Every exception class represents an error code.
	/// </remarks>
	class NamespaceDoc { }
}
