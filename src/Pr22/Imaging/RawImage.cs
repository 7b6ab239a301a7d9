/*
 * Manages a reference-counted native image through the pointer pimage, and converts it to and from
 * files, variants and System.Drawing bitmaps. Every native operation goes through Call or CallNP
 * with one fixed handle value, followed by GC.KeepAlive. Size, resolution, format, line length and
 * pixel data are read straight from fixed byte offsets in the native structure, and each of them
 * returns a default when pimage is zero. Reference counts are changed only by _RefImage and
 * _UnrefImage, and disposing or replacing an image releases its reference.
 */
using System;
using System.Runtime.InteropServices;
using Pr22.Prins;
using Pr22.Util;
using Pr22.Exceptions;
using Pr22.Processing;

namespace Pr22.Imaging
{
  /// <summary>
  /// A zero pimage means no image is held. Allocating methods replace the pointer, and callers own
  /// the RawImage objects returned by Duplicate and Convert.
  /// </summary>
  public class RawImage : IDisposable
  {
    /// <summary>
    /// Save uses the numeric value as an index into its table of format names, so these values must
    /// stay in step with that table.
    /// </summary>
    public enum FileFormat
    {
      Bmp = 1,
      Jpeg = 2,
      Jpeg2k_Stream = 3,
      Jpeg2k = 4,
      Raw = 5,
      Png = 6,
      Wsq = 7
    }

    /// <summary>
    /// The numeric value is what the native structure stores and what Format reads back.
    /// </summary>
    public enum PixelFormat
    {
      Undef = 0,
      Gray = 1,
      RGB555 = 2,
      BGR555 = 3,
      RGB565 = 4,
      BGR565 = 5,
      RGB = 6,
      BGR = 7,
      RGBA = 8,
      BGRA = 9,
      YUV422 = 10,
      Gray12 = 11,
      RGB12 = 12,
      BGR12 = 13,
      GBRG = 14,
      BGGR = 15,
      RGGB = 16,
      GRBG = 17
    } ;

    private bool Disposed;
    private IntPtr pimage;

    public RawImage()
    {
      this.pimage = IntPtr.Zero;
    }


    /// <summary>
    /// Releases the image reference once; the lock and the flag make repeated calls harmless.
    /// </summary>
    public void Dispose()
    {
      lock (this) {
        if (!this.Disposed) {
          this._UnrefImage();
          this.Disposed = true;
          GC.SuppressFinalize(this);
        }
      }
    }
    ~RawImage()
    {
      try {
        if (!this.Disposed) {
          this._UnrefImage();
          this.Disposed = true;
        }
      }
      catch (Exception) {
      }
    }

    /// <summary>
    /// Shares another image: the other image's count is raised before pimage is overwritten, and
    /// assigning the same pointer changes nothing.
    /// </summary>
    private RawImage Image {
      set {
        if (pimage != value.pimage) {
          if (this.pimage != IntPtr.Zero)
            this._UnrefImage();
          value._RefImage();
          this.pimage = value.pimage;
        }
      }
    }

    /// <summary>
    /// Any exception from the validity call, including one caused by a zero pointer, is reported as
    /// false.
    /// </summary>
    public bool IsValid()
    {
      try {
        this.Call((int)GX_CALL_RAWIMAGE_CODES.IsValidImage, this.pimage);
      }
      catch (Exception) {
        return false;
      }
      return true;
    }

    ////////////////////////////////////////////////////////////
    // Constructor/Destructor
    ////////////////////////////////////////////////////////////
    public RawImage( RawImage image )
    {
      // The source's count is raised before the pointer is copied, so the two objects share one
      // native image and each must be disposed.
      this.pimage = IntPtr.Zero;
      image._RefImage();
      this.pimage = image.pimage;
    }
    public System.Drawing.Size Size {
      get {
        var size = new System.Drawing.Size();
        if (pimage != IntPtr.Zero) {
          // The offsets are shifted by the size of a pointer, so they work on both 32-bit and
          // 64-bit processes.
          size.Width = Marshal.ReadInt32(pimage, 16 + Marshal.SizeOf(pimage));
          size.Height = Marshal.ReadInt32(pimage, 20 + Marshal.SizeOf(pimage));
        }
        return size;
      }
    }
    public int HRes {
      get { return (pimage != IntPtr.Zero) ? Marshal.ReadInt32(pimage, 28 + Marshal.SizeOf(pimage)) : -1; }
    }
    public int VRes {
      get { return (pimage != IntPtr.Zero) ? Marshal.ReadInt32(pimage, 32 + Marshal.SizeOf(pimage)) : -1; }
    }

