/*
 * Integration tests of DocumentReaderDevice against device folders made by TestDevices, where each
 * reader folder holds one PNG image per light. The tests cover connection by index or name,
 * version and property lookup, event delivery, peripherals, scanner information, page building and
 * asynchronous tasks. Each image carries a coloured marker pixel at (1, 2), so a test can tell
 * which light's file a returned image came from. Every test calls TestDevices.NewRoot before it
 * makes its folders.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Pr22.Control;
using Pr22.Events;
using Pr22.Exceptions;
using Pr22.Imaging;
using Pr22.Task;
using Pr22.Util;
using Xunit;

namespace Pr22.Tests
{
    public class DocumentReaderTests
    {
        /// <summary>
        /// Three distinct marker colours, each unlike its image's background, identify the white,
        /// infra and uv files.
        /// </summary>
        static readonly Color WhiteMark = Color.FromArgb(200, 10, 20), InfraMark = Color.FromArgb(30, 160, 40),
            UvMark = Color.FromArgb(50, 60, 210);

        // A reader with white, infra and uv images of 64x48 (each its own marker at (1, 2)).
        static string Reader(string name, bool calibrated = true)
        {
            var dir = TestDevices.Device(name);
            TestDevices.Png(Path.Combine(dir, "white.png"), 64, 48, Color.White, WhiteMark);
            TestDevices.Png(Path.Combine(dir, "infra.png"), 64, 48, Color.Gray, InfraMark);
            TestDevices.Png(Path.Combine(dir, "uv.png"), 64, 48, Color.Navy, UvMark);
            // This empty file is what makes Info.IsCalibrated return true;
            // ScannerInformationComesFromTheDevice checks the opposite case with PR-B, which lacks
            // it.
            if (calibrated)
                File.WriteAllText(Path.Combine(dir, "calibrated"), "");
            return dir;
        }

        static DocumentReaderDevice Open(string name)
        {
            return new DocumentReaderDevice().UseDevice(name);
        }

        // The pixel at (1, 2), read from the image's own pixels.
        static Color Marker(RawImage image)
        {
            using (var bgra = image.Convert(RawImage.PixelFormat.BGRA, 0, 0, 0))
            {
                var p = new byte[4];
                // Row 2 starts SLine * 2 bytes in, and column 1 is 4 bytes further on because BGRA
                // uses 4 bytes per pixel. The bytes come in B, G, R, A order and are reordered for
                // FromArgb.
                Marshal.Copy(bgra.RawData + bgra.SLine * 2 + 4, p, 0, 4);
                return Color.FromArgb(p[3], p[2], p[1], p[0]);
            }
        }

        /// <summary>
        /// Lights are added in the order given, which is the order the image events and
        /// SelectByIndex report them in.
        /// </summary>
        static DocScannerTask Lights(params Light[] lights)
        {
            var task = new DocScannerTask();
            foreach (var l in lights)
                task.Add(l);
            return task;
        }

        [Fact]
        public void ConnectsByIndexOrName()
        {
            TestDevices.NewRoot();
            Reader("PR-A");
            Reader("PR-B");
            TestDevices.Device("FPS-X");
            // FPS-X is a device folder too but is left out of the document reader list, and PR-A
            // is listed before PR-B.
            Assert.Equal(new[] { "PR-A", "PR-B" }, DocumentReaderDevice.GetDeviceList());

            var dev = new DocumentReaderDevice();
            // Index 1 selects the second listed device, and Peripherals follows whichever device
            // was chosen last.
            Assert.Equal("PR-B", dev.UseDevice(1).DeviceName);
            Assert.Equal("PR-B", dev.Peripherals.Info.DeviceName);
            Assert.Equal("PR-A", dev.UseDevice("PR-A").DeviceName);
            Assert.Equal("PR-A", dev.Peripherals.Info.DeviceName);
            // A negative index is an invalid parameter, while an index past the end of the list or
            // an unknown name is NoSuchDevice.
            Assert.Throws<InvalidParameter>(() => dev.UseDevice(-1));
            Assert.Throws<NoSuchDevice>(() => dev.UseDevice(2));
            Assert.Throws<NoSuchDevice>(() => dev.UseDevice("PR-Z"));
            // 'A' reports the library assembly's file version, 'S' reports the api_version
            // property, and an unknown letter such as 'X' gives "-".
            Assert.Equal(System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(DocumentReaderDevice).Assembly.Location).FileVersion,
                dev.GetVersion('A'));
            Assert.Equal(dev.GetProperty("api_version"), dev.GetVersion('S'));
            Assert.NotEmpty(dev.GetVersion('S'));
            Assert.Equal("-", dev.GetVersion('X'));
            dev.SetProperty("test/value", "42");
            Assert.Equal("42", dev.GetProperty("test/value"));
            dev.Close();
            // Close clears DeviceName to "". Dispose may run twice, and Close and Dispose also
            // work on a device that was never opened.
            Assert.Equal("", dev.DeviceName);
            dev.Dispose();
            dev.Dispose();
            var none = new DocumentReaderDevice();
            none.Close();
            none.Dispose();
            none.Dispose();
        }

        [Fact]
        public void HandlersReceiveTheDeviceEvents()
        {
            TestDevices.NewRoot();
            Reader("PR-A");
            Reader("PR-B");
            var got = new List<string>();
            using (var dev = new DocumentReaderDevice())
            {
                // Connection is subscribed before UseDevice, so it sees the connect with device
                // number 1, which is PR-B's index.
                dev.Connection += (s, e) => got.Add("conn " + e.DeviceNumber);
                dev.UseDevice("PR-B");
                dev.PresenceStateChanged += (s, e) => got.Add("presence " + e.State);
                dev.PowerChanged += (s, e) => got.Add("power " + e.State);
                dev.KeyPressed += (s, e) => got.Add("key " + e.KeyCode);
                dev.DeviceUpdate += (s, e) => got.Add("update " + e.part);
                // The presence and power handlers were added after connecting yet still receive
                // the current state, while the key and update handlers receive nothing.
                Assert.Equal(new[] { "conn 1", "presence Present", "power 1" }, got);

                got.Clear();
                dev.ScanStarted += (s, e) => got.Add("started " + e.Page);
                dev.DocFrameFound += (s, e) => got.Add("frame " + e.Page);
                dev.ImageScanned += (s, e) => got.Add("image " + e.Page + " " + e.Light);
                dev.ScanFinished += (s, e) => got.Add("finished " + e.Page + " " + e.Status);
                Assert.Empty(got);
                dev.Scanner.Scan(Lights(Light.White, Light.UV), PagePosition.First);
                dev.Scanner.Scan(Lights(Light.Infra), PagePosition.Next);
                // Each scan raises started, then frame, then one image event per light in task
                // order, then finished. First gives page 0 and Next gives page 1.
                Assert.Equal(new[] { "started 0", "frame 0", "image 0 White", "image 0 UV", "finished 0 ENOERR",
                    "started 1", "frame 1", "image 1 Infra", "finished 1 ENOERR" }, got);
            }
        }

        [Fact]
        public void RemovedOrThrowingHandlersDoNotDisturbTheDevice()
        {
            TestDevices.NewRoot();
            Reader("PR-A");
            using (var dev = Open("PR-A"))
            {
                int calls = 0;
                EventHandler<ImageEventArgs> counter = (s, e) => calls++;
                dev.ImageScanned += counter;
                // Once counter is removed it never runs, so calls stays 0 through the scan.
                dev.ImageScanned -= counter;
                calls = 0;
                // The throwing handler does not stop the scan: the image is still returned, and
                // the exception's message ends up in the "log/message" property.
                dev.ImageScanned += (s, e) => throw new InvalidOperationException("boom");
                var page = dev.Scanner.Scan(Lights(Light.White), PagePosition.First);
                Assert.Equal(0, calls);
                Assert.Equal(WhiteMark.ToArgb(), Marker(page.Select(Light.White).GetImage()).ToArgb());
                Assert.Contains("boom", dev.GetProperty("log/message"));
            }
        }

        [Fact]
        public void PeripheralsReportAndControlTheDevice()
        {
            TestDevices.NewRoot();
            var dir = Reader("PR-A");
            // The user-data area is 48 bytes holding 1 to 48, read from userdata.bin.
            var stored = Enumerable.Range(1, 48).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(dir, "userdata.bin"), stored);
            using (var dev = Open("PR-A"))
            {
                var p = dev.Peripherals;
                Assert.Equal("PR-A", p.Info.DeviceName);
                Assert.Equal("PR-A", p.ToString());
                var colors = p.Info.ToVariant().GetChild(-803209206, 0).ToIntArray();
                var leds = p.StatusLeds;
                // There is one LED per entry of an int array under the info variant. Its colour is
                // the entry, and its mask is the bit of its position, so the third LED has mask 4.
                Assert.Equal(colors, leds.Select(l => (int)l.color));
                Assert.Equal(Enumerable.Range(0, colors.Length).Select(i => 1 << i), leds.Select(l => l.ledMask));

                var power = new List<int>();
                dev.PowerChanged += (s, e) => power.Add(e.State);
                // Cleared after subscribing because the handler is called at once with the current
                // power state; only Suspend's 0 and WakeUp's 1 remain.
                power.Clear();
                p.PowerControl.Suspend();
                p.PowerControl.WakeUp();
                Assert.Equal(new[] { 0, 1 }, power);

                var ud = p.UserData;
                Assert.Equal(48, ud.GetSize());
                Assert.Equal(stored, ud.Read());
                ud.Write(new byte[] { 9, 8, 7 });
                // Writing 3 bytes replaces the whole 48-byte area, so the rest reads back as 45
                // zeros. Writing 49 bytes exceeds the size.
                Assert.Equal(new byte[] { 9, 8, 7 }.Concat(new byte[45]), ud.Read());
                Assert.Throws<DataOutOfRange>(() => ud.Write(new byte[49]));
            }
            // After disposal the file still holds the original bytes, so the writes never reached
            // it.
            Assert.Equal(stored, File.ReadAllBytes(Path.Combine(dir, "userdata.bin")));
        }

        [Fact]
        public void ScannerInformationComesFromTheDevice()
        {
            TestDevices.NewRoot();
            Reader("PR-A");
            var dir = TestDevices.Device("PR-B");
            TestDevices.Png(Path.Combine(dir, "infra.png"), 30, 20, Color.Gray, InfraMark);
            TestDevices.Png(Path.Combine(dir, "edge.png"), 30, 20, Color.Gray, InfraMark);
            using (var dev = Open("PR-A"))
            {
                var info = dev.Scanner.Info;
                // The lights come from the image files present, in the order White, Infra, UV. The
                // hardware version 'H' is known, but 'Q' gives "-".
                Assert.Equal(new[] { Light.White, Light.Infra, Light.UV }, info.GetLights().ToArray());
                Assert.NotEqual("-", info.GetVersion('H'));
                Assert.Equal("-", info.GetVersion('Q'));
                Assert.True(info.IsCalibrated());
                Assert.Equal(1, info.GetWindowCount());
                // There is one window, and its size is that of the images: 64 by 48 here and 30 by
                // 20 for PR-B.
                Assert.Equal(new Rectangle(0, 0, 64, 48), info.GetSize(0));
            }
            using (var dev = Open("PR-B"))
            {
                var info = dev.Scanner.Info;
                // PR-B has only infra and edge images, so it offers just those two lights and is
                // not calibrated.
                Assert.Equal(new[] { Light.Infra, Light.Edge }, info.GetLights().ToArray());
                Assert.False(info.IsCalibrated());
                Assert.Equal(new Rectangle(0, 0, 30, 20), info.GetSize(0));
            }
        }

        [Fact]
        public void ScanBuildsPagesOfTheChosenLights()
        {
            TestDevices.NewRoot();
            Reader("PR-A");
            using (var dev = Open("PR-A"))
            {
                var sc = dev.Scanner;
                var first = sc.Scan(Lights(Light.White, Light.Infra), PagePosition.First);
                // SelectByIndex follows the order in which the task added the lights. Index 2 is
                // past the two images, and a light that was not scanned gives EntryNotFound.
                Assert.Equal(new[] { Light.White, Light.Infra }, new[] { first.SelectByIndex(0).Light, first.SelectByIndex(1).Light });
                Assert.Throws<DataOutOfRange>(() => first.SelectByIndex(2));
                Assert.Throws<EntryNotFound>(() => first.Select(Light.UV));
                var infra = first.Select(Light.Infra);
                Assert.Equal(InfraMark.ToArgb(), Marker(infra.GetImage()).ToArgb());
                // The bitmap keeps the marker at (1, 2) and the gray background elsewhere, checked
                // here at (10, 10).
                using (var bm = infra.ToBitmap())
                    Assert.Equal((InfraMark.ToArgb(), Color.Gray.ToArgb()), (bm.GetPixel(1, 2).ToArgb(), bm.GetPixel(10, 10).ToArgb()));
                Assert.Equal(InfraMark.ToArgb(), Marker(infra.DocView().GetImage()).ToArgb());
                Assert.Equal(InfraMark.ToArgb(), Marker(infra.ToPage().Select(Light.Infra).GetImage()).ToArgb());
                var replaced = first.ImageList;
                // The list is taken before Del so that its validity can be checked afterwards.
                Assert.Throws<EntryNotFound>(() => first.Del(Light.White).Select(Light.White));
                Assert.False(replaced.IsValid());   // Del released the list it replaced

                // All minus White scans Infra and UV onto the next page, which becomes page 1 and
                // the active page.
                sc.Scan(Lights(Light.All).Del(Light.White), PagePosition.Next);
                Assert.Equal("1", dev.GetProperty("act_page"));
                Assert.Equal(UvMark.ToArgb(), Marker(sc.GetPage(1).Select(Light.UV).GetImage()).ToArgb());
                // Scanning with Current replaces the images of page 1 rather than adding to them:
                // White is now present and UV is gone, while page 0 keeps Infra.
                var current = sc.Scan(Lights(Light.White), PagePosition.Current);
                Assert.Equal(WhiteMark.ToArgb(), Marker(current.Select(Light.White).GetImage()).ToArgb());
                Assert.Throws<EntryNotFound>(() => sc.GetPage(1).Select(Light.UV));
                Assert.NotNull(sc.GetPage(0).Select(Light.Infra));

                // Scanning with First again restarts the page list: page 0 now has only UV, and
                // page 1 no longer exists.
                sc.Scan(Lights(Light.UV), PagePosition.First);
                Assert.Throws<EntryNotFound>(() => sc.GetPage(0).Select(Light.White));
                Assert.ThrowsAny<General>(() => sc.GetPage(1));
            }
        }

        [Fact]
        public void TasksRunAsynchronously()
        {
            TestDevices.NewRoot();
            Reader("PR-A");
            TestDevices.Device("PR-Empty");
            using (var dev = Open("PR-A"))
            {
                var sc = dev.Scanner;
                var scan = sc.StartScanning(Lights(Light.UV), PagePosition.First);
                // Right after StartScanning the task reports state 2. Stop followed by Wait
                // finishes it, and page 0 then holds the UV image.
                Assert.Equal(2, scan.GetState());
                scan.Stop().Wait();
                Assert.Equal(UvMark.ToArgb(), Marker(sc.GetPage(0).Select(Light.UV).GetImage()).ToArgb());
                // The preview shows the white image's marker.
                Assert.Equal(WhiteMark.ToArgb(), Marker(sc.GetPreview()).ToArgb());

                var states = new List<PresenceState>();
                int previews = 0;
                dev.PresenceStateChanged += (s, e) => states.Add(e.State);
                dev.PreviewCaptured += (s, e) => previews++;
                // Both lists are reset after subscribing, because the presence handler is called
                // at once with the current state.
                states.Clear();
                previews = 0;
                var detect = sc.StartTask(FreerunTask.Detection());
                // Starting detection reports Present for a device that has images. Its state is 1,
                // and Stop returns the task with state 3.
                Assert.Equal(new[] { PresenceState.Present }, states.ToArray());
                Assert.Equal(1, detect.GetState());
                Assert.Equal(3, detect.Stop().GetState());
                sc.StartTask(FreerunTask.LiveStream()).Stop();
                // A live stream that is started and stopped at once still captures one preview.
                Assert.Equal(1, previews);

                sc.StartScanning(Lights(Light.White), PagePosition.Next).Wait();
                // CleanUpLastPage drops only page 1, the page the Next scan made; CleanUpData then
                // drops page 0 as well.
                sc.CleanUpLastPage();
                Assert.NotNull(sc.GetPage(0));
                Assert.ThrowsAny<General>(() => sc.GetPage(1));
                sc.CleanUpData();
                Assert.ThrowsAny<General>(() => sc.GetPage(0));

                dev.UseDevice("PR-Empty");
                states.Clear();
                dev.Scanner.StartTask(FreerunTask.Detection()).Stop();
                // PR-Empty has no image files, so detection reports Empty.
                Assert.Equal(new[] { PresenceState.Empty }, states.ToArray());
            }
        }
    }
}
