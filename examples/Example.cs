/*
 * Reads a passport with the first document reader and then captures fingerprints with the first
 * fingerprint scanner. White and infrared images of the first page are analyzed for MRZ fields,
 * and each field's checksum status is printed. The first card on the first card reader is then
 * authenticated with BAC, using the MRZ text as password, and DG1 is read. Five right-hand fingers
 * are then captured, and the result is saved as a NIST file next to the executable.
 */
using System;
using Pr22;
using Pr22.ECardHandling;
using Pr22.Imaging;
using Pr22.Processing;
using Pr22.Task;
using Pr22.Util;

namespace Pr22.Example
{
    /// <summary>
    /// Reads a passport with the first document reader and captures fingerprints with the first fingerprint scanner.
    /// </summary>
    class Program
    {
        // The MRZ of the sample passport is the password of its chip.
        const string BacPassword = "P<UTOMUSTERMANN<<KARL<FRIEDRICH<<<<<<<<<<<<<\nX42P17K033UTO8503127M3001156ZE184226B<<<<<12";

        static void Main()
        {
            Console.WriteLine("Document readers: " + string.Join(", ", DocumentReaderDevice.GetDeviceList()));
            using (var reader = new DocumentReaderDevice())
            {
                reader.UseDevice(0);
                Console.WriteLine("Using " + reader.DeviceName);

                var page = reader.Scanner.Scan(new DocScannerTask().Add(Light.White).Add(Light.Infra), PagePosition.First);
                // Prints the light of the first two images on the page; their order follows the
                // order of the Add calls.
                Console.WriteLine("Scanned: " + page.SelectByIndex(0).Light + ", " + page.SelectByIndex(1).Light);

                using (var doc = page.Analyze(new EngineTask().Add(FieldSource.Mrz, FieldId.All)))
                {
                    // The analyzed document's variant tree holds the field list as a child; each
                    // item is one MRZ field.
                    var fields = doc.ToVariant().GetChild((int)VariantId.FieldList, 0);
                    for (int i = 0; i < fields.NItems; i++)
                    {
                        var field = fields[i];
                        var name = new FieldReference { Code = field.ID }.ToString();
                        // The field's checksum child is read as an int and shown as a Status name.
                        var status = (Status)field.GetChild((int)VariantId.Checksum, 0).ToInt();
                        Console.WriteLine("  " + name + " = " + field.ToString() + " (" + status + ")");
                    }
                }

                var cardReader = reader.Readers[0];
                Console.WriteLine("Cards on " + cardReader + ": " + string.Join(", ", cardReader.GetCards()));
                using (var card = cardReader.ConnectCard(0))
                {
                    // The password is the MRZ text passed as one string, with both lines separated
                    // by a newline.
                    card.Authenticate(AuthProcess.BAC, new BinData().SetString(BacPassword), 0);
                    Console.WriteLine("BAC done; DG1: " + card.GetFile(File.DG(1)).ToString());
                    // Disconnect is called explicitly before the using block disposes the card.
                    card.Disconnect();
                }
            }

            Console.WriteLine("Fingerprint scanners: " + string.Join(", ", FingerprintScannerDevice.GetDeviceList()));
            using (var scanner = new FingerprintScannerDevice())
            {
                scanner.UseDevice(0);
                Console.WriteLine("Using " + scanner.DeviceName);

                var task = new FingerTask(Progress.CF100);
                // Only these five slots of the task's 11-element array are set; the others keep
                // the value 0.
                foreach (var finger in new[] { FingerPosition.RightThumb, FingerPosition.RightIndex, FingerPosition.RightMiddle, FingerPosition.RightRing, FingerPosition.RightLittle })
                    task.Add(finger, FingerCondition.Available);
                // Subscribed before StartTask so that every capture made during the task is
                // reported.
                scanner.FingerImageUpdated += (s, e) => Console.WriteLine("  captured " + e.position);
                // Wait blocks until capture ends, so GetFingerCollection afterwards sees all
                // captured fingers.
                scanner.Scanner.StartTask(task).Wait();

                var path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fingers.nist");
                scanner.Scanner.GetFingerCollection(task).Save(FingerCollection.FileFormat.Nist, null).Save(path);
                Console.WriteLine("Saved " + path + ": " + new System.IO.FileInfo(path).Length + " bytes");
            }
        }
    }
}