    /// <summary>
    /// The duplicate is allocated first so the native copy has a target, and the pointer returned
    /// in the parameter struct is adopted.
    /// </summary>
    public RawImage Duplicate()
    {
      var param = new GX_PARM_DUPLICATEIMAGE();
      var duplicate = new RawImage();
      duplicate.Alloc();
      param.target = duplicate.pimage;
      param.source = this.pimage;
      param = (GX_PARM_DUPLICATEIMAGE)this.Call((int)GX_CALL_RAWIMAGE_CODES.DuplicateImage, param);
      duplicate.pimage = param.target;
      return duplicate;
    }



    public RawImage Load( BinData buffer )
    {
      return this.Load(buffer.ToByteArray(), false);
    }

    /// <summary>
    /// raw = true passes format -1, used by FromBitmap for bare pixel rows; raw = false passes 0.
    /// The input bytes are copied to unmanaged memory that is freed even when loading fails.
    /// </summary>
    private RawImage Load( byte[] buffer, bool raw )
    {
      if (this.pimage == IntPtr.Zero)
        this.Alloc();

      var param = new GX_PARM_LOADRAWPIXELS();
      var ptrArrayBuffer = Marshal.AllocHGlobal(buffer.Length);
      param.pimage = this.pimage;
      param.buffer = ptrArrayBuffer;
      param.buflen = buffer.Length;
      param.format = raw ? -1 : 0;
      try {
        Marshal.Copy(buffer, 0, ptrArrayBuffer, buffer.Length);
        this.Call((int)GX_CALL_RAWIMAGE_CODES.LoadRawPixels, param);
      }
      finally {
        Marshal.FreeHGlobal(ptrArrayBuffer);
      }

      return this;
    }

    public BinData Save( FileFormat fileformat )
    {
      return this.Save(fileformat, null, null);
    }

    /// <summary>
    /// The native side writes a buffer pointer and length into two unmanaged cells, which are
    /// zeroed first. For example, FileFormat.Png (6) selects "png". comments becomes a one-item
    /// list variant.
    /// </summary>
    public BinData Save( FileFormat fileformat, Variant properties, string comments )
    {
      var param = new GX_PARM_SAVEIMAGETOMEM2();
      IntPtr pout = Marshal.AllocHGlobal(IntPtr.Size);
      IntPtr psize = Marshal.AllocHGlobal(4);
      param.pimage = pimage;
      param.buffer = pout;
      param.buflen = psize;
      string[] saveStrings = { "", "bmp", "jpeg", "jpeg2k_jpc", "jpeg2k",
                     "raw", "png", "wsq" };
      var svar = new SysString(saveStrings[(int)fileformat]);
      param.fileformat = svar;
      if (properties != null)
        param.properties = properties._variant;
      if (comments != null) {
        var comm = new Variant(0, Variant.ListT.List);
        comm.List = comm.List + new Variant(0, comments);
        param.comments = comm._variant;
      }
      try {
        Marshal.WriteInt32(psize, 0);
        Marshal.WriteIntPtr(pout, IntPtr.Zero);
        param = (GX_PARM_SAVEIMAGETOMEM2)Call((int)GX_CALL_RAWIMAGE_CODES.SaveImage, param);
        // The output is copied into a managed array before finally runs, so the returned BinData
        // does not depend on native memory.
        int size = Marshal.ReadInt32(param.buflen);
        var data = new byte[size];
        Marshal.Copy(Marshal.ReadIntPtr(param.buffer), data, 0, size);
        return new BinData(data);
      }
      finally {
        // The native output buffer is passed back through a direct call with Size 0, then the two
        // cells and the format string are released.
        var arg = new GX_PARM_GLOBALREALLOC() {
          Buffer = Marshal.ReadIntPtr(param.buffer),
          Size = 0
        };
        GX_CALL.CallDirect(268566528, arg);
        Marshal.FreeHGlobal(psize);
        Marshal.FreeHGlobal(pout);
        svar.Dispose();
      }
    }

