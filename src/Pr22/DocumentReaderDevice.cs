namespace Pr22
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	using Exceptions;
	using ECardHandling;
	using Events;
	using Util;
	using Prins;

	/// <summary>
	/// The main class, representing a document reader device. Has methods for sub-devices scanner, printer, writer, and contains the device's RF-interface.
	/// </summary>
	public class DocumentReaderDevice : IDisposable
	{
		#region API handling

		/// <summary>
		/// Every sub-object below shares this handle, so closing it invalidates them all.
		/// </summary>
		internal Prins.gxModule ApiHandle;

		// The event-get, event-set and event-reset methods for public event-handling
		private void AddEvent<TEventArgs>(ref EventHandler<TEventArgs> ev, int val, EventHandler<TEventArgs> actev) where TEventArgs : EventArgs
		{
			// Check whether the old delegate is empty (and return without any action if the given delegate is null),
			bool old_empty = (ev == null);
			// evarmx is already held by the accessor; evlsmx guards only the delegate swap so that
			// RaiseEvent sees a whole value.
			if (actev != null)
				lock (evlsmx)
					ev = (EventHandler<TEventArgs>)System.Delegate.Combine(ev, actev);
			else if (old_empty)
				return;

			// trigger the event once to set the flag if our API is valid
			if (ApiHandle.IsValid())
				ApiHandle.SetIntProperty("trigger_event", 1 << val);

			if (actev != null)
			{
				// The filter bit is set only on the first subscriber; val 3 sets bit 0x8.
				if (old_empty)
				{
					// after adding the first subscriber, set the event-flag for this type of event
					event_filter |= (1 << val);

					if (ApiHandle.IsValid())
						ApiHandle.SetIntProperty("event_filter", event_filter);

				}
			}
		}

		private void RemoveEvent<TEventArgs>(ref EventHandler<TEventArgs> ev, int val, EventHandler<TEventArgs> actev) where TEventArgs : EventArgs
		{
			lock (evlsmx)
				ev = (EventHandler<TEventArgs>)System.Delegate.Remove(ev, actev);

			// The bit is cleared only when the last subscriber leaves, so the API stops delivering
			// that event.
			if (ev == null)
			{
				event_filter &= ~(1 << val);
				// if there are no subscribers left, clear the event-flag for this type of event
				if (ApiHandle.IsValid())
					ApiHandle.SetIntProperty("event_filter", event_filter);

			}
		}

		private object evlsmx = new object();

		/// <summary>
		/// Called when a document scan procedure has started
		/// </summary>
		public event EventHandler<PageEventArgs> ScanStarted
		{
			add
			{
				lock (this.evarmx)
					this.AddEvent<PageEventArgs>(ref this.evScanStarted, 3, value);
			}
			remove
			{
				lock (this.evarmx)
					this.RemoveEvent(ref this.evScanStarted, 3, value);
			}
		}

		/// <summary>
		/// Called when a document scan procedure has been completed
		/// </summary>
		public event EventHandler<PageEventArgs> ScanFinished
		{

			add
			{
				lock (this.evarmx)
					this.AddEvent<PageEventArgs>(ref this.evScanFinished, 1, value);
			}
			remove
			{
				lock (this.evarmx)
					this.RemoveEvent(ref this.evScanFinished, 1, value);
			}
		}

		/// <summary>
		/// Called when a document-image has become available
		/// </summary>
		public event EventHandler<ImageEventArgs> ImageScanned
		{

			add
			{
				lock (this.evarmx)
					this.AddEvent<ImageEventArgs>(ref this.evImageScanned, 2, value);
			}
			remove
			{
				lock (this.evarmx)
					this.RemoveEvent(ref this.evImageScanned, 2, value);
			}
		}

		/// <summary>
		/// Called when a document has been detected by the document-detector
		/// </summary>
		public event EventHandler<PageEventArgs> DocFrameFound
		{
			add
			{
				lock (this.evarmx)
					this.AddEvent<PageEventArgs>(ref this.evDocFrameFound, 10, value);
			}
			remove
			{
				lock (this.evarmx)
					this.RemoveEvent(ref this.evDocFrameFound, 10, value);
			}
		}

		/// <summary>
		/// Called when a document-preview-image has become available
		/// </summary>
		public event EventHandler<PreviewEventArgs> PreviewCaptured
		{
			add
			{
				lock (this.evarmx)
					this.AddEvent<PreviewEventArgs>(ref this.evPreviewCaptured, 5, value);
			}
			remove
			{
				lock (this.evarmx)
					this.RemoveEvent(ref this.evPreviewCaptured, 5, value);
			}
		}

		/// <summary>
		/// Called when a state-change in the document-detection has occurred
		/// </summary>
		public event EventHandler<DetectionEventArgs> PresenceStateChanged
		{
			add
			{
				lock (this.evarmx)
					this.AddEvent<DetectionEventArgs>(ref this.evPresenceStateChanged, 6, value);
			}
			remove
			{
				lock (this.evarmx)
					this.RemoveEvent(ref this.evPresenceStateChanged, 6, value);
			}
		}

		/// <summary>
		/// Called when a soft-button on the device has been pressed
		/// </summary>
		public event EventHandler<ButtonEventArgs> KeyPressed
		{
			add
			{
				lock (this.evarmx)
					this.AddEvent<ButtonEventArgs>(ref this.evKeyPressed, 7, value);
			}
			remove
			{
				lock (this.evarmx)
					this.RemoveEvent(ref this.evKeyPressed, 7, value);
			}
		}

		/// <summary>
		/// Called when the power-level of the device has changed from "high" to "low" and vice-versa
		/// </summary>
		public event EventHandler<PowerEventArgs> PowerChanged
		{
			add
			{
				lock (this.evarmx)
					this.AddEvent<PowerEventArgs>(ref this.evPowerChanged, 8, value);
			}
			remove
			{
				lock (this.evarmx)
					this.RemoveEvent(ref this.evPowerChanged, 8, value);
			}
		}

		/// <summary>
		/// Called when the device-connection has been established and all device-properties are valid
		/// </summary>
		public event EventHandler<ConnectionEventArgs> Connection
		{
			add
			{
				lock (this.evarmx)
					this.AddEvent<ConnectionEventArgs>(ref this.evConnection, 9, value);
			}
			remove
			{
				lock (this.evarmx)
					this.RemoveEvent(ref this.evConnection, 9, value);
			}
		}

		/// <summary>
		/// Called at the beginning of a ECard-Authentification
		/// </summary>
		public event EventHandler<AuthEventArgs> AuthBegin
		{
			add
			{
				lock (this.evarmx)
					this.AddEvent<AuthEventArgs>(ref this.evAuthBegin, 12, value);
			}
			remove
			{
				lock (this.evarmx)
					this.RemoveEvent(ref this.evAuthBegin, 12, value);
			}
		}

		/// <summary>
		/// Called when during a ECard-Authentification the interface is waiting for user-interaction, e.g. entering a PIN 
		/// </summary>
		public event EventHandler<AuthEventArgs> AuthWaitForInput
		{
			add
			{
				lock (this.evarmx)
					this.AddEvent<AuthEventArgs>(ref this.evAuthWaitForInput, 13, value);
			}
			remove
			{
				lock (this.evarmx)
					this.RemoveEvent(ref this.evAuthWaitForInput, 13, value);
			}
		}

		/// <summary>
		/// Called when a ECard-Authentification has been completed
		/// </summary>
		public event EventHandler<AuthEventArgs> AuthFinished
		{
			add
			{
				lock (this.evarmx)
					this.AddEvent<AuthEventArgs>(ref this.evAuthFinished, 14, value);
			}
			remove
			{
				lock (this.evarmx)
					this.RemoveEvent(ref this.evAuthFinished, 14, value);
			}
		}

		/// <summary>
		/// Called when a ECard read-procedure has been started
		/// </summary>
		public event EventHandler<FileEventArgs> ReadBegin
		{
			add
			{
				lock (this.evarmx)
					this.AddEvent<FileEventArgs>(ref this.evReadBegin, 15, value);
			}
			remove
			{
				lock (this.evarmx)
					this.RemoveEvent(ref this.evReadBegin, 15, value);
			}
		}

		/// <summary>
		/// Called when a ECard read-procedure has been completed
		/// </summary>
		public event EventHandler<FileEventArgs> ReadFinished
		{
			add
			{
				lock (this.evarmx)
					this.AddEvent<FileEventArgs>(ref this.evReadFinished, 16, value);
			}
			remove
			{
				lock (this.evarmx)
					this.RemoveEvent(ref this.evReadFinished, 16, value);
			}
		}

		/// <summary>
		/// Called when a verification-procedure for a file (CertificateEF.CV, CertificateEF.SOD) has been completed
		/// </summary>
		public event EventHandler<FileEventArgs> FileChecked
		{
			add
			{
				lock (this.evarmx)
					this.AddEvent<FileEventArgs>(ref this.evFileChecked, 17, value);
			}
			remove
			{
				lock (this.evarmx)
					this.RemoveEvent(ref this.evFileChecked, 17, value);
			}
		}

		/// <summary>
		/// Called when a device-update state changes
		/// </summary>
		public event EventHandler<UpdateEventArgs> DeviceUpdate
		{
			add
			{
				lock (this.evarmx)
					this.AddEvent<UpdateEventArgs>(ref this.evDeviceUpdate, 18, value);
			}
			remove
			{
				lock (this.evarmx)
					this.RemoveEvent(ref this.evDeviceUpdate, 18, value);
			}
		}

		private object evarmx = new object();

		// The event function pipeline
		private void RaiseEvent<TEventArgs>(EventHandler<TEventArgs> ev, TEventArgs args) where TEventArgs : EventArgs
		{
			EventHandler<TEventArgs> tmp;
			// The delegate is copied under the lock and invoked outside it, so a handler can
			// subscribe or unsubscribe without blocking on evlsmx.
			lock (evlsmx)
				tmp = ev;
			if (tmp != null)
				tmp(this, args);
		}

		private System.EventHandler<PageEventArgs> evScanStarted;

		private System.EventHandler<PageEventArgs> evScanFinished;
		private System.EventHandler<ImageEventArgs> evImageScanned;
		private System.EventHandler<PageEventArgs> evDocFrameFound;
		private System.EventHandler<PreviewEventArgs> evPreviewCaptured;
		private System.EventHandler<DetectionEventArgs> evPresenceStateChanged;
		private System.EventHandler<ButtonEventArgs> evKeyPressed;
		private System.EventHandler<PowerEventArgs> evPowerChanged;
		private System.EventHandler<ConnectionEventArgs> evConnection;
		private System.EventHandler<AuthEventArgs> evAuthBegin;
		private System.EventHandler<AuthEventArgs> evAuthWaitForInput;
		private System.EventHandler<AuthEventArgs> evAuthFinished;
		private System.EventHandler<FileEventArgs> evReadBegin;
		private System.EventHandler<FileEventArgs> evReadFinished;
		private System.EventHandler<FileEventArgs> evFileChecked;
		private System.EventHandler<UpdateEventArgs> evDeviceUpdate;

		private void InnerEventFunc(int eventid, int param1, int param2)
		{
			// Unknown event ids fall through to default and are ignored.
			switch ((Events.Event)eventid)
			{
				case Events.Event.ImageScanned:
					{
						RaiseEvent(evImageScanned, new ImageEventArgs(param1, (Imaging.Light)param2));
					}
					break;

				case Events.Event.ScanFinished:
					RaiseEvent(evScanFinished, new PageEventArgs(param1, (ErrorCodes)param2));
					break;

				case Events.Event.PresenceDetection:
					RaiseEvent(evPresenceStateChanged, new DetectionEventArgs((Util.PresenceState)param1));
					break;

				case Events.Event.ScanStarted:
					RaiseEvent(evScanStarted, new PageEventArgs(param1, (ErrorCodes)param2));
					break;

				case Events.Event.DocFrameFound:
					RaiseEvent(evDocFrameFound, new PageEventArgs(param1, (ErrorCodes)param2));
					break;

				case Events.Event.PreviewCaptured:
					RaiseEvent(evPreviewCaptured, new PreviewEventArgs());
					break;

				case Events.Event.Button:
					RaiseEvent(evKeyPressed, new ButtonEventArgs(param1, param2));
					break;

				case Events.Event.Power:
					RaiseEvent(evPowerChanged, new PowerEventArgs(param1, param2));
					break;

				case Events.Event.Connection:
					RaiseEvent(evConnection, new ConnectionEventArgs(param1));
					break;

				case Events.Event.AuthBegin:
					// Card events carry the CardforRfThread value current when the event is
					// handled, which may be null.
					RaiseEvent(evAuthBegin, new AuthEventArgs(CardforRfThread, (ECardHandling.AuthProcess)param1, ErrorCodes.ENOERR));
					break;

				case Events.Event.AuthWaitForInput:
					RaiseEvent(evAuthWaitForInput, new AuthEventArgs(CardforRfThread, (ECardHandling.AuthProcess)param1, ErrorCodes.ENOERR));
					break;

				case Events.Event.AuthFinished:
					RaiseEvent(evAuthFinished, new AuthEventArgs(CardforRfThread, (ECardHandling.AuthProcess)param1, (ErrorCodes)param2));
					break;

				case Events.Event.ReadBegin:
					RaiseEvent(evReadBegin, new FileEventArgs(CardforRfThread, new File(param1), ErrorCodes.ENOERR));
					break;

				case Events.Event.ReadFinished:
					RaiseEvent(evReadFinished, new FileEventArgs(CardforRfThread, new File(param1), (ErrorCodes)param2));
					break;

				case Events.Event.FileChecked:
					RaiseEvent(evFileChecked, new FileEventArgs(CardforRfThread, new File(param1), (ErrorCodes)param2));
					break;

				case Events.Event.DeviceUpdate:
					RaiseEvent(evDeviceUpdate, new UpdateEventArgs(param1));
					break;

				default:
					break;
			}
		}

		private void EventFunc(int eventid, int param1, int param2, IntPtr data)
		{
			// With a debugger attached, handler exceptions are left to propagate so they break in
			// user code.
			if (Debugger.IsAttached)
			{
				InnerEventFunc(eventid, param1, param2);
			}
			else
			{
				try
				{
					InnerEventFunc(eventid, param1, param2);
				}
				catch (Exception e)
				{
					// Otherwise a handler exception is logged through the API instead of reaching
					// the native caller.
					SetProperty("log/message", "4, Unhandled exception occured in user event: " + e.Message);
				}
			}
		}

		private delegate void EventCallback(int eventid, int param1, int param2, IntPtr data);
		/// <summary>
		/// Keeps the delegate reachable for as long as this object lives, because native code holds
		/// only its function pointer.
		/// </summary>
		private Delegate EventDelegate;

		#endregion API handling

		#region Class members

		/// <summary>
		/// Call code for GX_CALL.CallDirect with GX_PARM_GLOBALREALLOC, used here to release the
		/// device list the API allocated.
		/// </summary>
		private const int PT_PARM_GX_GLOBALREALLOC = 268566528;

		private bool Disposed;
		private int event_filter;

		internal ECard CardforRfThread;

		#endregion Class members

		#region Constructors

		/// <summary>
		/// Creates the PRAPI handle
		/// </summary>
		public DocumentReaderDevice()
		{
			Init("default");
		}

		/// <summary>
		/// Creates the PRAPI handle with additional properties for the internal low-level GXAPI
		/// </summary>
		/// <param name="proppath">Special GXAPI property path, i.e. "HidDevBoost=1,HidRecvBoost=1"</param>
		public DocumentReaderDevice(string proppath)
		{
			Init(proppath);
		}

		private void Init(string proppath)
		{
			// The handle must exist before any property is set or any call is made.
			ApiHandle = new gxModule("prapi", proppath);

			SetProperty("sdk", GetType().Assembly.GetName().Version + " [.NET]");

			// Set the general event filter and API callback model
			ApiHandle.SetIntProperty("event_filter", event_filter);
			ApiHandle.SetProperty("async_callback", "1");

			// Set up the event function
			SetEventFunction(new EventCallback(EventFunc));

			CardforRfThread = null;
		}

		#endregion Constructors

		#region Destructors

		/// <summary>
		///  Releases the resources allocated by the PRAPI handle
		/// </summary>
		~DocumentReaderDevice()
		{
			// Exceptions are swallowed because a finalizer must not throw; Close runs before the
			// handle itself is closed.
			try
			{
				Close();
				ApiHandle.Close();
			}
			catch (Exception)
			{
				// we'll just swallow this one...
			}
		}

		#endregion Destructors

		#region Methods

		/// <summary>
		/// Gets a list of all devices that are connected over a HID interface 
		/// </summary>
		/// <returns>A <see cref="System.Collections.Generic.List`1[System.String]"/> that may contain an empty device</returns>
		public static List<string> GetDeviceList()
		{
			var l = new List<string>();

			// Filter "PR" is passed as a SysString, which is disposed in the finally below.
			PR_PARM_PRAPI_GETDEVICELIST ddl = new PR_PARM_PRAPI_GETDEVICELIST();
			SysString s = new SysString("PR");
			ddl.Filter = s;
			ddl.Devices = IntPtr.Zero;
			ddl.DevicesCount = 0;

			// A temporary module separate from any instance, so this works without a device
			// object; it is closed even when the call fails.
			gxModule api = new gxModule("prapi", "default");
			try
			{
				ddl = (PR_PARM_PRAPI_GETDEVICELIST)api.Call((int)CommonCallCodes.GetDeviceList, ddl);
			}
			finally
			{
				s.Dispose();
				api.Close();
			}

			// now copy the data
			for (int i = 0; i < ddl.DevicesCount; ++i)
			{
				// Reads a native pointer array with IntPtr.Size stride; on 64-bit, entry 2 sits at
				// offset 16.
				IntPtr p = Marshal.ReadIntPtr(ddl.Devices, i * IntPtr.Size);
				l.Add(SysString.ReadString(p));
			}

			// free the temporary list
			GX_PARM_GLOBALREALLOC rl = default(GX_PARM_GLOBALREALLOC);
			rl.Buffer = ddl.Devices;
			rl.Size = 0;
			// Size 0 hands the list buffer back after the strings have been copied out.
			GX_CALL.CallDirect(PT_PARM_GX_GLOBALREALLOC, rl);

			return l;
		}

		/// <summary>
		/// Selects a specific device over a HID interface and starts communication with it.
		/// Must be called before first communication can take place.
		/// </summary>
		/// <param name="devno">specifies the device to open. Pass a value obtained by <code>GetDeviceList</code>. May not be negative.</param>
		public DocumentReaderDevice UseDevice(int devno)
		{
			// The list is enumerated again on each call, so devno refers to the current device
			// order.
			var l = GetDeviceList();
			if (devno < 0)
				throw new InvalidParameter("[pr22] (devno)");
			if (devno >= l.Count)
				throw new NoSuchDevice("[pr22] (devno)");
			return UseDevice(l[devno]);
		}

		/// <summary>
		/// Selects a specific device over a HID interface and starts communication with it.
		/// Must be called before first communication can take place.
		/// </summary>
		/// <param name="devname">Device name which may be obtained by <code>GetDeviceList</code></param>
		public DocumentReaderDevice UseDevice(string devname)
		{
			// Releases any previous device and its sub-objects before selecting a new one.
			Close();
			PR_PARM_PRAPI_USEDEVICE parms = default(PR_PARM_PRAPI_USEDEVICE);
			parms.Mode = 2;
			using (var s = new SysString(devname))
			{
				parms.Device = s;
				// The name string stays alive only for the duration of this call.
				ApiHandle.Call((int)CommonCallCodes.UseDevice, parms);
			}
			return this;
		}

		/// <summary>
		/// Obtains the friendly name of the device in use
		/// </summary>
		/// <value>
		/// The name of the device.
		/// </value>
		public string DeviceName
		{
			get
			{
				try
				{
					PR_PARM_PRAPI_GETDEVICEINFO parms = default(PR_PARM_PRAPI_GETDEVICEINFO);
					parms.DevInfo._variant = IntPtr.Zero;
					parms = (PR_PARM_PRAPI_GETDEVICEINFO)ApiHandle.Call((int)CommonCallCodes.GetDeviceInfo, parms);

					var root = new Variant(parms.DevInfo);
					// Returns "" when the device info cannot be read.
					return root[0].ToString();
				}
				catch (General)
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Obtain version string of the PRAPI
		/// </summary>
		/// <param name="component">'A' for dotnet API, 'S' for systems driver.</param>
		/// <returns>
		/// The version string of the requested component, or "-" for an unknown component.
		/// </returns>
		public string GetVersion(char component)
		{
			switch (component)
			{
				case ('A'):
					return System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;

				case ('S'):
					return ApiHandle.GetProperty("api_version");

				default:
					return "-";
			}
		}

		/// <summary>
		/// Releases the currently selected low-level device interface and deactivates the RF-interface
		/// </summary>
		public void Close()
		{
			// Sub-objects are disposed and nulled before the device is released, so their getters
			// rebuild them against the next device.
			if (_Device != null)
				_Device.Dispose();
			_Device = null;

			if (_Scanner != null)
				_Scanner.Dispose();
			_Scanner = null;

			if (_Engine != null)
				_Engine.Dispose();
			_Engine = null;

			if (_Readers != null)
			{
				foreach (ECardReader reader in _Readers)
				{
					if (reader != null)
					{
						// NoSuchDevice from one reader is swallowed so the remaining readers still
						// close.
						try
						{
							reader.Close();
							reader.Dispose();
						}
						catch (Exceptions.NoSuchDevice)
						{
							// just swallow
						}
					}
				}
			}
			_Readers = null;

			// The validity check lets Close run after the handle is gone, as in the finalizer.
			if (ApiHandle.IsValid())
			{
				PR_PARM_PRAPI_USEDEVICE parms = default(PR_PARM_PRAPI_USEDEVICE);
				parms.Device.indata = IntPtr.Zero;
				// Mode 0 with a zero device pointer deselects the current device.
				parms.Mode = 0;
				ApiHandle.Call((int)CommonCallCodes.UseDevice, parms);
			}
		}

		/// <summary>
		/// Sets the specified property in the low-level interface <para>(See the documentation of the low-level PRAPI library for the properties available.)</para>
		/// </summary>
		/// <param name="property">Low-level property to set.</param>
		/// <param name="value">Property value, according to the low-level PRAPI documentation.</param>
		public void SetProperty(string property, string value)
		{
			ApiHandle.SetProperty(property, value);
		}

		/// <summary>
		/// Gets the actual property value in the low-level interface <para>(See the documentation of the low-level PRAPI library for the properties available.)</para>
		/// </summary>
		/// <param name="property">Low-level property to get.</param>
		/// <returns>Low-level property value.</returns>
		public string GetProperty(string property)
		{
			return ApiHandle.GetProperty(property);
		}

		private Peripherals _Device;
		private DocScanner _Scanner;
		private List<ECardReader> _Readers;
		private Engine _Engine;

		/// <summary>
		/// Access global CVCA certificates
		/// </summary>
		public Certificates GlobalCertificateManager
		{
			get
			{
				// A new manager is returned on every access.
				return new Certificates(ApiHandle, Certificates.Scope.Global, "");
			}
		}

		/// <summary>
		/// Access device-specific CVCA certificates
		/// </summary>
		/// <value>
		/// The certificate manager.
		/// </value>
		public Certificates CertificateManager
		{
			get
			{
				// Touching Peripherals here creates it if needed; its string form keys the
				// certificate scope.
				return new Certificates(ApiHandle, Certificates.Scope.DocumentReader, Peripherals.ToString());
			}
		}

		/// <summary>
		/// Access device peripherals
		/// </summary>
		/// <value>
		/// The device peripherals, including buttons, display, beep, and illumination.
		/// </value>
		public Peripherals Peripherals
		{
			get
			{
				if (_Device == null)
					_Device = new Peripherals(ApiHandle);
				return _Device;
			}
		}

		/// <summary>
		/// Access the document scanner, scanner device
		/// </summary>
		/// <value>
		/// The device scanner, including camera, coaxial and ultraviolet illumination, range and distance sensors.
		/// </value>
		public DocScanner Scanner
		{
			get
			{
				if (_Scanner == null)
					_Scanner = new DocScanner(ApiHandle);
				return _Scanner;
			}
		}

		/// <summary>
		/// Access the RF-interface, electronic document readers
		/// </summary>
		/// <value>
		/// Collection of ECardReader, each representing an eDoc reader interface, a contact or contact-less interface.
		/// </value>
		public List<ECardReader> Readers
		{
			get
			{
				// Read the device info, and initialize all readers
				if (_Readers == null)
				{
					PR_PARM_PRAPI_GETDEVICEINFO parms = default(PR_PARM_PRAPI_GETDEVICEINFO);
					parms.DevInfo._variant = IntPtr.Zero;
					parms = (PR_PARM_PRAPI_GETDEVICEINFO)ApiHandle.Call((int)CommonCallCodes.GetDeviceInfo, parms);

					Variant root = new Variant(parms.DevInfo)[0];
					_Readers = new List<ECardReader>();

					for (int i = 0; i < root.NChildren; ++i)
					{
						// Only RFID, contact and magnetic entries become readers, and other
						// hardware types are skipped.
						switch (root.GetChildByIndex(i).ToInt())
						{
							case (int)HWType.RFIDReader:
							case (int)HWType.ContactReader:
							{
								string name = root.GetChildByIndex(i).GetChild((int)VariantId.DeviceId, 0).ToString();
								_Readers.Add(new ECardReader(ApiHandle, name, root.GetChildByIndex(i)));
								break;
							}
							case (int)HWType.MagneticReader:
							{
								// Magnetic readers get a fixed name rather than a device id.
								_Readers.Add(new ECardReader(ApiHandle, "MS Reader", root.GetChildByIndex(i)));
								break;
							}
							default:
								continue;
						}
					}
				}

				// Set all readers to use our prapi instance, i.e. don't use the global one
				foreach (ECardReader reader in _Readers)
					reader.prapi = this;

				return _Readers;
			}
		}

		/// <summary>
		/// Access display device engine
		/// </summary>
		public Engine Engine
		{
			get
			{
				if (_Engine == null)
					_Engine = new Engine(ApiHandle);
				return _Engine;
			}
		}

		/// <summary>
		/// Gets rid of managed and unmanaged resources
		/// </summary>
		public void Dispose()
		{
			lock (this)
			{
				if (!Disposed)
				{
					// InvalidParameter from Close is ignored, and the handle is closed in any
					// case; any other exception still propagates, but Disposed is set first.
					try
					{
						Close();
					}
					catch (InvalidParameter)
					{
					}
					finally
					{
						ApiHandle.Close();
						GC.SuppressFinalize(this);
						Disposed = true;
					}
				}
			}
		}

		private void SetEventFunction(Delegate eventFunction)
		{
			// Stored before registering so the delegate cannot be collected while native code
			// holds it.
			this.EventDelegate = eventFunction;

			PR_PARM_PRAPI_SETEVENTFUNCTION parms = default(PR_PARM_PRAPI_SETEVENTFUNCTION);
			parms.Func = Marshal.GetFunctionPointerForDelegate(eventFunction);
			parms.Param = IntPtr.Zero;	// who cares...
			ApiHandle.Call((int)CommonCallCodes.SetEventFunction, parms);
		}

		#endregion Methods
	}
}
