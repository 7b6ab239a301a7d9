/*
 * Parameter block for gx_call: reader name, card list pointer and card count.
 */
using System;

namespace Pr22.Prins;

internal struct PR_PARM_PRRFID_GETREADERCARDLIST
{
    public LowString Reader;

    public IntPtr Cards;

    public int NCards;
}
