/*
 * LowString card value, pointer to files, then an int file count.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_GET_FILES
{
    public LowString Card;

    public IntPtr Files;

    public int nFiles;
}
