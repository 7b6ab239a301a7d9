namespace Pr22.Task
{
	/// <summary>
	///     Collection of tasks for a reader.
	/// </summary>
	/// <remarks>
	///     Pattern for the multibio tasks of a reader.
	/// </remarks>
	class NamespaceDoc { }
}
