/*
 * Int page count paired with a pointer to lights.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_SETPAGELIGHT
{
    public int Pages;

    public IntPtr Lights;
}
