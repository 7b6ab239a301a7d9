/*
 * Parameter block for gx_call: property name, value buffer and buffer length.
 */
namespace Pr22.Prins;

internal struct GX_PARM_GETMODULEPROPERTY
{
    public LowString name;

    public LowString value;

    public int maxlen;
}
