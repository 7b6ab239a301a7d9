/*
 * Wraps a device module handle and hands out objects that work on that same handle: device
 * information, power control, status LEDs and user data. Information and UserData are created on
 * first access and cached. PowerControl and StatusLeds build new objects on every access.
 * Disposal, explicit or by finalizer, releases only the cached Information, which in turn releases
 * its variant.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Pr22.Util;
using Pr22.Prins;
using Pr22.Control;
using Pr22.Exceptions;

namespace Pr22
{
	public class Peripherals : IDisposable
	{
		internal gxModule ApiHandle;
		private Information _Info;
		private UserData _UD;

		private bool Disposed;

		internal Peripherals(Pr22.Prins.gxModule handle)
		{
			ApiHandle = handle;
			_Info = null;
		}

		public void Dispose()
		{
			lock (this)
			{
				if (!Disposed)
				{
					if (_Info != null)
						_Info.Dispose();

					GC.SuppressFinalize(this);
					Disposed = true;
				}
			}
		}

		~Peripherals()
		{
			try {
				if (_Info != null)
					_Info.Dispose();
			}
			catch (Exception) { }
		}

		public override string ToString()
		{
			// Reading Info here creates and caches the Information object on first use, which
			// queries the device.
			return Info.DeviceName;
		}

		public Information Info
		{
			get
			{
				if (_Info == null)
					_Info = new Information(ApiHandle);
				return _Info;
			}
		}

		public PowerControl PowerControl
		{
			get
			{
				return new PowerControl(ApiHandle);
			}
		}

		public List<StatusLed> StatusLeds
		{
			get
			{
				List<StatusLed> _Leds = new List<StatusLed>();

				try
				{
					// Each LED gets the bit mask 1 << its list position, so the third color
					// becomes mask 4; if a General exception is thrown, the LEDs added so far are
					// returned, possibly an empty list.
					int[] _Colors = Info.ToVariant().GetChild((int)VariantId.StatledList, 0).ToIntArray();
					for (int ix = 0; ix < _Colors.Length; ix++)
						_Leds.Add(new StatusLed(ApiHandle, (StatusLed.Color)_Colors[ix], 1 << ix));
				}
				catch (Pr22.Exceptions.General) { }

				return _Leds;
			}
		}

		public UserData UserData
		{
			get
			{
				if (_UD == null)
					_UD = new UserData(ApiHandle);
				return _UD;
			}
		}

		public class Information : IDisposable
		{
			private Variant Info;

			private bool Disposed;

			public readonly string DeviceName;

			internal Information(gxModule handle)
			{
				PR_PARM_PRAPI_GETDEVICEINFO GDI = new PR_PARM_PRAPI_GETDEVICEINFO();
				GDI.DevInfo._variant = IntPtr.Zero;
				// The call returns the filled parameter struct, so it must be assigned back before
				// DevInfo is read.
				GDI = (PR_PARM_PRAPI_GETDEVICEINFO)handle.Call((int)CommonCallCodes.GetDeviceInfo, GDI);

				Variant Data = new Variant(GDI.DevInfo);
				DeviceName = Data[0].ToString();
				// DeviceName comes from the first item, while only the subtree at this path is
				// kept for ToVariant.
				Info = Data.GetItemByPath("L/V=0");
			}

			public void Dispose()
			{
				lock (this)
				{
					if (!Disposed)
					{
						// The flag is set before Leave, so if Leave throws, a later Dispose will
						// not call it again.
						Disposed = true;
						GC.SuppressFinalize(this);
						Info.Leave();
					}
				}
			}

			~Information()
			{
				try {
					Info.Leave();
				}
				catch (Exception) { }
			}

			public Variant ToVariant()
			{
				return Info;
			}
		}
	}
}
