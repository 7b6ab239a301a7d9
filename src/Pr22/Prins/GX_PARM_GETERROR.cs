/*
 * Parameter block for gx_call: the error text buffer and its maximum length.
 */
namespace Pr22.Prins;

internal struct GX_PARM_GETERROR
{
    public LowString errstr;

    public int maxlen;
}
