/*
 * Declares an empty internal class in Pr22 with no members or behavior.
 */
namespace Pr22
{
    internal class NamespaceDoc
    {
    }
}
