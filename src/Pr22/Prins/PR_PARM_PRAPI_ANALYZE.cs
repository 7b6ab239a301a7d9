/*
 * Page variant, task length and task pointer, then a document variant.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_ANALYZE
{
    public gxVARIANT Page;

    public int Tasklen;

    public IntPtr Task;

    public gxVARIANT Doc;
}
