/*
 * Groups two native pointers and two integers into one parameter block.
 */
namespace Pr22.Prins
{
    using System;

    internal struct GX_PARM_CONVERTPIXELFORMAT
    {
        public IntPtr pdest;
        public IntPtr psrc;
        public int format;
        public int sline;
    }
}
