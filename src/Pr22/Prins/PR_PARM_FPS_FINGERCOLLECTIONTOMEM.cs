/*
 * Three pointer-sized fields, so the struct's size follows the process bitness.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_FPS_FINGERCOLLECTIONTOMEM
{
    public IntPtr buffer;

    public IntPtr buflen;

    public IntPtr fields;
}
