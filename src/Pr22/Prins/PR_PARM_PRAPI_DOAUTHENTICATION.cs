/*
 * Parameter block for gx_call: card, process, authentication data pointer, line count and password
 * type.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRAPI_DOAUTHENTICATION
{
    public LowString Card;

    public int ProcessName;

    public IntPtr AuthData;

    public int Lines;

    public int PasswordType;
}
