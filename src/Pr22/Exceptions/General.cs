using System;
using System.Runtime.InteropServices;
using Pr22.Prins;

namespace Pr22.Exceptions
{
	/// <summary>
	///     Basic class for specified exceptions.
	/// </summary>
	/// <remarks>
	///     All general exceptions are derived from this class.
	/// </remarks>
	public class General : Exception
	{
		private ErrorCodes erc;

		/// <summary>
		///     Creates a blank General Exception.
		/// </summary>
		public General()
		{
			// The default constructor means "no error"; the message-only constructors use ENOCODE
			// instead.
			erc = ErrorCodes.ENOERR;
		}

		/// <summary>
		///     Creates an Exception with a message.
		/// </summary>
		/// <param name="message">The Exception message.</param>
		public General(string message) : base(message)
		{
			erc = ErrorCodes.ENOCODE;
		}

		/// <summary>
		///     Creates an Exception based on a previously thrown Exception.
		/// </summary>
		/// <param name="message">The Exception message.</param>
		/// <param name="inner">The previous Exception.</param>
		public General(string message, General inner) : base(message, inner)
		{
			erc = ErrorCodes.ENOCODE;
		}

		/// <summary>
		///     Creates an Exception with a specified code and message.
		/// </summary>
		/// <param name="code">Error code.</param>
		/// <param name="message">The Exception message.</param>
		public General(ErrorCodes code, string message) : base(message)
		{
			erc = code;
		}

		/// <summary>
		///     Translate to ErrorCode.
		/// </summary>
		public static implicit operator ErrorCodes(General ex)
		{
			// Lets a caught exception be compared or switched on as its ErrorCodes value. A null
			// exception throws NullReferenceException here.
			return ex.erc;
		}

		/// <summary>
		/// Fetches the last native error's code and text and always ends by throwing. The native
		/// side writes the text into a 1024-character buffer whose length goes in maxlen.
		/// </summary>
		internal static void ThrowException()
		{
			var buffer = SysString.Alloc(1024);

			var gpe = new GX_PARM_GETERROR
			{
				errstr = (LowString)buffer,
				maxlen = 1024
			};
			var param = Marshal.AllocHGlobal(Marshal.SizeOf(gpe));
			Marshal.StructureToPtr(gpe, param, false);

			var code = (ErrorCodes)GX_CALL.gx_call(0, (int)GX_CALL_ERROR_CODES.GetError, param);
			// The struct is read back before DestroyStructure and FreeHGlobal release the
			// unmanaged copy; reading it after those calls would touch freed memory.
			gpe = (GX_PARM_GETERROR)Marshal.PtrToStructure(param, typeof(GX_PARM_GETERROR));
			Marshal.DestroyStructure(param, typeof(GX_PARM_GETERROR));
			Marshal.FreeHGlobal(param);
			// The message is copied by ToString before the throw, so the finally can dispose the
			// buffer even though this call never returns normally.
			try { ThrowException(code, buffer.ToString()); }
			finally { buffer.Dispose(); }
		}

		/// <summary>
		///     Throws the exception of the specified type and message.
		/// </summary>
		/// <param name="ecode">Type of exception as u32.</param>
		/// <param name="errstr">Message.</param>
		public static void ThrowException(ErrorCodes ecode, String errstr)
		{
			// Each known code maps to its own subclass, so callers can catch by type. Any other
			// code becomes a General carrying that code. For ENOERR, errstr is ignored and a fixed
			// message is used.
			switch (ecode)
			{
				case ErrorCodes.ENOERR:
					throw new General(ErrorCodes.ENOERR, "[pr22] Error is not specified!");
				case ErrorCodes.ENOENT:
					throw new EntryNotFound(errstr);
				case ErrorCodes.ENOMEM:
					throw new MemoryAllocation(errstr);
				case ErrorCodes.EACCES:
					throw new PermissionDenied(errstr);
				case ErrorCodes.EFAULT:
					throw new ProgramFault(errstr);
				case ErrorCodes.EBUSY:
					throw new ResourceBusy(errstr);
				case ErrorCodes.EEXIST:
					throw new FileExists(errstr);
				case ErrorCodes.ENODEV:
					throw new NoSuchDevice(errstr);
				case ErrorCodes.EINVAL:
					throw new InvalidParameter(errstr);
				case ErrorCodes.ERANGE:
					throw new DataOutOfRange(errstr);
				case ErrorCodes.EDATA:
					throw new NoDataAvailable(errstr);
				case ErrorCodes.ECOMM:
					throw new CommunicationError(errstr);
				case ErrorCodes.ETIMEDOUT:
					throw new FunctionTimedOut(errstr);
				case ErrorCodes.EINVIMG:
					throw new InvalidImage(errstr);
				case ErrorCodes.EINVFUNC:
					throw new InvalidFunction (errstr);
				case ErrorCodes.EHWKEY:
					throw new HardwareKey(errstr);
				case ErrorCodes.EVERSION:
					throw new InvalidVersion(errstr);
				case ErrorCodes.EASSERT:
					throw new AssertionOccurred(errstr);
				case ErrorCodes.EDISCON:
					throw new DeviceIsDisconnected(errstr);
				case ErrorCodes.EIMGPROC:
					throw new ImageProcessingFailed(errstr);
				case ErrorCodes.EAUTH:
					throw new AuthenticityFailed(errstr);
				case ErrorCodes.EOPEN:
					throw new FileOpen(errstr);
				case ErrorCodes.ECREAT:
					throw new FileCreation(errstr);
				case ErrorCodes.EREAD:
					throw new FileRead(errstr);
				case ErrorCodes.EWRITE:
					throw new FileWrite(errstr);
				case ErrorCodes.EFILE:
					throw new InvalidFileContent(errstr);
				case ErrorCodes.ECAPTURE:
					throw new ImageScanFailed(errstr);
				case ErrorCodes.EWEAKDEV:
					throw new InsufficientHardware(errstr);
				case ErrorCodes.CERT_EXPIRED:
					throw new CertificateExpired(errstr);
				case ErrorCodes.CERT_REVOKED:
					throw new CertificateRevoked(errstr);
				case ErrorCodes.ECHECK:
					throw new ValidationCheckingFailed(errstr);
				default:
					throw new General(ecode, errstr);
			}
		}
	}
}
