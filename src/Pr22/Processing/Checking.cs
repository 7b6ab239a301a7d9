/*
 * Public check outcomes with explicit negative values, where each Ok member starts a block sixteen
 * above the previous one and its failure codes sit just above it.
 */
namespace Pr22.Processing;

public enum Checking
{
    Missing = -804782077,
    SelfCheckOk = -804782064,
    SelfCheckInvalid = -804782062,
    SelfCheckFailed = -804782061,
    FormatOk = -804782048,
    FormatInvalid = -804782045,
    DateOk = -804782032,
    DateInvalid = -804782030,
    DateExpired = -804782029,
    Revoked = -804782013
}
