/*
 * Integration tests of the RFID card path. CardFolder lays out a device whose cards are folders of
 * data-group files plus text files for type, applications, authentications, password and hashes.
 * The tests check reader discovery, card connection, file access before and after authentication,
 * hash checks, the authentication sequence and its result, StartRead with its events, and the
 * scopes of the certificate managers. Every test builds a fresh root through CardFolder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Pr22.ECardHandling;
using Pr22.Exceptions;
using Pr22.Processing;
using Pr22.Task;
using Pr22.Util;
using Xunit;
using Directory = System.IO.Directory;
using IOFile = System.IO.File;
using Path = System.IO.Path;

namespace Pr22.Tests
{
    public class ECardTests
    {
        const string Device = "PR-Card";
        /// <summary>
        /// The two MRZ lines of the card's password: one test splits them on '\n', and the others
        /// pass the string whole.
        /// </summary>
        const string Password = "P<UTOERIKSSON<<ANNA\nL898902C36UTO7408122F1204159";
        static readonly byte[] Com = { 0x60, 1, 2 }, Dg1 = Encoding.ASCII.GetBytes("DG1 data"), Dg2 = { 0xFF, 0xD8, 9 };

        // A reader with the card "0411" (and "0422"): Com, DG1, DG2, Sod; DG1 hashed right, DG2 wrong.
        static string CardFolder()
        {
            TestDevices.NewRoot();
            var card = Path.Combine(TestDevices.Device(Device), "cards", "0411");
            Directory.CreateDirectory(card);
            Directory.CreateDirectory(Path.Combine(card, "..", "0422"));
            // notes.txt is a plain file next to the card folders, and GetCards lists only the two
            // folders.
            IOFile.WriteAllText(Path.Combine(card, "..", "notes.txt"), "not a card");
            IOFile.WriteAllBytes(Path.Combine(card, "Com"), Com);
            IOFile.WriteAllBytes(Path.Combine(card, "DG1"), Dg1);
            IOFile.WriteAllBytes(Path.Combine(card, "DG2"), Dg2);
            IOFile.WriteAllBytes(Path.Combine(card, "Sod"), new byte[] { 0x77 });
            // The trailing newlines in type and password are not part of the values; CardType and
            // the password compare without them.
            IOFile.WriteAllText(Path.Combine(card, "type"), "ISO 14443 Type B\n");
            IOFile.WriteAllText(Path.Combine(card, "applications"), "Passport ID");
            // These names are offered by GetNextAuthentication in this order.
            IOFile.WriteAllText(Path.Combine(card, "auth"), "PACE BAC Passive InitTerminal");
            IOFile.WriteAllText(Path.Combine(card, "password"), Password + "\n");
            using (var sha = SHA256.Create())
                IOFile.WriteAllText(Path.Combine(card, "hashes"), "DG1 " + BitConverter.ToString(sha.ComputeHash(Dg1)).Replace("-", "")
                    + "\nDG2 " + BitConverter.ToString(sha.ComputeHash(Dg1)).Replace("-", "") + "\n");   // DG1's hash for DG2
            return card;
        }

        static ECard Connect(DocumentReaderDevice pr)
        {
            // ConnectCard takes an index into the list that GetCards returned, so the list is
            // fetched first.
            var reader = pr.Readers[0];
            reader.GetCards();
            return reader.ConnectCard(0);
        }

        [Fact]
        public void ReadersHoldTheRfidReaderOfTheDevice()
        {
            CardFolder();
            TestDevices.Device("PR-NoCards");
            using (var pr = new DocumentReaderDevice())
            {
                // A device object with no device chosen has no readers to report.
                Assert.ThrowsAny<General>(() => pr.Readers);
                Assert.ThrowsAny<General>(() => pr.Readers);   // a failed query caches no empty list
            }
            using (var pr = new DocumentReaderDevice().UseDevice("PR-NoCards"))
                Assert.Empty(pr.Readers);
            using (var pr = new DocumentReaderDevice().UseDevice(Device))
            {
                var reader = Assert.Single(pr.Readers);
                Assert.Equal("PR-Card RFID", reader.ToString());
                Assert.Equal(HWType.RFIDReader, reader.Info.HwType);
                Assert.NotEqual("-", reader.Info.GetVersion('H'));
                Assert.Equal("-", reader.Info.GetVersion('Q'));
                // After Close, GetCards fails with NoSuchDevice until Open is called, after which
                // both card folders are listed again.
                reader.Close();
                Assert.Throws<NoSuchDevice>(() => reader.GetCards());
                reader.Open();
                Assert.Equal(2, reader.GetCards().Count);
            }
        }

        [Fact]
        public void ConnectCardConnectsACardOfTheList()
        {
            CardFolder();
            using (var pr = new DocumentReaderDevice().UseDevice(Device))
            {
                var reader = pr.Readers[0];
                Assert.Equal(new[] { "0411", "0422" }, reader.GetCards());
                // Index 2 is past the two cards and gives null rather than throwing.
                Assert.Null(reader.ConnectCard(2));
                var card = reader.ConnectCard(1);
                Assert.Equal("0422", card.Serial);
                // Card 0422 is an empty folder, so it has no files.
                Assert.Empty(card.Files);
                card.Disconnect();
                Assert.Throws<DeviceIsDisconnected>(() => card.Files);
            }
        }

        [Fact]
        public void InfoApplicationsAndFilesDescribeTheCard()
        {
            CardFolder();
            using (var pr = new DocumentReaderDevice().UseDevice(Device))
            {
                var card = Connect(pr);
                // The type file's trailing newline is not part of CardType, and the applications
                // keep the file's order.
                Assert.Equal("ISO 14443 Type B", card.Info.CardType);
                Assert.Equal(new List<Application> { Application.Passport, Application.ID }, card.Applications);
                // ToString names the files in the order shown.
                Assert.Equal(new[] { "Com", "DG1", "DG2", "Sod" }, card.Files.Select(f => f.ToString()));
            }
        }

        [Fact]
        public void GetFileReadsAllowedFilesAndChecksTheirHashes()
        {
            CardFolder();
            using (var pr = new DocumentReaderDevice().UseDevice(Device))
            {
                var card = Connect(pr);
                // Com is readable before authentication and DG9 does not exist. DG1 needs
                // authentication first: both reading it and checking its hash fail until then.
                Assert.Equal(Com, card.GetFile(FileId.Com).ToByteArray());
                Assert.Throws<EntryNotFound>(() => card.GetFile(File.DG(9)));
                Assert.Throws<PermissionDenied>(() => card.GetFile(File.DG(1)));
                Assert.False(card.CheckHash(File.DG(1)));
                // The list of two lines is joined with "\n", which gives the file's password
                // without its trailing newline.
                card.Authenticate(AuthProcess.BAC, new BinData().SetString(Password.Split('\n').ToList()), 0);
                Assert.Equal(Dg1, card.GetFile(FileId.GeneralData).ToByteArray());
                // GeneralData maps to DG1 and Face to DG2, while a data group given by number
                // stays as it is.
                Assert.Equal(2, card.ConvertFileId(FileId.Face).Id);
                Assert.Equal(5, card.ConvertFileId(File.DG(5)).Id);
                // DG1 matches its hash. DG2 is checked against DG1's hash and fails, and Com has
                // no hash line at all.
                Assert.True(card.CheckHash(File.DG(1)));
                Assert.False(card.CheckHash(File.DG(2)));
                Assert.False(card.CheckHash(FileId.Com));
            }
        }

        [Fact]
        public void AuthenticationsFollowTheCardsListAndAreReported()
        {
            CardFolder();
            using (var pr = new DocumentReaderDevice().UseDevice(Device))
            {
                var card = Connect(pr);
                // With false the first pending process, PACE, is returned; with true it is skipped
                // and BAC is returned.
                Assert.Equal(AuthProcess.PACE, card.GetNextAuthentication(false));
                Assert.Equal(AuthProcess.BAC, card.GetNextAuthentication(true));
                Assert.Throws<AuthenticityFailed>(() => card.Authenticate(AuthProcess.BAC, new BinData().SetString("wrong"), 0));
                // A failed BAC leaves BAC pending, and once BAC succeeds Passive comes next.
                Assert.Equal(AuthProcess.BAC, card.GetNextAuthentication(false));
                card.Authenticate(AuthProcess.BAC, new BinData().SetString(Password), 0);
                Assert.Equal(AuthProcess.Passive, card.GetNextAuthentication(false));
                // Passive fails with AuthenticityFailed, and Active, which is not in the card's
                // list, is an invalid parameter.
                Assert.Throws<AuthenticityFailed>(() => card.Authenticate(AuthProcess.Passive, null, 0));
                Assert.Throws<InvalidParameter>(() => card.Authenticate(AuthProcess.Active, null, 0));
                card.Authenticate(AuthProcess.InitTerminal, null, 0);
                var challenge = card.GetAuthReferenceData().ToByteArray();
                // InitTerminal leaves an 8-byte challenge that changes on each run; after it the
                // list is used up.
                Assert.Equal(8, challenge.Length);
                card.Authenticate(AuthProcess.InitTerminal, null, 0);
                Assert.NotEqual(challenge, card.GetAuthReferenceData().ToByteArray());
                Assert.Equal(AuthProcess.None, card.GetNextAuthentication(false));

                using (var doc = card.GetAuthResult())
                {
                    var fields = doc.ToVariant().GetChild((int)VariantId.FieldList, 0);
                    var found = Enumerable.Range(0, fields.NItems).ToDictionary(i => fields[i].ID,
                        i => (Status)fields[i].GetChild((int)VariantId.Checksum, 0).ToInt());
                    // ToDictionary throws on a repeated code, so each process appears just once
                    // despite the failed BAC attempt. PACE was skipped and has no entry.
                    Assert.Equal(new Dictionary<int, Status> {
                        { ((FieldReference)AuthProcess.BAC).Code, Status.Ok },
                        { ((FieldReference)AuthProcess.Passive).Code, Status.Error },
                        { ((FieldReference)AuthProcess.InitTerminal).Code, Status.Ok } }, found);
                }
                // The card "0422" offers no authentication.
                Assert.Throws<InvalidParameter>(() => pr.Readers[0].ConnectCard(1).Authenticate(AuthProcess.InitTerminal, null, 0));
            }
        }

        [Fact]
        public void StartReadAuthenticatesAndReadsWithEvents()
        {
            var card0 = CardFolder();
            // mrz.txt is placed in the device folder, two levels above the card folder.
            IOFile.WriteAllText(Path.Combine(card0, "..", "..", "mrz.txt"), Password + "\n");
            using (var pr = new DocumentReaderDevice().UseDevice(Device))
            {
                var card = Connect(pr);
                var seen = new List<string>();
                pr.AuthBegin += (s, e) => seen.Add((e.Card == card) + " AuthBegin " + e.Authentication);
                pr.AuthFinished += (s, e) => seen.Add((e.Card == card) + " AuthFinished " + e.Authentication + " " + e.Result);
                pr.ReadBegin += (s, e) => seen.Add((e.Card == card) + " ReadBegin " + e.FileId);
                pr.ReadFinished += (s, e) => seen.Add((e.Card == card) + " ReadFinished " + e.FileId + " " + e.Result);
                pr.FileChecked += (s, e) => seen.Add((e.Card == card) + " FileChecked " + e.FileId + " " + e.Result);
                Assert.Empty(seen);

                var task = new ECardTask { AuthLevel = AuthLevel.Opt }.Add(FileId.GeneralData).Add(File.DG(2)).Add(File.DG(9));
                pr.Readers[0].StartRead(card, task).Wait();
                // At AuthLevel.Opt the read runs PACE, which succeeds, then Passive, which fails
                // without stopping the read, and BAC is not tried. Each file is then read and
                // checked in task order, with GeneralData reported as DG1. DG2 fails its check,
                // and DG9, which is absent, gets no check.
                Assert.Equal(new[] {
                    "True AuthBegin PACE", "True AuthFinished PACE ENOERR",
                    "True AuthBegin Passive", "True AuthFinished Passive EAUTH",
                    "True ReadBegin DG1", "True ReadFinished DG1 ENOERR", "True FileChecked DG1 ENOERR",
                    "True ReadBegin DG2", "True ReadFinished DG2 ENOERR", "True FileChecked DG2 ECHECK",
                    "True ReadBegin DG9", "True ReadFinished DG9 ENOENT" }, seen);

                seen.Clear();
                task = new ECardTask { AuthLevel = AuthLevel.Min }.Add(FileId.All).Del(File.DG(2));
                pr.Readers[0].StartRead(card, task).Wait();
                // At AuthLevel.Min no authentication runs, and All minus DG2 reads Com, DG1 and
                // Sod in that order.
                Assert.Equal(new[] { "True ReadFinished Com ENOERR", "True ReadFinished DG1 ENOERR", "True ReadFinished Sod ENOERR" },
                    seen.Where(s => s.Contains("ReadFinished")));
                Assert.DoesNotContain(seen, s => s.Contains("Auth"));

                // Com left out, under a culture whose upper case of "i" is not "I".
                seen.Clear();
                var culture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
                // The culture is restored in finally, so a failing read cannot leave tr-TR set on
                // the thread.
                try { pr.Readers[0].StartRead(card, new ECardTask { AuthLevel = AuthLevel.Min }.Add(FileId.All).Del(FileId.Com)).Wait(); }
                finally { Thread.CurrentThread.CurrentCulture = culture; }
                // The result must match the default culture's: All minus Com leaves DG1, DG2 and
                // Sod.
                Assert.Equal(new[] { "True ReadFinished DG1 ENOERR", "True ReadFinished DG2 ENOERR", "True ReadFinished Sod ENOERR" },
                    seen.Where(s => s.Contains("ReadFinished")));
            }
        }

        [Fact]
        public void CertificateManagersHaveTheirScopes()
        {
            CardFolder();
            using (var pr = new DocumentReaderDevice().UseDevice(Device))
            {
                var reader = pr.Readers[0];
                var card = Connect(pr);
                using (var global = pr.GlobalCertificateManager)
                using (var device = pr.CertificateManager)
                {
                    // The device gives a global manager and one of its own, and each is disposed
                    // by its using.
                    Assert.Equal(Certificates.Scope.Global, global.scope);
                    Assert.Equal(Certificates.Scope.DocumentReader, device.scope);
                }
                Assert.Equal(Certificates.Scope.CardReader, reader.CertificateManager.scope);
                // A card reader's manager is owned by the reader's name, and a card's manager by
                // the card's serial.
                Assert.Equal("PR-Card RFID", reader.CertificateManager.owner);
                Assert.Equal(Certificates.Scope.Card, card.CertificateManager.scope);
                Assert.Equal("0411", card.CertificateManager.owner);
                card.Dispose();
                reader.Dispose();
            }
        }
    }
}
