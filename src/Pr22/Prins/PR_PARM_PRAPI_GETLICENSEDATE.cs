/*
 * Pairs an int license number with a LowString date.
 */
namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GETLICENSEDATE
{
    public int License;

    public LowString Date;
}
