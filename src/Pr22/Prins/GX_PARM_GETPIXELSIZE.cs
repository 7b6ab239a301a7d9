/*
 * Pairs an int format with an int size, both plain 32-bit fields.
 */
namespace Pr22.Prins;

internal struct GX_PARM_GETPIXELSIZE
{
    public int format;

    public int size;
}
