using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

// The stand-in reads GXSD_DEVICES, which the tests change: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pr22.Tests
{
    /// <summary>Device folders for the stand-in of the GX system, made by the tests.</summary>
    static class TestDevices
    {
        /// <summary>A fresh empty devices folder, set as GXSD_DEVICES.</summary>
        public static string NewRoot()
        {
            // A new GUID per call gives each test its own folder. Format "N" leaves out the
            // hyphens.
            var root = Path.Combine(Path.GetTempPath(), "pr22-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            // The variable is set for the whole process, so it stays until the next NewRoot call.
            Environment.SetEnvironmentVariable("GXSD_DEVICES", root);
            return root;
        }

        /// <summary>A device folder of that name in the current devices folder.</summary>
        public static string Device(string name)
        {
            var root = Environment.GetEnvironmentVariable("GXSD_DEVICES");
            // When no folder has been set yet, one is made, so Device can be called first.
            if (string.IsNullOrEmpty(root))
                root = NewRoot();
            var dir = Path.Combine(root, name);
            // CreateDirectory does nothing if the folder exists, so calling Device twice gives the
            // same folder.
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Writes a PNG of one colour with a distinct pixel at (x, y) = (1, 2).</summary>
        public static void Png(string path, int width, int height, Color fill, Color marker)
        {
            using (var bm = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        bm.SetPixel(x, y, fill);
                // The marker needs width >= 2 and height >= 3.
                bm.SetPixel(1, 2, marker);
                bm.Save(path, ImageFormat.Png);
            }
        }
    }
}
