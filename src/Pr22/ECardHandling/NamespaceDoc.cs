using System.Runtime.CompilerServices;
using Pr22.Prins;
using Pr22.Util;

namespace Pr22.ECardHandling
{
	/// <summary>
	///     Handling of eCard Files.
	/// </summary>
	/// <remarks>
	///     eCard Access and Management.
	///     Working with data groups and membory.
	/// </remarks>
	[CompilerGenerated]
	class NamespaceDoc { }
}
