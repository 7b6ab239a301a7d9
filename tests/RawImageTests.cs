/*
 * Tests the RawImage wrapper end to end: pictures built with System.Drawing are encoded, loaded,
 * created, converted, duplicated, saved, wrapped in a Variant and turned back into bitmaps. Each
 * test checks the size, pixel format, line length and resolution of the result. Pixels are read
 * back from the image memory through Pixel, which uses the line length (SLine) and the byte layout
 * of each format. The exact Mark pixel is checked only where the encoding is lossless. JPEG
 * results are compared within a tolerance through AssertNear.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Pr22.Exceptions;
using Pr22.Imaging;
using Pr22.Processing;
using Pr22.Util;
using Xunit;
using PF = Pr22.Imaging.RawImage.PixelFormat;

namespace Pr22.Tests
{
    public class RawImageTests
    {
        /// <summary>
        /// Mark differs from Fill in every channel, so a mix-up of red and blue or of the two
        /// colours shows in any comparison.
        /// </summary>
        static readonly Color Fill = Color.FromArgb(30, 90, 200), Mark = Color.FromArgb(250, 40, 10);

        /// <summary>A picture of Fill with Mark at (1, 2), 300 x 200 dpi.</summary>
        static Bitmap Draw(int width, int height)
        {
            // A 24-bit bitmap is used so each pixel keeps the exact colour set, with no alpha.
            var bm = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bm.SetPixel(x, y, Fill);
            bm.SetPixel(1, 2, Mark);
            bm.SetResolution(300, 200);
            return bm;
        }

        static byte[] Encode(Bitmap bm, ImageFormat format)
        {
            using (var ms = new MemoryStream())
            {
                bm.Save(ms, format);
                return ms.ToArray();
            }
        }

        /// <summary>The colour of a pixel, read from the image's memory as its format lays it out.</summary>
        static Color Pixel(RawImage img, int x, int y)
        {
            var f = img.Format;
            // Bytes per pixel: 1 for Gray, 3 for RGB and BGR, and 4 for every other format.
            int n = f == PF.Gray ? 1 : f == PF.RGB || f == PF.BGR ? 3 : 4;
            var p = new byte[n];
            // Row y starts SLine bytes apart, which may include padding, so the address is RawData
            // + y * SLine + x * n; for BGR at (1, 2) with SLine 16 that is offset 35.
            Marshal.Copy(img.RawData + y * img.SLine + x * n, p, 0, n);
            if (n == 1)
                return Color.FromArgb(p[0], p[0], p[0]);
            bool bgr = f == PF.BGR || f == PF.BGRA;
            // Color.FromArgb takes alpha, red, green, blue; BGR and BGRA keep red in the third
            // byte, and three-byte formats read as fully opaque.
            return Color.FromArgb(n == 4 ? p[3] : 255, p[bgr ? 2 : 0], p[1], p[bgr ? 0 : 2]);
        }

        /// <summary>
        /// Only R, G and B are compared, alpha is ignored, and each range is inclusive on both
        /// ends.
        /// </summary>
        static void AssertNear(Color expected, Color actual, int tolerance)
        {
            Assert.InRange(actual.R, expected.R - tolerance, expected.R + tolerance);
            Assert.InRange(actual.G, expected.G - tolerance, expected.G + tolerance);
            Assert.InRange(actual.B, expected.B - tolerance, expected.B + tolerance);
        }

        [Fact]
        public void Load_ReadsBmpPngJpegFiles()
        {
            using (var bm = Draw(5, 3))
            {
                var bmp = Encode(bm, ImageFormat.Bmp);
                // Offsets 38 and 42 are the horizontal and vertical resolution fields of the BMP
                // info header, written as little-endian 32-bit integers; 300 / 0.0254 rounds to
                // 11811.
                BitConverter.GetBytes(11811).CopyTo(bmp, 38);      // pixels per metre: 300 x 200 dpi
                BitConverter.GetBytes(7874).CopyTo(bmp, 42);
                var jpg = Encode(bm, ImageFormat.Jpeg);
                // Offset 13 of the JFIF header holds the unit byte (1 = dots per inch), then two
                // big-endian 16-bit densities: 1 * 256 + 44 = 300 and 0 * 256 + 200 = 200.
                new byte[] { 1, 1, 44, 0, 200 }.CopyTo(jpg, 13);   // JFIF density: 300 x 200 dots per inch
                var png = Encode(bm, ImageFormat.Png);             // System.Drawing writes no pHYs: no resolution
                // Each case lists the expected resolution in dots per metre and a colour
                // tolerance; JPEG is lossy, so it gets 24 and skips the exact Mark check.
                foreach (var (data, hres, vres, tolerance) in new[] { (bmp, 11811, 7874, 0), (png, 0, 0, 0), (jpg, 11811, 7874, 24) })
                    using (var img = new RawImage().Load(new BinData(data)))
                    {
                        Assert.Equal(new Size(5, 3), img.Size);
                        Assert.Equal(PF.RGB, img.Format);
                        // A row of 5 RGB pixels needs 15 bytes, which rounds up to the next
                        // multiple of 4, 16.
                        Assert.Equal(16, img.SLine);                  // rows padded to 4 bytes
                        Assert.Equal((hres, vres), (img.HRes, img.VRes));
                        // Pixel (4, 0) is far from the mark, so JPEG smearing around (1, 2) does
                        // not reach it.
                        AssertNear(Fill, Pixel(img, 4, 0), tolerance);
                        if (tolerance == 0)
                            Assert.Equal(Mark, Pixel(img, 1, 2));
                    }
            }
        }

        [Fact]
        public void CreateConvertDuplicate_ComputeThePixels()
        {
            // A line length of 0 lets Create pick it: 5 gray bytes padded to 8, and the new pixels
            // read as black.
            using (var blank = new RawImage().Create(PF.Gray, 5, 3, 0))
            {
                Assert.Equal((new Size(5, 3), PF.Gray, 8), (blank.Size, blank.Format, blank.SLine));
                Assert.Equal(Color.FromArgb(0, 0, 0), Pixel(blank, 4, 2));
            }
            using (var bm = Draw(5, 3))
            using (var src = new RawImage().FromBitmap(bm))
            using (var gray = src.Convert(PF.Gray, 0, 0, 0))
            using (var big = src.Convert(PF.RGBA, 10, 6, 48))
            using (var dup = src.Duplicate())
            {
                // FromBitmap keeps the Windows 24-bit layout, blue first, while Load gives RGB.
                Assert.Equal(PF.BGR, src.Format);
                // Integer luma with rounding: for Mark (250, 40, 10), 74750 + 23480 + 1140 + 500 =
                // 99870, and / 1000 gives 99.
                int y = (299 * Mark.R + 587 * Mark.G + 114 * Mark.B + 500) / 1000;
                Assert.Equal(Color.FromArgb(y, y, y), Pixel(gray, 1, 2));
                // A line length of 48 is kept even though 10 RGBA pixels need only 40 bytes.
                Assert.Equal((new Size(10, 6), PF.RGBA, 48), (big.Size, big.Format, big.SLine));
                // Doubling 5 x 3 to 10 x 6 maps target (3, 5) back to source (1, 2).
                Assert.Equal(Mark, Pixel(big, 3, 5));          // nearest neighbour: (1, 2) covers (2..3, 4..5)
                // Target (4, 3) maps back to source (2, 1), which is Fill.
                Assert.Equal(Fill, Pixel(big, 4, 3));
                // Twice the pixels over the same physical size means twice the dots per metre.
                Assert.Equal((2 * src.HRes, 2 * src.VRes), (big.HRes, big.VRes));   // same physical size
                Assert.Equal((src.Size, src.Format, src.SLine, src.HRes), (dup.Size, dup.Format, dup.SLine, dup.HRes));
                // Four zero bytes overwrite pixel (0, 0) of the source, so Fill in the duplicate
                // shows that Duplicate has its own memory.
                Marshal.WriteInt32(src.RawData, 0);           // changing the source leaves the duplicate alone
                Assert.Equal(Fill, Pixel(dup, 0, 0));
            }
            // Five RGB pixels need 15 bytes per line, so a line of 14 is refused.
            Assert.Throws<InvalidParameter>(() => new RawImage().Create(PF.RGB, 5, 3, 14));   // line < 15 bytes
            // Create refuses YUV422 even with an automatic line length.
            Assert.Throws<InvalidParameter>(() => new RawImage().Create(PF.YUV422, 5, 3, 0));
        }

        [Fact]
        public void Save_BmpJpegPngRaw_LoadBack()
        {
            using (var bm = Draw(5, 3))
            using (var src = new RawImage().FromBitmap(bm))
            {
                // Raw carries no format name, so its DataFormat is an empty string.
                var cases = new[] { (RawImage.FileFormat.Bmp, "bmp", 0), (RawImage.FileFormat.Png, "png", 0),
                                    (RawImage.FileFormat.Raw, "", 0), (RawImage.FileFormat.Jpeg, "jpg", 24) };
                foreach (var (format, name, tolerance) in cases)
                {
                    var file = src.Save(format);
                    Assert.Equal(name, file.DataFormat);
                    using (var back = new RawImage().Load(file))
                    {
                        // A raw save loads back in the source format (BGR); the encoded formats
                        // load as RGB.
                        Assert.Equal((src.Size, format == RawImage.FileFormat.Raw ? PF.BGR : PF.RGB), (back.Size, back.Format));
                        // The resolution survives every format here, JPEG included.
                        Assert.Equal((src.HRes, src.VRes), (back.HRes, back.VRes));
                        AssertNear(Fill, Pixel(back, 4, 0), tolerance);
                        if (tolerance == 0)
                            Assert.Equal(Mark, Pixel(back, 1, 2));
                    }
                }
                // JPEG 2000 and WSQ saving are refused with InvalidParameter, and the message says
                // "not supported".
                foreach (var format in new[] { RawImage.FileFormat.Jpeg2k, RawImage.FileFormat.Wsq })
                    Assert.Contains("not supported", Assert.Throws<InvalidParameter>(() => src.Save(format)).Message);
            }
        }

        [Fact]
        public void ToVariantFromVariant_KeepTheImage()
        {
            using (var bm = Draw(5, 3))
            using (var src = new RawImage().FromBitmap(bm))
            using (var v = src.ToVariant(7, "face"))
            using (var back = new RawImage().FromVariant(v))
            {
                // ToVariant(id, name) puts the given ID and name on the Variant it returns.
                Assert.Equal((7, "face"), (v.ID, v.Name));
                Assert.Equal((src.Size, src.Format, src.SLine, src.HRes, src.VRes), (back.Size, back.Format, back.SLine, back.HRes, back.VRes));
                Assert.Equal(Mark, Pixel(back, 1, 2));
            }
            // A Variant holding the integer 5 is not an image, so FromVariant throws InvalidImage.
            using (var notImage = new Variant(7, 5))
                Assert.Throws<InvalidImage>(() => new RawImage().FromVariant(notImage));
        }

        [Fact]
        public void ToBitmapFromBitmap_KeepTheColours()
        {
            using (var bm = Draw(5, 3))
            using (var img = new RawImage().FromBitmap(bm))
            using (var gray = img.Convert(PF.Gray, 0, 0, 0))
            using (var rgba = img.Convert(PF.RGBA, 0, 0, 0))
            using (var back = img.ToBitmap())
            using (var fromGray = gray.ToBitmap())
            using (var fromRgba = rgba.ToBitmap())
            {
                // The BGR data converts back to a bitmap without colour loss, and the resolution
                // returns to 300 x 200 dpi.
                Assert.Equal((Mark, Fill), (back.GetPixel(1, 2), back.GetPixel(4, 0)));
                Assert.Equal((300f, 200f), (back.HorizontalResolution, back.VerticalResolution));
                // A gray image shows its gray value in the bitmap unchanged.
                Assert.Equal(Pixel(gray, 1, 2), fromGray.GetPixel(1, 2));
                // RGBA becomes a 32-bit ARGB bitmap, so its alpha channel is kept.
                Assert.Equal(System.Drawing.Imaging.PixelFormat.Format32bppArgb, fromRgba.PixelFormat);
                Assert.Equal(Mark, fromRgba.GetPixel(1, 2));
                // The resolution in dots per metre is rounded, not cut.
                bm.SetResolution(96, 72);
                // 96 / 0.0254 = 3779.5 and 72 / 0.0254 = 2834.6; cutting off the fraction would
                // give 3779 and 2834.
                using (var img96 = new RawImage().FromBitmap(bm))
                    Assert.Equal((3780, 2835), (img96.HRes, img96.VRes));
            }
        }

        [Fact]
        public void IsValid_FollowsLoadAndDispose_BadInputIsInvalidImage()
        {
            // A RawImage is invalid until something is loaded into it, and it becomes invalid
            // again after Dispose.
            var img = new RawImage();
            Assert.False(img.IsValid());
            using (var bm = Draw(5, 3))
                img.Load(new BinData(Encode(bm, ImageFormat.Png)));
            Assert.True(img.IsValid());
            img.Dispose();
            Assert.False(img.IsValid());
            Assert.Throws<InvalidImage>(() => img.Save(RawImage.FileFormat.Png));
            Assert.Throws<InvalidImage>(() => new RawImage().Convert(PF.RGB, 1, 1, 0));
            // Bytes in no known image format make Load throw InvalidImage.
            Assert.Throws<InvalidImage>(() => new RawImage().Load(new BinData(Encoding.ASCII.GetBytes("no image"))));
        }

        [Fact]
        public void DataFormat_NamesImagesAndText()
        {
            using (var bm = Draw(5, 3))
            {
                // DataFormat is judged from the bytes themselves: each encoder's output is named
                // by its format.
                Assert.Equal("bmp", new BinData(Encode(bm, ImageFormat.Bmp)).DataFormat);
                Assert.Equal("png", new BinData(Encode(bm, ImageFormat.Png)).DataFormat);
                Assert.Equal("jpg", new BinData(Encode(bm, ImageFormat.Jpeg)).DataFormat);
            }
            // Printable ASCII ending with a line break is named "txt".
            Assert.Equal("txt", new BinData(Encoding.ASCII.GetBytes("P<UTOERIKSSON<<ANNA<MARIA\r\n")).DataFormat);
            // Unrecognised bytes and an empty array both give an empty name.
            Assert.Equal("", new BinData(new byte[] { 0, 1, 2, 0xFF }).DataFormat);
            Assert.Equal("", new BinData(new byte[0]).DataFormat);
        }
    }
}
