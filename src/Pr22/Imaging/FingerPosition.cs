namespace Pr22.Imaging;

/// <summary>
///     Finger positions as NIST numbers them.
/// </summary>
public enum FingerPosition
{
    Unknown,
    RightThumb,
    RightIndex,
    RightMiddle,
    RightRing,
    RightLittle,
    LeftThumb,
    LeftIndex,
    LeftMiddle,
    LeftRing,
    LeftLittle
}
