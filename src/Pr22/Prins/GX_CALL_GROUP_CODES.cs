namespace Pr22.Prins;

internal enum GX_CALL_GROUP_CODES
{
    Error = 268500992, //0x10010000,
    Memory = 268566528, //0x10020000,
    Module = 268632064, //0x10030000,
    Variant = 268697600, //0x10040000,
    RawImage = 285474816, //0x11040000,
    ImageExt = 285999104 //0x110C0000
}
