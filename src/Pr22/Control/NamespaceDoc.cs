namespace Pr22.Control
{
	/// <summary>
	/// This namespace contains classes with procedural features to control the device.
	/// </summary>
	class NamespaceDoc {}
}
