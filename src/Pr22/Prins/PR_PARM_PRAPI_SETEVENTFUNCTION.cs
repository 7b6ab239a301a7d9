/*
 * Two pointers, a function then a parameter, both pointer-sized.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_SETEVENTFUNCTION
{
    public IntPtr Func;

    public IntPtr Param;
}
