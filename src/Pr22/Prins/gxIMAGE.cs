/*
 * Image record made of two leading ints, a pixel pointer, then seven int properties for format,
 * size, line and resolution, in declaration order.
 */
using System;

namespace Pr22.Prins;

internal struct gxIMAGE
{
    public int gxid;

    public int refc;

    public IntPtr image;

    public int simage;

    public int format;

    public int xsize;

    public int ysize;

    public int sline;

    public int xres;

    public int yres;
}
