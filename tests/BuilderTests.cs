/*
 * Unit tests for the value and builder types that need no device: BinData conversions, the Add/Del
 * lists of the scanner, engine and card tasks, FieldReference codes and conversions, card file
 * naming, and the finger-positioning failure mask. The assertions fix the exact codes and strings
 * these types produce.
 */
using System.Collections.Generic;
using System.IO;
using Pr22.ECardHandling;
using Pr22.Exceptions;
using Pr22.Imaging;
using Pr22.Processing;
using Pr22.Task;
using Xunit;

namespace Pr22.Tests
{
    public class BuilderTests
    {
        [Fact]
        public void BinDataHoldsFilesStringsAndBytes()
        {
            var path = Path.GetTempFileName();
            new BinData(new byte[] { 1, 2, 3 }).Save(path);
            Assert.Equal(new byte[] { 1, 2, 3 }, new BinData().Load(path).ToByteArray());
            Assert.Equal("abc", new BinData().SetString("abc").ToString());
            // A list of lines is joined with "\n" and gets no trailing newline; an empty list
            // gives "".
            Assert.Equal("a\nb", new BinData().SetString(new List<string> { "a", "b" }).ToString());
            Assert.Equal("", new BinData().SetString(new List<string>()).ToString());
            Assert.Equal(new byte[] { 9 }, new BinData().SetByteArray(new byte[] { 9 }).ToByteArray());
            System.IO.File.Delete(path);
        }

        [Fact]
        public void TasksCollectWhatToAddAndLeaveOut()
        {
            var scan = new DocScannerTask().Add(Light.White).Add(Light.Infra).Del(Light.UV);
            // Add records a light's code and Del its negation, in call order: White 1, Infra 2,
            // and UV deleted as -3.
            Assert.Equal(new List<int> { 1, 2, -3 }, scan.Lights);
            // Adding All replaces the whole list with the single code 0, and deleting All
            // afterwards empties it.
            Assert.Equal(new List<int> { 0 }, scan.Add(Light.All).Lights);
            Assert.Empty(scan.Del(Light.All).Lights);

            var engine = new EngineTask().Add(FieldSource.Mrz, FieldId.Surname).Del(FieldSource.Mrz, FieldId.Sex);
            // Field entries store the full reference code, so leaving out Mrz Sex stores -1120
            // after Surname's 1103.
            Assert.Equal(new List<int> { 1103, -1120 }, engine.Fields);
            Assert.Equal(new List<int> { 0 }, engine.Add(FieldSource.All, FieldId.All).Fields);
            Assert.Empty(engine.Del(new FieldReference(FieldSource.All, FieldId.All)).Fields);

            var card = new ECardTask { AuthLevel = AuthLevel.Opt }.Add(new ECardHandling.File[] { FileId.Com, ECardHandling.File.DG(1) }).Del(FileId.Sod);
            // Files are stored by id: Com 0, DG1 1, and Sod deleted as -31. All is stored as 999
            // and again replaces the earlier entries.
            Assert.Equal(new List<int> { 0, 1, -31 }, card.Files);
            Assert.Equal(new List<int> { 999 }, card.Add(FileId.All).Files);
            Assert.Empty(card.Del(FileId.All).Files);

            // The two freerun factories must give different task codes.
            Assert.NotEqual(FreerunTask.Detection().task, FreerunTask.LiveStream().task);
        }

        [Fact]
        public void FieldReferencesSplitAndConvert()
        {
            var surname = new FieldReference(FieldSource.Mrz, FieldId.Surname);
            Assert.Equal(1103, surname.Code);
            Assert.Equal(FieldSource.Mrz, surname.Source);
            Assert.Equal(FieldId.Surname, surname.Id);
            Assert.Equal("Mrz.Surname", surname.ToString("."));
            // An id with no name of its own prints as a named id followed by a number, with no
            // separator when none is passed.
            Assert.Equal("VizAuthenticity7", new FieldReference(FieldSource.Viz, (FieldId)507).ToString());
            Assert.Equal("MrzComposite8", new FieldReference(FieldSource.Mrz, (FieldId)8).ToString());

            var face = new FieldReference(FieldSource.ECard, FieldId.Face);
            Assert.Equal(FieldSource.ECard, face.Source);
            Assert.Equal(FieldId.Face, face.Id);
            Assert.Equal(FieldId.DullCheck, new FieldReference(FieldSource.Viz, FieldId.DullCheck).Id);

            // A data group converts to a FieldReference and back again, and DG2 keeps id 2 both
            // ways.
            var dg2 = (FieldReference)ECardHandling.File.DG(2);
            Assert.Equal(FieldId.DG2, dg2.Id);
            Assert.Equal(2, ((ECardHandling.File)dg2).Id);
            Assert.Equal(AuthProcess.BAC, (AuthProcess)(FieldReference)AuthProcess.BAC);
            Assert.Equal(FieldId.AuthBAC, ((FieldReference)AuthProcess.BAC).Id);
            // Conversions outside the mapped range throw DataOutOfRange: DG50 has no field, and a
            // plain Mrz field is neither a file nor an authentication.
            Assert.Throws<DataOutOfRange>(() => (FieldReference)ECardHandling.File.DG(50));
            Assert.Throws<DataOutOfRange>(() => (ECardHandling.File)surname);
            Assert.Throws<DataOutOfRange>(() => (AuthProcess)surname);
        }

        [Fact]
        public void FilesNameThemselves()
        {
            Assert.Equal("Sod", ((ECardHandling.File)FileId.Sod).ToString());
            Assert.Equal("DG14", ECardHandling.File.DG(14).ToString());
            Assert.Equal("Block3", ECardHandling.File.Block(3, 16).ToString());
            // A block id adds 0x20000000, the block size shifted left 16 bits and the block
            // number, so Block(3, 16) gives 0x20000000 + 0x100000 + 3.
            Assert.Equal(0x20000000 + (16 << 16) + 3, ECardHandling.File.Block(3, 16).Id);
            // A memory-address id is 0x40000000 plus the address, and the length does not appear
            // in it. The name shows the address in decimal, so 0x120 becomes 288.
            Assert.Equal(0x40000000 + 0x120, ECardHandling.File.MemAddress(0x120, 0x100).Id);
            Assert.Equal("Address288", ECardHandling.File.MemAddress(0x120).ToString());
            Assert.Equal("Sector5", ECardHandling.File.Sector(5, 2).ToString());
        }

        [Fact]
        public void PositioningFailureNamesItsBits()
        {
            // The mask 16 | 64 | 1, that is 81, sets exactly the bits behind IsMissing,
            // AreHandsSwapped and OffscreenLeft, so HasExtra stays false.
            var failure = new Events.FingerEventArgs(16 | 64 | 1).fingerFailureMask;
            Assert.True(failure.IsMissing());
            Assert.True(failure.AreHandsSwapped());
            Assert.True(failure.OffscreenLeft());
            Assert.False(failure.HasExtra());
            // ToString names the set bits separated by commas, here left, missing, hands; a zero
            // mask gives an empty string.
            Assert.Equal("left,missing,hands", failure.ToString());
            Assert.Equal("", new Events.FingerEventArgs(0).fingerFailureMask.ToString());
        }
    }
}