    /// <summary>
    /// The name is set only for a non-empty varname.
    /// </summary>
    public Variant ToVariant(int varid, string varname)
    {
      GX_PARM_IMAGETOVARIANT arg = new GX_PARM_IMAGETOVARIANT();
      arg.pimage = this.pimage;
      arg.varid = varid;
      arg = (GX_PARM_IMAGETOVARIANT)Call((int)GX_CALL_RAWIMAGE_CODES.ImageToVariant, arg);

      var variant = new Variant(arg.variant);
      if (varname != null && varname.Length > 0)
        variant.Name = varname;
      return variant;
    }

    /// <summary>
    /// Drops this object's current image before taking the one built from the variant. KeepAlive
    /// keeps source from being finalized until the native call has finished.
    /// </summary>
    public RawImage FromVariant( Variant source )
    {
      GX_PARM_IMAGEFROMVARIANT arg = new GX_PARM_IMAGEFROMVARIANT();
      if (this.pimage != IntPtr.Zero)       // Frees old Image
        this._UnrefImage();
      arg.variant = source._variant;
      arg.pimage = IntPtr.Zero;  // The new Image
      arg = (GX_PARM_IMAGEFROMVARIANT)this.Call((int)GX_CALL_RAWIMAGE_CODES.ImageFromVariant, arg);

      this.pimage = arg.pimage;
      GC.KeepAlive(source);
      return this;
    }


    public System.Drawing.Bitmap ToBitmap()
    {
      if (pimage == IntPtr.Zero)
        throw new InvalidImage("[pr22]");

      System.Drawing.Imaging.PixelFormat bmf;
      PixelFormat pxf;
      // RGB and BGR map to 24-bit BGR, RGBA and BGRA to 32-bit BGRA, and any other format is
      // converted to 24-bit BGR.
      switch (this.Format) {
      case PixelFormat.RGB:
      case PixelFormat.BGR:
        bmf = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
        pxf = PixelFormat.BGR;
        break;
      case PixelFormat.RGBA:
      case PixelFormat.BGRA:
        bmf = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
        pxf = PixelFormat.BGRA;
        break;
      default:
        bmf = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
        pxf = PixelFormat.BGR;
        break;
      }
      if (SysString.isLinux) { // Mono reads 24 bpp scan0 data as 32 bpp
        bmf = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
        pxf = PixelFormat.BGRA;
      }
      var img = this;
      // Conversion produces a temporary image, which is disposed below once its pixels have been
      // copied.
      if (this.Format != pxf)
        img = this.Convert(pxf, 0, 0, 0);

      var rs = img.Size;

      // This bitmap only points at native pixel memory, so a copy must be made before img is
      // released.
      var result = new System.Drawing.Bitmap(rs.Width, img.Size.Height, img.SLine, bmf, img.RawData);
      // Resolutions are stored per meter, so dividing by 39.37 gives dots per inch, for example
      // 11811 / 39.37 ≈ 300.
      if (img.HRes > 0 && img.VRes > 0)
        result.SetResolution(img.HRes / 39.37f, img.VRes / 39.37f);

      if (SysString.isLinux) { // bug in Mono: Bitmap(Bitmap) spoils the colours; Clone copies the pixels
        var copy = result.Clone(new System.Drawing.Rectangle(0, 0, rs.Width, rs.Height), bmf);
        result.Dispose();
        if (img != this)
          img.Dispose();
        return copy;
      }
      // Copies the pixels into bitmap-owned memory. KeepAlive keeps img's native buffer alive
      // until that copy exists.
      var dup = new System.Drawing.Bitmap(result);
      dup.SetResolution(result.HorizontalResolution, result.VerticalResolution);
      GC.KeepAlive(img);
      result.Dispose();
      if (img != this)
        img.Dispose();
      return dup;
    }

