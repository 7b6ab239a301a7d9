/*
 * Wraps one int handle, so it is four bytes wide, unlike the pointer wrappers.
 */
namespace Pr22.Prins;

internal struct gxHANDLE
{
    public int handle;
}
