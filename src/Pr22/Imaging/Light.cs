/*
 * Public light-source selector whose values are set explicitly, mixing decimal and hex literals.
 */
namespace Pr22.Imaging;

public enum Light
{
    Off,
    /// <summary>
    /// Off takes the default zero and All is also set to zero, so the two cannot be told apart by
    /// value and ToString may return either name.
    /// </summary>
    All = 0,
    White = 1,
    Infra = 2,
    UV = 3,
    Coaxial = 4,
    OVD = 5,
    Photo = 6,
    Blue = 0x10,
    Red = 17,
    CleanUV = 0x13,
    CleanOVD = 0x15,
    Edge = 25
}
