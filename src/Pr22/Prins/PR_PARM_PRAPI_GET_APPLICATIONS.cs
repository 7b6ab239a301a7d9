/*
 * LowString card value, pointer to apps, then an int app count.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GET_APPLICATIONS
{
    public LowString Card;

    public IntPtr Apps;

    public int nApps;
}
