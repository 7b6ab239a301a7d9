/*
 * Pointer to licenses followed by an int count.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GETLICENSES
{
    public IntPtr Licenses;

    public int NLicenses;
}
