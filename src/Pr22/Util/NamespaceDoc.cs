/*
 * Declares an empty internal class, so the Pr22.Util namespace holds a type without members.
 */
namespace Pr22.Util
{
    class NamespaceDoc
    {
    }
}
