/*
 * Tests fingerprint scanners simulated by device folders that hold one PNG per finger. Scanner
 * derives each finger's size and gray levels from its number, so every captured image can be
 * traced back to its file. Open selects a device, and RightHand builds the capture task that most
 * tests share. After StartTask(...).Wait() the tests check the raised events, single fingers, the
 * live image and the NIST and minutia-record exports of the collection. NistRecords parses the
 * NIST bytes back into tagged fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Pr22.Exceptions;
using Pr22.Imaging;
using Pr22.Processing;
using Pr22.Task;
using Xunit;

namespace Pr22.Tests
{
    public class FingerprintTests
    {
        // Finger N of a test scanner: (20 + N) x 30 pixels of gray 10 * N with a marker of gray 200 + N at (1, 2).
        static string Scanner(string name, params int[] fingers)
        {
            var dir = TestDevices.Device(name);
            foreach (var n in fingers)
                TestDevices.Png(Path.Combine(dir, "finger" + n + ".png"), 20 + n, 30, Gray(10 * n), Gray(200 + n));
            return dir;
        }

        static Color Gray(int v) => Color.FromArgb(v, v, v);

        /// <summary>
        /// Reads one byte as one pixel, so it only fits 8-bit gray images, such as the ones these
        /// scanners return.
        /// </summary>
        static int Pixel(RawImage img, int x, int y) => Marshal.ReadByte(img.RawData, y * img.SLine + x);

        /// <summary>
        /// The caller owns the returned device and disposes it.
        /// </summary>
        static FingerprintScannerDevice Open(string name)
        {
            var dev = new FingerprintScannerDevice();
            dev.UseDevice(name);
            return dev;
        }

        [Fact]
        public void ConnectsToScannersOnly()
        {
            TestDevices.NewRoot();
            Scanner("FPS-A");
            Scanner("FPS-B");
            // A folder named PR-X is not a fingerprint scanner and must not appear in the device
            // list.
            TestDevices.Device("PR-X");
            Assert.Equal(new[] { "FPS-A", "FPS-B" }, FingerprintScannerDevice.GetDeviceList());
            var dev = new FingerprintScannerDevice();
            // Indexes count from 0 over the two listed scanners: -1 is rejected as a bad parameter
            // and 2 as a device that does not exist.
            Assert.Throws<InvalidParameter>(() => dev.UseDevice(-1));
            Assert.Throws<NoSuchDevice>(() => dev.UseDevice(2));
            Assert.Throws<NoSuchDevice>(() => dev.UseDevice("FPS-Z"));
            Assert.Equal("FPS-B", dev.UseDevice(1).DeviceName);
            int connected = -1;
            // The handler is added after the device is already in use, yet the next assert expects
            // it to have reported device 1, so subscribing delivers the current connection at
            // once.
            dev.Connection += (s, e) => connected = e.DeviceNumber;
            Assert.Equal(1, connected);
            Assert.Equal("FPS-B", dev.Peripherals.Info.DeviceName);
            Assert.Equal("FPS-A", dev.UseDevice("FPS-A").DeviceName);
            Assert.Equal("FPS-A", dev.Peripherals.Info.DeviceName);
            // GetVersion('S') reads the same value as the api_version property, while an unknown
            // letter gives '-'.
            Assert.Equal(dev.GetProperty("api_version"), dev.GetVersion('S'));
            Assert.Equal("-", dev.GetVersion('x'));
            dev.SetProperty("fps/test", "42");
            Assert.Equal("42", dev.GetProperty("fps/test"));
            dev.Close();
            // Close leaves the object reusable with no device name; after Dispose, any call throws
            // an exception derived from General.
            Assert.Equal("", dev.DeviceName);
            dev.Dispose();
            Assert.ThrowsAny<General>(() => dev.GetProperty("fps/test"));
        }

        [Fact]
        public void InfoTellsVersionCalibrationAndSize()
        {
            TestDevices.NewRoot();
            var dir = Scanner("FPS-1", 3, 7);
            using (var dev = Open("FPS-1"))
            {
                var info = dev.Scanner.Info;
                Assert.NotEqual("-", info.GetVersion('F'));
                Assert.Equal("-", info.GetVersion('Q'));
                Assert.False(info.IsCalibrated());
                // Calibration is checked against the folder on each call, so creating an empty
                // calibrated file flips IsCalibrated without reopening the device.
                File.WriteAllText(Path.Combine(dir, "calibrated"), "");
                Assert.True(info.IsCalibrated());
                // Index 0 reports 23 x 30, the size of finger 3, the lower-numbered of the two
                // files.
                Assert.Equal(new Rectangle(0, 0, 23, 30), info.GetSize(0));
            }
        }

        // Right thumb, index and middle to capture, the ring finger without print (the scanner sees it anyway).
        static FingerTask RightHand() => new FingerTask(Progress.CF100)
            .Add(FingerPosition.RightThumb, FingerCondition.Available)
            .Add(FingerPosition.RightIndex, FingerCondition.Available)
            .Add(FingerPosition.RightMiddle, FingerCondition.Available)
            .Add(FingerPosition.RightRing, FingerCondition.NoPrint)
            .SetQuality(40).SetTimeout(2000);

        [Fact]
        public void CaptureRaisesAnUpdatePerFinger()
        {
            TestDevices.NewRoot();
            Scanner("FPS-1", 1, 2, 3, 4, 7);
            using (var dev = Open("FPS-1"))
            {
                var updated = new List<FingerPosition>();
                var finished = new List<ErrorCodes>();
                int positioning = 0;
                dev.FingerImageUpdated += (s, e) => updated.Add(e.position);
                dev.ScanFinished += (s, e) => finished.Add(e.Status);
                dev.FingerPositioning += (s, e) => positioning++;
                // Wait returns after the task ends, and the handlers have run by then. finger4.png
                // exists, but the ring finger is NoPrint, so no update comes for it, and no
                // positioning event is raised.
                dev.Scanner.StartTask(RightHand()).Wait();
                Assert.Equal(new[] { FingerPosition.RightThumb, FingerPosition.RightIndex, FingerPosition.RightMiddle }, updated.ToArray());
                Assert.Equal(new[] { ErrorCodes.ENOERR }, finished.ToArray());
                Assert.Equal(0, positioning);
            }
        }

        [Fact]
        public void CaptureReportsAMissingFinger()
        {
            TestDevices.NewRoot();
            Scanner("FPS-1", 2, 7, 9);
            using (var dev = Open("FPS-1"))
            {
                var updated = new List<FingerPosition>();
                var failures = new List<FingerPositioningFailure>();
                var finished = new List<ErrorCodes>();
                dev.FingerImageUpdated += (s, e) => updated.Add(e.position);
                dev.FingerPositioning += (s, e) => failures.Add(e.fingerFailureMask);
                dev.ScanFinished += (s, e) => finished.Add(e.Status);
                // Left middle (finger 8) has no file, so capture reports it missing. Left ring's
                // file exists, but Amputation keeps it from being captured. Only left index is
                // delivered, and the scan ends with ENOENT.
                var task = new FingerTask(Progress.FP_AUTO)
                    .Add(FingerPosition.LeftIndex, FingerCondition.Available)
                    .Add(FingerPosition.LeftMiddle, FingerCondition.Available)
                    .Add(FingerPosition.LeftRing, FingerCondition.Amputation);
                dev.Scanner.StartTask(task).Wait();
                Assert.Equal(new[] { FingerPosition.LeftIndex }, updated.ToArray());
                Assert.True(Assert.Single(failures).IsMissing());
                Assert.Equal(new[] { ErrorCodes.ENOENT }, finished.ToArray());
            }
        }

        [Fact]
        public void GetFingerGivesTheCapturedImage()
        {
            TestDevices.NewRoot();
            var dir = Scanner("FPS-1", 1, 2, 3);
            TestDevices.Png(Path.Combine(dir, "live.png"), 50, 40, Gray(90), Gray(180));
            using (var dev = Open("FPS-1"))
            {
                // Before any capture no finger image is stored.
                Assert.Throws<EntryNotFound>(() => dev.Scanner.GetFinger(FingerPosition.RightIndex, ImpressionType.Plain));
                dev.Scanner.StartTask(RightHand()).Wait();
                using (var finger = dev.Scanner.GetFinger(FingerPosition.RightMiddle, ImpressionType.Plain))
                {
                    Assert.Equal(FingerPosition.RightMiddle, finger.Position);
                    Assert.Equal(ImpressionType.Plain, finger.Impression);
                    var img = finger.GetImage();
                    Assert.Equal(new Size(23, 30), img.Size);
                    // Right middle gives finger 3's image: 23 wide, fill 30 and marker 203 at (1,
                    // 2).
                    Assert.Equal(new[] { 30, 203 }, new[] { Pixel(img, 0, 0), Pixel(img, 1, 2) });
                }
                // A NoPrint finger is never stored, even after a successful capture.
                Assert.Throws<EntryNotFound>(() => dev.Scanner.GetFinger(FingerPosition.RightRing, ImpressionType.Plain));
                var live = dev.Scanner.GetLiveImage();
                Assert.Equal(new Size(50, 40), live.Size);
                Assert.Equal(new[] { 90, 180 }, new[] { Pixel(live, 0, 0), Pixel(live, 1, 2) });
                // CleanUpData drops all captured fingers, so a finger that could be read before is
                // now not found.
                dev.Scanner.CleanUpData();
                Assert.Throws<EntryNotFound>(() => dev.Scanner.GetFinger(FingerPosition.RightThumb, ImpressionType.Plain));
            }
        }

        // The records of an ANSI/NIST-ITL file: per record its fields by tag ("14.013"), values as Latin-1 text.
        static List<Dictionary<string, string>> NistRecords(byte[] file)
        {
            // Latin-1 maps each byte to the char of the same value, so binary pixel bytes survive
            // as chars and (int)pixels[i] gives the byte back.
            var latin1 = Encoding.GetEncoding(28591);
            var records = new List<Dictionary<string, string>>();
            for (int off = 0; off < file.Length;)
            {
                var head = latin1.GetString(file, off, Math.Min(16, file.Length - off));
                // The first field of a record holds the record's total length in bytes, between
                // the first ':' and the first 0x1D; for example, a header "14.001:702" followed by
                // 0x1D gives 702.
                int len = int.Parse(head.Substring(head.IndexOf(':') + 1, head.IndexOf('\x1D') - head.IndexOf(':') - 1));
                // Each record must end with the file separator 0x1C, which is left out of the text
                // parsed below.
                Assert.Equal(0x1C, file[off + len - 1]);
                var text = latin1.GetString(file, off, len - 1);
                var fields = new Dictionary<string, string>();
                for (int i = 0; i < text.Length;)
                {
                    int colon = text.IndexOf(':', i);
                    var tag = text.Substring(i, colon - i);
                    // Tag 999 holds the raw image and runs to the end of the record, because pixel
                    // bytes may equal 0x1D and must not split it; any other field ends at the next
                    // 0x1D, or at the text's end for the last field.
                    int end = tag.EndsWith(".999") ? text.Length : text.IndexOf('\x1D', colon);
                    if (end < 0) end = text.Length;
                    fields[tag] = text.Substring(colon + 1, end - colon - 1);
                    // Steps past the separator; the loop ends once i moves beyond the text.
                    i = end + 1;
                }
                records.Add(fields);
                off += len;
            }
            return records;
        }

        [Fact]
        public void CollectionSavesNistAndMinutiaRecords()
        {
            TestDevices.NewRoot();
            Scanner("FPS-1", 1, 2, 3);
            using (var dev = Open("FPS-1"))
            {
                var task = RightHand();
                dev.Scanner.StartTask(task).Wait();
                var nist = NistRecords(dev.Scanner.GetFingerCollection(task).Save(FingerCollection.FileFormat.Nist, null).ToByteArray());
                // One type-1 header record plus one type-14 record per captured finger; the
                // NoPrint ring finger adds none.
                Assert.Equal(4, nist.Count);
                // Field 1.003 separates type from index with 0x1F and entries with 0x1E. Its first
                // entry pairs type 1 with the count 3 of the records that follow, then type 14 is
                // listed with indexes 1, 2 and 3.
                Assert.Equal("1\x1F" + "3\x1E" + "14\x1F" + "1\x1E" + "14\x1F" + "2\x1E" + "14\x1F" + "3", nist[0]["1.003"]);
                for (int n = 1; n <= 3; n++)
                {
                    var rec = nist[n];
                    // Fields 13, 6, 7, 12 and 11 are finger position, width, height, bits per
                    // pixel and compression, so finger n is (20 + n) x 30 at 8 bits, uncompressed.
                    Assert.Equal(new[] { n.ToString(), (20 + n).ToString(), "30", "8", "NONE" },
                        new[] { rec["14.013"], rec["14.006"], rec["14.007"], rec["14.012"], rec["14.011"] });
                    var pixels = rec["14.999"];
                    Assert.Equal((20 + n) * 30, pixels.Length);
                    // One byte per pixel puts row 2, column 1 at index 2 * (20 + n) + 1, which is
                    // the marker written by Scanner; for n = 2 that is index 45, with value 202.
                    Assert.Equal(new[] { 10 * n, 200 + n }, new[] { (int)pixels[0], (int)pixels[2 * (20 + n) + 1] });
                }

                var fmr = dev.Scanner.GetFingerCollection(task).Save(FingerCollection.FileFormat.FingerMinutiaRecord, null).ToByteArray();
                // The header starts with the format identifier and the version, each four bytes
                // ending in a zero. Bytes 8 to 11 hold the whole record's length, big-endian.
                Assert.Equal("FMR\0 20\0", Encoding.ASCII.GetString(fmr, 0, 8));
                Assert.Equal(fmr.Length, fmr[8] << 24 | fmr[9] << 16 | fmr[10] << 8 | fmr[11]);
                // Width and height are 16-bit big-endian values at offsets 14 and 16; 23 x 30
                // matches the widest of the three fingers.
                Assert.Equal(new[] { 23, 30 }, new[] { fmr[14] << 8 | fmr[15], fmr[16] << 8 | fmr[17] });
                // Byte 22 counts the finger views; each view takes 6 bytes from offset 24 and
                // starts with its finger position.
                Assert.Equal(3, fmr[22]);
                Assert.Equal(new[] { 1, 2, 3 }, Enumerable.Range(0, 3).Select(i => (int)fmr[24 + 6 * i]));
                // A length of 24 + 3 * 6 = 42 leaves no room for minutiae or extended data after
                // the three view headers.
                Assert.Equal(24 + 3 * 6, fmr.Length);

                // Add changes the task in place. The left thumb was never captured, so a
                // collection built from this task cannot be saved and reports the finger as not
                // found.
                task.Add(FingerPosition.LeftThumb, FingerCondition.Available);
                Assert.Throws<EntryNotFound>(() => dev.Scanner.GetFingerCollection(task).Save(FingerCollection.FileFormat.Nist, null));
            }
        }
    }
}
