/*
 * Two internal info identifiers, both stored as negative 32-bit enum values.
 */
namespace Pr22.Prins;

internal enum GX_INFO_IDS
{
    GXMODULE_INFO_ID = -1325659299,
    GXUSRDRV_INFO_ID = -1211638953
}
