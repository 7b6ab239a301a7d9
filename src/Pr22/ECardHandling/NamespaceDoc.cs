namespace Pr22.ECardHandling
{
	/// <summary>
	///     Handling of eCard Files.
	/// </summary>
	/// <remarks>
	///     eCard Access and Management.
	///     Working with data groups and membory.
	/// </remarks>
	class NamespaceDoc { }
}
