namespace Pr22.Processing
{
	/// <summary>
	/// This namespace contains classes related to features that are callable from an <c>Imaging.RawImage</c> object, like the <c>GetImage</c> method.
	/// </summary>
	class NamespaceDoc {}
}
