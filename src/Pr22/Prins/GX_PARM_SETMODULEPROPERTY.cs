/*
 * Parameter block for gx_call: property name and new value as native strings.
 */
namespace Pr22.Prins;

internal struct GX_PARM_SETMODULEPROPERTY
{
    public LowString name;

    public LowString value;
}