    public RawImage FromBitmap( System.Drawing.Bitmap bm )
    {
      // The bitmap is always read as 24-bit, which matches the BGR image created below. A
      // bottom-up bitmap has a negative stride, so its absolute value is used.
      var bmInfo = bm.LockBits(new System.Drawing.Rectangle(0, 0, bm.Width, bm.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
      this.Alloc();
      int sline = (bmInfo.Stride > 0) ? bmInfo.Stride : -bmInfo.Stride;
      this.Create(PixelFormat.BGR, bm.Width, bm.Height, sline);
      var data = new byte[sline * bm.Height];
      Marshal.Copy(bmInfo.Scan0, data, 0, data.Length);
      bm.UnlockBits(bmInfo);
      this.Load(data, true);
      // Converts DPI to dots per meter with rounding, for example 300 × 39.37 + 0.5 = 11811.5,
      // truncated to 11811.
      Marshal.WriteInt32(this.pimage, 28 + IntPtr.Size, (int)(bm.HorizontalResolution * 39.37f + 0.5f));
      Marshal.WriteInt32(this.pimage, 32 + IntPtr.Size, (int)(bm.VerticalResolution * 39.37f + 0.5f));

      return this;
    }

    public PixelFormat Format {
      get { return (this.pimage != IntPtr.Zero) ? (PixelFormat)Marshal.ReadInt32(pimage, 12 + Marshal.SizeOf(pimage)) : PixelFormat.Undef; }
    }
    public int SLine {
      get { return (this.pimage != IntPtr.Zero) ? Marshal.ReadInt32(pimage, 24 + Marshal.SizeOf(pimage)) : -1; }
    }

    public IntPtr RawData {
      get { return (pimage != IntPtr.Zero) ? Marshal.ReadIntPtr(pimage, 8) : IntPtr.Zero; }
    }
    public int RawSize {
      get { return (pimage != IntPtr.Zero) ? Marshal.ReadInt32(pimage, 8 + IntPtr.Size) : -1; }
    }

    /// <summary>
    /// Releases any current reference first, so pimage is zero when passed to AllocImage.
    /// </summary>
    protected RawImage Alloc()
    {
      if (pimage != IntPtr.Zero)
        _UnrefImage();
      this.pimage = (IntPtr)this.Call((int)GX_CALL_RAWIMAGE_CODES.AllocImage, pimage);
      return this;
    }

    /// <summary>
    /// Allocates a new image only when none is held. The native call may return a different
    /// pointer, which is then adopted.
    /// </summary>
    public RawImage Create( PixelFormat format, int xsize, int ysize, int sline )
    {
      if (this.pimage == IntPtr.Zero)
        this.Alloc();
      var param = new GX_PARM_CREATEIMAGE();
      param.pimage = this.pimage;
      param.format = (int)format;
      param.xsize = xsize;
      param.ysize = ysize;
      param.sline = sline;
      param = (GX_PARM_CREATEIMAGE)this.Call((int)GX_CALL_RAWIMAGE_CODES.CreateImage, param);
      this.pimage = param.pimage;
      return this;
    }
    /// <summary>
    /// Zero sizes and Undef fall back to the source's own width, height and format. sline is passed
    /// through as given, and the result is a new image the caller must dispose.
    /// </summary>
    public RawImage Convert( PixelFormat format, int xsize, int ysize, int sline )
    {
      var img = new RawImage();
      img.Alloc();

      var param = new GX_PARM_CONVERTIMAGE();
      param.Src = pimage;
      param.Dest = img.pimage;
      param.Format = (int)((format != PixelFormat.Undef) ? format : this.Format);
      param.SLine = sline;
      param.XSize = (xsize != 0) ? xsize : Size.Width;
      param.YSize = (ysize != 0) ? ysize : Size.Height;
      param = (GX_PARM_CONVERTIMAGE)this.Call((int)GX_CALL_RAWIMAGE_CODES.ConvertImage, param);
      img.pimage = param.Dest;
      return img;
    }
    /// <summary>
    /// KeepAlive after the call stops this object's finalizer from releasing the image while native
    /// code is still using pimage.
    /// </summary>
    private object Call(int cmd, object str)
    {
      gxHANDLE handle = new gxHANDLE();
      var gx = new GX_CALL();
      handle.handle = -61180;
      str = gx.Call(handle, cmd, str);
      GC.KeepAlive(this);
      return str;
    }

    private object CallNP(int cmd, IntPtr str)
    {
      gxHANDLE handle = new gxHANDLE();
      var gx = new GX_CALL();
      handle.handle = -61180;
      gx.CallNP(handle, cmd, str);
      GC.KeepAlive(this);
      return str;
    }
    private RawImage _RefImage()
    {
      this.CallNP((int)GX_CALL_RAWIMAGE_CODES.RefImage, this.pimage);
      return this;
    }
    /// <summary>
    /// Clears pimage after the release, so every getter then reports an empty image.
    /// </summary>
    private RawImage _UnrefImage()
    {
      CallNP((int)GX_CALL_RAWIMAGE_CODES.UnrefImage, pimage);
      this.pimage = IntPtr.Zero;
      return this;
    }
  }
}
