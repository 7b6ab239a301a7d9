/*
 * Internal variant-operation call codes counted up from the Variant group base, which Ref equals.
 */
namespace Pr22.Prins;

internal enum VariantCallCodes
{
    Ref = 268697600,
    Unref = 268697601,
    Duplicate = 268697604,
    Create = 268697630,
    Update = 268697631,
    UpdateData = 268697632,
    Convert = 268697608,
    GetItem = 268697635,
    CutItem = 268697636,
    FindItem = 268697637,
    AddItem = 268697638,
    GetChild = 268697639,
    CutChild = 268697640,
    FindChild = 268697641,
    AddChild = 268697642,
    /// <summary>
    /// GetValue through GetInfo are listed out of value order, so declaration order does not match
    /// the numeric order of the codes.
    /// </summary>
    GetValue = 268697619,
    CutValue = 268697620,
    AddValue = 268697622,
    GetByPath = 268697624,
    ConvertByPath = 268697626,
    ChangeId = 268697629,
    ChangeName = 268697633,
    GetInfo = 268697634
}
