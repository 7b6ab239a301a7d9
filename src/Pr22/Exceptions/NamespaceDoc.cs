using System.Runtime.CompilerServices;
using Pr22.Prins;

namespace Pr22.Exceptions
{
	/// <summary>
	///     Exeption list and handling.
	/// </summary>
	/// <remarks>
	///     If a method fails, an exception is thrown.
	///     Every exception class represents an error code.
	/// </remarks>
	[CompilerGenerated]
	class NamespaceDoc { }
}
