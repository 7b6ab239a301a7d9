/*
 * Checks how native error codes map to exception classes. A failing library call throws the class
 * for its code, with a message that quotes the offending input. General.ThrowException picks the
 * class from the code, and an explicit cast to ErrorCodes recovers that code from the exception.
 */
using System;
using Pr22.Exceptions;
using Pr22.Util;
using Xunit;

namespace Pr22.Tests
{
    public class ErrorTests
    {
        [Fact]
        public void FailingNativeCallThrowsItsClassWithTheMessage()
        {
            var root = new Variant(0, Variant.NullT.Null);
            // A null variant has no children, so asking for child 1234 fails with ENOENT, and the
            // message quotes the requested ID.
            var e = Assert.Throws<EntryNotFound>(() => root.GetChild(1234, 0));
            Assert.Contains("1234", e.Message);
            Assert.Equal(ErrorCodes.ENOENT, (ErrorCodes)e);
            // Converting text that is not a number to int fails as an invalid parameter, and the
            // message quotes the text.
            var bad = Assert.Throws<InvalidParameter>(() => new Variant(0, "x1").ToInt());
            Assert.Contains("x1", bad.Message);
        }

        [Fact]
        public void EveryCodeMapsToItsClass()
        {
            // Each specific code is paired with its class; ENOERR and a value the enum does not
            // define both fall back to General.
            var classes = new[]
            {
                (ErrorCodes.ENOENT, typeof(EntryNotFound)), (ErrorCodes.ENOMEM, typeof(MemoryAllocation)),
                (ErrorCodes.EACCES, typeof(PermissionDenied)), (ErrorCodes.EFAULT, typeof(ProgramFault)),
                (ErrorCodes.EBUSY, typeof(ResourceBusy)), (ErrorCodes.EEXIST, typeof(FileExists)),
                (ErrorCodes.ENODEV, typeof(NoSuchDevice)), (ErrorCodes.EINVAL, typeof(InvalidParameter)),
                (ErrorCodes.ERANGE, typeof(DataOutOfRange)), (ErrorCodes.EDATA, typeof(NoDataAvailable)),
                (ErrorCodes.ECOMM, typeof(CommunicationError)), (ErrorCodes.ETIMEDOUT, typeof(FunctionTimedOut)),
                (ErrorCodes.EINVIMG, typeof(InvalidImage)), (ErrorCodes.EINVFUNC, typeof(InvalidFunction)),
                (ErrorCodes.EHWKEY, typeof(HardwareKey)), (ErrorCodes.EVERSION, typeof(InvalidVersion)),
                (ErrorCodes.EASSERT, typeof(AssertionOccurred)), (ErrorCodes.EDISCON, typeof(DeviceIsDisconnected)),
                (ErrorCodes.EIMGPROC, typeof(ImageProcessingFailed)), (ErrorCodes.EAUTH, typeof(AuthenticityFailed)),
                (ErrorCodes.EOPEN, typeof(FileOpen)), (ErrorCodes.ECREAT, typeof(FileCreation)),
                (ErrorCodes.EREAD, typeof(FileRead)), (ErrorCodes.EWRITE, typeof(FileWrite)),
                (ErrorCodes.EFILE, typeof(InvalidFileContent)), (ErrorCodes.ECAPTURE, typeof(ImageScanFailed)),
                (ErrorCodes.EWEAKDEV, typeof(InsufficientHardware)), (ErrorCodes.CERT_EXPIRED, typeof(CertificateExpired)),
                (ErrorCodes.CERT_REVOKED, typeof(CertificateRevoked)), (ErrorCodes.ECHECK, typeof(ValidationCheckingFailed)),
                (ErrorCodes.ENOERR, typeof(General)), ((ErrorCodes)12345, typeof(General))
            };
            foreach (var (code, type) in classes)
            {
                var e = Assert.Throws(type, () => General.ThrowException(code, "text"));
                Assert.Equal(code, (ErrorCodes)(General)e);
                // ENOERR has no message of its own, so ThrowException replaces the given text with
                // a fixed default; every other code keeps the text.
                Assert.Equal(code == ErrorCodes.ENOERR ? "[pr22] Error is not specified!" : "text", e.Message);
            }
            // FileOpen derives from FileException, so catching FileException also takes FileOpen.
            Assert.True(typeof(FileException).IsAssignableFrom(typeof(FileOpen)));
            // A General built from a message alone carries ENOCODE, and Assert.Single requires
            // that value to occur exactly once among the enum's values.
            Assert.Equal(ErrorCodes.ENOCODE, (ErrorCodes)new General("no code"));
            Assert.Single((ErrorCodes[])Enum.GetValues(typeof(ErrorCodes)), c => c == ErrorCodes.ENOCODE);
        }
    }
}
