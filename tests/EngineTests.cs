/*
 * Tests the document-reading engine against a simulated reader whose device folder holds PNG page
 * images and an optional mrz.txt. ScanPage calls TestDevices.NewRoot, writes that folder, selects
 * the device and scans page 1. The tests then run Analyze, ReadField, GenerateLatentImage or
 * LoadDocument on the result. They read the documents back through their variant trees with Fields
 * and GrayAt, comparing values, checksum statuses and single pixels against what was written.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Pr22.Exceptions;
using Pr22.Imaging;
using Pr22.Processing;
using Pr22.Task;
using Pr22.Util;
using Xunit;

namespace Pr22.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Two-line, 44-character passport MRZ in which each numeric field of Line2 is followed by
        /// its check digit. For example, birth date 640812 with weights 7,3,1,7,3,1 gives
        /// 42+12+0+56+3+2 = 115, so its digit is 5.
        /// </summary>
        const string Line1 = "P<D<<SCHMIDT<<ANNA<LENA<<<<<<<<<<<<<<<<<<<<<";
        const string Line2 = "C01X00T478D<<6408125F27083111234567890<<<<78";

        /// <summary>
        /// Turns an MRZ field into the integer ID that the document's field list uses, so expected
        /// dictionaries are keyed the same way as the result of Fields.
        /// </summary>
        static int Code(FieldId id)
        {
            return new FieldReference(FieldSource.Mrz, id).Code;
        }

        // A reader with white and infra images (gray fill, marker at (1, 2)) and the MRZ lines; scans page 1.
        static Page ScanPage(DocumentReaderDevice dev, params string[] mrz)
        {
            TestDevices.NewRoot();
            var dir = TestDevices.Device("PR-Engine");
            TestDevices.Png(Path.Combine(dir, "white.png"), 8, 6, Color.FromArgb(200, 200, 200), Color.FromArgb(10, 10, 10));
            TestDevices.Png(Path.Combine(dir, "infra.png"), 8, 6, Color.FromArgb(90, 90, 90), Color.FromArgb(40, 40, 40));
            // With no MRZ lines no mrz.txt is written, which is how NoMrzOrNoImageIsNoData gets a
            // page without MRZ data.
            if (mrz.Length > 0)
                File.WriteAllLines(Path.Combine(dir, "mrz.txt"), mrz);
            dev.UseDevice("PR-Engine");
            // Light.All asks for every light the device offers; the caller disposes the returned
            // page.
            return dev.Scanner.Scan(new DocScannerTask().Add(Light.All), PagePosition.First);
        }

        // id -> (value, checksum status) of the document's fields.
        static Dictionary<int, Tuple<string, Status>> Fields(Document doc)
        {
            var result = new Dictionary<int, Tuple<string, Status>>();
            // The field list is the first child with the FieldList ID; each item's ID is the field
            // code, and its Checksum child holds the status as an integer.
            var list = doc.ToVariant().GetChild((int)VariantId.FieldList, 0);
            for (int i = 0; i < list.NItems; i++)
            {
                var f = list[i];
                // Dictionary.Add throws on a repeated ID, so a document that reports the same
                // field twice fails the test instead of being merged.
                result.Add(f.ID, Tuple.Create(f.ToString(), (Status)f.GetChild((int)VariantId.Checksum, 0).ToInt()));
            }
            return result;
        }

        /// <summary>
        /// Converts to one-byte gray and reads row y, column x, using SLine as the row stride in
        /// bytes so that row padding does not shift the offset; the read happens inside the using,
        /// before the converted copy is released.
        /// </summary>
        static byte GrayAt(RawImage img, int x, int y)
        {
            using (var gray = img.Convert(RawImage.PixelFormat.Gray, 0, 0, 0))
                return Marshal.ReadByte(gray.RawData, y * gray.SLine + x);
        }

        [Fact]
        public void AnalyzeMrzGivesEveryFieldWithItsChecksumStatus()
        {
            using (var dev = new DocumentReaderDevice())
            using (var page = ScanPage(dev, Line1, Line2))
            using (var doc = page.Analyze(new EngineTask().Add(FieldSource.Mrz, FieldId.All)))
            {
                // Only the four fields followed by a check digit in Line2 report Ok; the others
                // have no checksum. The single '<' between the given names becomes a space, and
                // the trailing filler is dropped.
                var expected = new Dictionary<int, Tuple<string, Status>>
                {
                    { Code(FieldId.Type), Tuple.Create("P", Status.NoChecksum) },
                    { Code(FieldId.IssueCountry), Tuple.Create("D", Status.NoChecksum) },
                    { Code(FieldId.Surname), Tuple.Create("SCHMIDT", Status.NoChecksum) },
                    { Code(FieldId.Givenname), Tuple.Create("ANNA LENA", Status.NoChecksum) },
                    { Code(FieldId.DocumentNumber), Tuple.Create("C01X00T47", Status.Ok) },
                    { Code(FieldId.Nationality), Tuple.Create("D", Status.NoChecksum) },
                    { Code(FieldId.BirthDate), Tuple.Create("640812", Status.Ok) },
                    { Code(FieldId.Sex), Tuple.Create("F", Status.NoChecksum) },
                    { Code(FieldId.ExpiryDate), Tuple.Create("270831", Status.Ok) },
                    { Code(FieldId.PersonalNumber), Tuple.Create("1234567890", Status.Ok) },
                };
                Assert.Equal(expected, Fields(doc));
            }
        }

        [Fact]
        public void WrongCheckDigitIsInvalidAndEmptyFillerCheckIsOk()
        {
            // birth date check digit 6 instead of 5; empty personal number with '<' as its check digit
            using (var dev = new DocumentReaderDevice())
            using (var page = ScanPage(dev, Line1, "C01X00T478D<<6408126F2708311<<<<<<<<<<<<<<<4"))
            using (var doc = page.Analyze(new EngineTask().Add(FieldSource.Mrz, FieldId.All)))
            {
                var fields = Fields(doc);
                Assert.Equal(Status.InvalidChecksum, fields[Code(FieldId.BirthDate)].Item2);
                Assert.Equal(Status.Ok, fields[Code(FieldId.ExpiryDate)].Item2);
                // An all-filler field comes back as an empty string rather than a run of '<', and
                // its status is Ok rather than NoChecksum.
                Assert.Equal(Tuple.Create("", Status.Ok), fields[Code(FieldId.PersonalNumber)]);
            }
            // '<' is no check digit of a filled field: birth date 640817 has the check digit 0
            using (var dev = new DocumentReaderDevice())
            using (var page = ScanPage(dev, Line1, "C01X00T478D<<640817<F27083111234567890<<<<78"))
            using (var doc = page.Analyze(new EngineTask().Add(FieldSource.Mrz, FieldId.All)))
                Assert.Equal(Status.InvalidChecksum, Fields(doc)[Code(FieldId.BirthDate)].Item2);
        }

        [Fact]
        public void TaskCodesChooseTheFields()
        {
            using (var dev = new DocumentReaderDevice())
            using (var page = ScanPage(dev, Line1, Line2))
            {
                // Asking for one field yields exactly that one key, so Analyze adds no fields that
                // were not requested.
                using (var doc = page.Analyze(new EngineTask().Add(FieldSource.Mrz, FieldId.Surname)))
                    Assert.Equal(new[] { Code(FieldId.Surname) }, Fields(doc).Keys);
                // Del removes the sex field from the set built by Add, so of the ten MRZ fields
                // nine remain.
                var task = new EngineTask().Add(FieldSource.All, FieldId.All).Del(FieldSource.Mrz, FieldId.Sex);
                using (var doc = page.Analyze(task))
                {
                    var fields = Fields(doc);
                    Assert.Equal(9, fields.Count);
                    Assert.False(fields.ContainsKey(Code(FieldId.Sex)));
                }
                // A task with nothing added still returns a document, just with an empty field
                // list, instead of throwing.
                using (var doc = page.Analyze(new EngineTask()))
                    Assert.Empty(Fields(doc));
            }
        }

        [Fact]
        public void NoMrzOrNoImageIsNoData()
        {
            using (var dev = new DocumentReaderDevice())
            using (var page = ScanPage(dev))
            {
                // ScanPage(dev) wrote no mrz.txt, so MRZ analysis has nothing to read.
                Assert.Throws<NoDataAvailable>(() => page.Analyze(new EngineTask().Add(FieldSource.Mrz, FieldId.All)));
                // Dropping the first character of the second line leaves it 43 characters long,
                // which is also reported as no data rather than as a partial read.
                File.WriteAllText(Path.Combine(TestDevices.Device("PR-Engine"), "mrz.txt"), Line1 + "\n" + Line2.Substring(1) + "\n");
                Assert.Throws<NoDataAvailable>(() => page.Analyze(new EngineTask().Add(FieldSource.Mrz, FieldId.All)));
                File.WriteAllLines(Path.Combine(TestDevices.Device("PR-Engine"), "mrz.txt"), new[] { Line1, Line2 });
                // With valid MRZ lines but the white and infra images removed from the page,
                // analysis again finds no data; Del returns the page, so the calls chain.
                page.Del(Light.White).Del(Light.Infra);
                Assert.Throws<NoDataAvailable>(() => page.Analyze(new EngineTask().Add(FieldSource.Mrz, FieldId.All)));
            }
        }

        [Fact]
        public void ReadFieldGivesTheMrzFieldsOfThePage()
        {
            using (var dev = new DocumentReaderDevice())
            using (var page = ScanPage(dev, Line1, Line2))
            using (var image = page.Select(Light.White))
            using (var param = new Variant(0, Variant.NullT.Null))
            using (var doc = image.ReadField(param))
            {
                var fields = Fields(doc);
                Assert.Equal(10, fields.Count);
                Assert.Equal(Tuple.Create("ANNA LENA", Status.NoChecksum), fields[Code(FieldId.Givenname)]);
                Assert.Equal(Tuple.Create("C01X00T47", Status.Ok), fields[Code(FieldId.DocumentNumber)]);
            }
        }

        [Fact]
        public void GenerateLatentImageGivesThePageImageOfThatLightInGray()
        {
            using (var dev = new DocumentReaderDevice())
            using (var page = ScanPage(dev, Line1, Line2))
            using (var image = page.Select(Light.Infra))
            using (var latent = image.GenerateLatentImage(""))
            {
                Assert.Equal(RawImage.PixelFormat.Gray, latent.Format);
                Assert.Equal(new Size(8, 6), latent.Size);
                Assert.Equal(90, GrayAt(latent, 0, 0));
                Assert.Equal(40, GrayAt(latent, 1, 2));
            }
        }

        [Fact]
        public void LoadDocumentGivesOnePageHoldingTheImage()
        {
            using (var dev = new DocumentReaderDevice())
            using (ScanPage(dev, Line1, Line2))
            {
                // The loose PNG goes under the directory named by GXSD_DEVICES, not into the
                // device folder, so LoadDocument gets it only as bytes.
                var file = Path.Combine(Environment.GetEnvironmentVariable("GXSD_DEVICES"), "doc.png");
                TestDevices.Png(file, 5, 7, Color.FromArgb(70, 70, 70), Color.FromArgb(250, 250, 250));
                using (var doc = dev.Scanner.LoadDocument(new BinData(File.ReadAllBytes(file))))
                using (var img = new RawImage())
                {
                    // The page list holds one page whose single child is the image, and that image
                    // is tagged with the White light.
                    var pages = doc.ToVariant().GetChild((int)VariantId.PageList, 0);
                    Assert.Equal(1, pages.NItems);
                    Assert.Equal(1, pages[0].NItems);
                    img.FromVariant(pages[0][0]);
                    Assert.Equal(new Size(5, 7), img.Size);
                    Assert.Equal(70, GrayAt(img, 0, 0));
                    Assert.Equal(250, GrayAt(img, 1, 2));
                    Assert.Equal((int)Light.White, pages[0][0].GetChild((int)VariantId.Light, 0).ToInt());
                }
            }
        }

        [Fact]
        public void DocumentAndEngineAreReleased()
        {
            using (var dev = new DocumentReaderDevice())
            using (var page = ScanPage(dev, Line1, Line2))
            {
                // After Dispose the document's variant is no longer valid, and a second Dispose
                // must not throw.
                var doc = page.Analyze(new EngineTask().Add(FieldSource.Mrz, FieldId.All));
                doc.Dispose();
                Assert.False(doc.ToVariant().IsValid());
                doc.Dispose();

                // Engine is cached per device: repeated reads return the same object until Close,
                // after which a new one is made.
                var engine = dev.Engine;
                Assert.Same(engine, dev.Engine);
                dev.Close();
                Assert.NotSame(engine, dev.Engine);
            }
        }
    }
}
