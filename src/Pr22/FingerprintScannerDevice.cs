using System;
using System.Collections.Generic;

namespace Pr22
{	
	/// <summary>
	/// This is the main entry point to the device; the instance of this class is used to identify the fingerprint scanner device to use, to connect to the Pr22 API and to switch on and off the device. After constructing an instance of this class, it is possible to obtain more information on the fingerprint scanner using the methods and properties of this class. Furthermore, the classes <c>FingerScanner</c> and <c>Peripherals</c> refer to more features of the device.
	/// </summary>
	/// <remarks>Applications that use the Pr22 library should in general only instantiate this class once. When the instance of this class will no longer be used it should be disposed by calling the <c>Dispose</c> method.</remarks>	
    public class FingerprintScannerDevice: IDisposable
    {
		
		internal Prins.gxModule ApiHandle;
		

        private Peripherals _Device;
        private FingerScanner _Scanner;
		delegate void EventCallback(int eventid,int param1,int param2,IntPtr data);
		
		/// <summary>
		/// Holds the callback delegate for as long as this object lives. The native layer keeps
		/// only the function pointer, so if the delegate were collected, later events would call
		/// into freed code.
		/// </summary>
		private Delegate EventDelegate;
		
		private bool Disposed;
		
		/// <summary>
		/// Exceptions are swallowed because an exception escaping a finalizer terminates the
		/// process.
		/// </summary>
		~FingerprintScannerDevice(){try{
				Close();
				ApiHandle.Close();
			}catch(Exception){}
		}
		
		/// <summary>
		/// Disposes the <c>FingerprintScannerDevice</c> instance when is no longer used.
		/// </summary>
        public void Dispose()
        {
			// InvalidParameter from Close is ignored. Any other exception still propagates, but
			// the finally always closes the handle and marks the instance disposed.
			lock (this)
				if (!Disposed) {
					try {
						Close();
					}
					catch (Exceptions.InvalidParameter) {}
					finally {
						ApiHandle.Close();
						GC.SuppressFinalize(this);
						Disposed = true;
					}
				}
        }
		
//===============================================================================
//                         Event handling
//===============================================================================
		
		private int event_filter = 0;
		
		private EventHandler<Events.PageEventArgs> evScanFinished;
		private EventHandler<Events.FingerUpdateEventArgs> evFingerImageUpdated;
		private EventHandler<Events.PreviewEventArgs> evPreviewCaptured;
		private EventHandler<Events.DetectionEventArgs> evPresenceStateChanged;
		private EventHandler<Events.ButtonEventArgs> evKeyPressed;
		private EventHandler<Events.PowerEventArgs> evPowerChanged;
		private EventHandler<Events.ConnectionEventArgs> evConnection;
		private EventHandler<Events.FingerEventArgs> evFingerPositioning;
		private EventHandler<Events.UpdateEventArgs> evDeviceUpdate;
		
		private object evlsmx = new Object();
		private object evarmx = new Object();
		
		/// <summary>
		/// register is true only when the event had no handlers yet. A null handler with no
		/// existing handlers returns early. A null handler with existing handlers still writes
		/// trigger_event.
		/// </summary>
		private void AddEvent<TEventArgs>(ref EventHandler<TEventArgs> ev, int val, EventHandler<TEventArgs> actev)
			where TEventArgs : EventArgs
		{
			bool register = ev == null;
			// Combining under evlsmx keeps RaiseEvent from reading a half-updated list.
			if (actev != null) lock (evlsmx) ev = (EventHandler<TEventArgs>)Delegate.Combine(ev, actev);
			else if (register) return;
			// trigger_event is written on every add with the event's bit, e.g. val 6 gives 64. It
			// is skipped when the handle is not valid.
			if (ApiHandle.IsValid()) ApiHandle.SetIntProperty("trigger_event", 1 << val);
			if (actev != null) if (register) {
				// The event_filter bit is set only for the first handler. The field keeps all
				// bits, so each write sends the full mask for every event, not just this one.
				event_filter |= 1 << val;
				if (ApiHandle.IsValid()) ApiHandle.SetIntProperty("event_filter", event_filter);
			}
		}
		/// <summary>
		/// The filter bit is cleared only when the last handler is gone. Removing a handler that
		/// was never added leaves the list unchanged, and clears the bit if the list is empty.
		/// </summary>
		private void RemoveEvent<TEventArgs>(ref EventHandler<TEventArgs> ev, int val, EventHandler<TEventArgs> actev)
			where TEventArgs : EventArgs
		{
			lock (evlsmx) ev = (EventHandler<TEventArgs>)Delegate.Remove(ev, actev);
			if (ev == null) {
				event_filter &= ~(1 << val);
				if (ApiHandle.IsValid()) ApiHandle.SetIntProperty("event_filter", event_filter);
			}
		}
		
		/// <summary>
		/// Adds or removes an event handler. The <c>ScanFinished</c> event is triggered when any kind of scanning has finished and the <c>Scanner.LastPage</c> can be used to get the complete result of the scan..
		/// </summary>
		public event EventHandler<Events.PageEventArgs> ScanFinished
		{
			// evarmx serializes every add and remove because event_filter is a shared
			// read-modify-write. The bit numbers (1, 2, 5, 6, 7, 8, 9, 11, 18) are the native
			// event ids; 18 gives mask 262144.
			add {lock (evarmx)AddEvent<Events.PageEventArgs>(ref evScanFinished, 1, value);}
			remove {lock (evarmx)RemoveEvent<Events.PageEventArgs>(ref evScanFinished, 1, value);}
		}
		/// <summary>
		/// Adds or removes an event handler. The <c>FingerImageUpdated</c> event is triggered a finger has completely been scanned and the <c>Scanner.FImage</c> can be used to retrieve the scanned image of that finger.
		/// </summary>
		public event EventHandler<Events.FingerUpdateEventArgs> FingerImageUpdated
		{
			add {lock (evarmx)AddEvent<Events.FingerUpdateEventArgs>(ref evFingerImageUpdated, 2, value);}
			remove {lock (evarmx)RemoveEvent<Events.FingerUpdateEventArgs>(ref evFingerImageUpdated, 2, value);}
		}
		/// <summary>
		/// Adds or removes an event handler.
		/// </summary>
		public event EventHandler<Events.PreviewEventArgs> PreviewCaptured
		{
			add {lock (evarmx)AddEvent<Events.PreviewEventArgs>(ref evPreviewCaptured, 5, value);}
			remove {lock (evarmx)RemoveEvent<Events.PreviewEventArgs>(ref evPreviewCaptured, 5, value);}
		}
		/// <summary>
		/// Adds or removes an event handler. The <c>PresenceStateChanged</c> event is triggered when the presence state of an object on the sensor area changes.
		/// </summary>
		public event EventHandler<Events.DetectionEventArgs> PresenceStateChanged
		{
			add {lock (evarmx)AddEvent<Events.DetectionEventArgs>(ref evPresenceStateChanged, 6, value);}
			remove {lock (evarmx)RemoveEvent<Events.DetectionEventArgs>(ref evPresenceStateChanged, 6, value);}
		}
		/// <summary>
		/// Adds or removes an event handler. The <c>KeyPressed</c> event is triggered when a button or input on the device is pressed the and the value of that button can be obtained with the <c>ButtonValue</c> function of <c>ButtonEventArgs</c>, which parameter is an instance of the event class.
		/// </summary>
		public event EventHandler<Events.ButtonEventArgs> KeyPressed
		{
			add {lock (evarmx)AddEvent<Events.ButtonEventArgs>(ref evKeyPressed, 7, value);}
			remove {lock (evarmx)RemoveEvent<Events.ButtonEventArgs>(ref evKeyPressed, 7, value);}
		}
		/// <summary>
		/// Adds or removes an event handler. The <c>PowerChanged</c> event is triggered when the power state of the device has changed. The new power state can be obtained with the four functions of the <c>PowerEventArgs</c>, which parameter is an instance of the event class.
		/// </summary>
		public event EventHandler<Events.PowerEventArgs> PowerChanged
		{
			add {lock (evarmx)AddEvent<Events.PowerEventArgs>(ref evPowerChanged, 8, value);}
			remove {lock (evarmx)RemoveEvent<Events.PowerEventArgs>(ref evPowerChanged, 8, value);}
		}
		/// <summary>
		/// Adds or removes an event handler. The <c>Connection</c> event is triggered when the connection state to the device changes. The current connection state can be obtained with the <c>IsConnected</c> function of the <c>ConnectionEventArgs</c>, which parameter is an instance of the event class.
		/// </summary>
		public event EventHandler<Events.ConnectionEventArgs> Connection
		{
			add {lock (evarmx)AddEvent<Events.ConnectionEventArgs>(ref evConnection, 9, value);}
			remove {lock (evarmx)RemoveEvent<Events.ConnectionEventArgs>(ref evConnection, 9, value);}
		}
		/// <summary>
		/// Adds or removes an event handler. The <c>FingerPositioning</c> event is triggered a correct finger positioning has been detected, a missing or too extra finger is detected or when the hand placement is incorrect.
		/// </summary>
		public event EventHandler<Events.FingerEventArgs> FingerPositioning
		{
			add {lock (evarmx)AddEvent<Events.FingerEventArgs>(ref evFingerPositioning, 11, value);}
			remove {lock (evarmx)RemoveEvent<Events.FingerEventArgs>(ref evFingerPositioning, 11, value);}
		}
		/// <summary>
		/// Adds or removes an event handler. The <c>DeviceUpdate</c> event is triggered during an update (flash), with either progress, a success or an error.
		/// </summary>
		public event EventHandler<Events.UpdateEventArgs> DeviceUpdate
		{
			add {lock (evarmx)AddEvent<Events.UpdateEventArgs>(ref evDeviceUpdate, 18, value);}
			remove {lock (evarmx)RemoveEvent<Events.UpdateEventArgs>(ref evDeviceUpdate, 18, value);}
		}
		/// <summary>
		/// The delegate is stored before its pointer is passed to the native side, so it stays
		/// reachable from registration onward.
		/// </summary>
		private void SetEventFunction(Delegate eventFunction)
        {
			EventDelegate = eventFunction;
			Prins.PR_PARM_PRAPI_SETEVENTFUNCTION EventFuncParm = default(Prins.PR_PARM_PRAPI_SETEVENTFUNCTION);
            EventFuncParm.Param = IntPtr.Zero;
            EventFuncParm.Func = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(eventFunction);
            ApiHandle.Call((int)Prins.CommonCallCodes.SetEventFunction, EventFuncParm);
        }
		
		/// <summary>
		/// Handlers are invoked after evlsmx is released, so a handler can subscribe or unsubscribe
		/// without blocking on that lock.
		/// </summary>
		private void RaiseEvent<TEventArgs>(EventHandler<TEventArgs> ev, TEventArgs args) where TEventArgs : EventArgs
		{
			EventHandler<TEventArgs> tevh;
			lock (evlsmx) tevh = ev;
			if (tevh != null) tevh(this, args);
		}
		
		/// <summary>
		/// Event ids not listed here are ignored. Note that ImageScanned takes the finger position
		/// from param2, not param1.
		/// </summary>
		private void InnerEventFunc(int eventid,int param1,int param2)
		{
			switch ((Events.Event)eventid)
			{
			case Events.Event.ImageScanned:
				RaiseEvent(evFingerImageUpdated, new Events.FingerUpdateEventArgs((Imaging.FingerPosition)param2));
				break;
			case Events.Event.ScanFinished:
				RaiseEvent(evScanFinished, new Events.PageEventArgs(param1, (Exceptions.ErrorCodes)param2));
				break;
			case Events.Event.PresenceDetection:
				RaiseEvent(evPresenceStateChanged, new Events.DetectionEventArgs((Util.PresenceState)param1)); // param1 = presence
				break;
			case Events.Event.PreviewCaptured:
				RaiseEvent(evPreviewCaptured, new Events.PreviewEventArgs());
				break;
			case Events.Event.Button:
				RaiseEvent(evKeyPressed, new Events.ButtonEventArgs(param1, param2)); // param1 = button_id param2 = value
				break;
			case Events.Event.Power:
				RaiseEvent(evPowerChanged, new Events.PowerEventArgs(param1, param2)); // param1 = power_state param2 = power_saving_state
				break;
			case Events.Event.Connection:
				RaiseEvent(evConnection, new Events.ConnectionEventArgs(param1)); // param1 = connection_state
				break;
			case Events.Event.FingerPositioning:
				RaiseEvent(evFingerPositioning, new Events.FingerEventArgs(param2)); // param2 = failure_mask
				break;
			case Events.Event.DeviceUpdate:
				RaiseEvent(evDeviceUpdate, new Events.UpdateEventArgs(param1)); // param1 = state(value)
				break;
			}
		}
		
		/// <summary>
		/// With a debugger attached, handler exceptions propagate so the debugger stops on them.
		/// Otherwise they are caught and written to the log, so they never unwind into the native
		/// caller.
		/// </summary>
		private void EventFunc(int eventid,int param1,int param2,IntPtr data)
		{if (System.Diagnostics.Debugger.IsAttached) InnerEventFunc(eventid, param1, param2);
		else try {
			InnerEventFunc(eventid, param1, param2);
		}catch(Exception ex){
			SetProperty("log/message","4, Unhandled exception occured in user event: "+ex.Message);
		}}
//===============================================================================
//                         Device Enumeration and connection
//===============================================================================		
		/// <summary>
		/// Creates a new instance of the <c>FingerprintScannerDevice</c> class.
		/// </summary>
        public FingerprintScannerDevice()
        {
            Init("default");
        }
		/// <summary>
		/// Creates a new instance of the <c>FingerprintScannerDevice</c> class.
		/// </summary>
		/// <param name="proppath">Path of the prins.properties file; if it is not given or "default" is given, the library uses the properties of prins.exe.</param>
        public FingerprintScannerDevice(string proppath)
        {
            Init(proppath);
        }
		
		/// <summary>
		/// The handle must exist before any property is set. The event filter, still 0 at this
		/// point, and async_callback are set before the callback is registered.
		/// </summary>
		private void Init(string proppath)
		{
			ApiHandle = new Prins.gxModule("prapi",proppath);
			ApiHandle.SetProperty("sdk",GetType().Assembly.GetName().Version+" [.NET]");
			ApiHandle.SetIntProperty("event_filter",event_filter);
			ApiHandle.SetProperty("async_callback","1");
            SetEventFunction(new EventCallback(EventFunc));
		}
		
		/// <summary>
		/// Returns a list of the names of the connected fingerprint scanner devices.
		/// </summary>
		/// <returns>A list of device names.</returns>
		/// <remarks>The returned device names must be used when a specific device has to be activated in the prins.properties file or when the <c>FingerprintScannerDevice.UseDevice</c> method is used.</remarks>
		public static List<string> GetDeviceList()
        {
            // Static, so it opens its own temporary handle with the default properties and closes
            // it even when the call throws. The filter "FPS" restricts the list to fingerprint
            // scanners.
            List<string> d = new List<string>();
            Prins.PR_PARM_PRAPI_GETDEVICELIST GetDeviceListParm = new Prins.PR_PARM_PRAPI_GETDEVICELIST();
			Prins.SysString devtype = new Prins.SysString("FPS");
			GetDeviceListParm.Filter = devtype; GetDeviceListParm.Devices = IntPtr.Zero; GetDeviceListParm.DevicesCount = 0;
			Prins.gxModule ApiHandle = new Prins.gxModule("prapi","default");
			try { GetDeviceListParm = (Prins.PR_PARM_PRAPI_GETDEVICELIST)ApiHandle.Call((int)Prins.CommonCallCodes.GetDeviceList, GetDeviceListParm); }
			finally { devtype.Dispose(); ApiHandle.Close(); }
			IntPtr pnt;
            for (int i = 0; i < GetDeviceListParm.DevicesCount; i++)
            {
				// Devices is a native array of string pointers read with a stride of IntPtr.Size;
				// on a 64-bit process, entry 2 is at byte offset 16. When DevicesCount is 0, the
				// loop does not run.
				pnt = System.Runtime.InteropServices.Marshal.ReadIntPtr(GetDeviceListParm.Devices, i * System.IntPtr.Size);
				d.Add(Prins.SysString.ReadString(pnt));
            }
			Prins.GX_PARM_GLOBALREALLOC ParmGlobalRealloc = default(Prins.GX_PARM_GLOBALREALLOC);
			// The native list buffer is handed back with size 0 after all strings have been copied
			// into managed strings. It must not be read after this call.
			ParmGlobalRealloc.Buffer = GetDeviceListParm.Devices; ParmGlobalRealloc.Size = 0;
			Prins.GX_CALL.CallDirect(268566528, ParmGlobalRealloc);
            return d;
        }
		/// <summary>
		/// With this method a fingerprint scanner device , which is given by its index in the string vector returned by <c>GetDeviceList</c>, can be activated temporarily overwriting the configuration in 'prins.properties'.
		/// </summary>
		/// <param name="devno">Index in the list obtained with <c>GetDeviceList</c>.</param>
		/// <returns>Returns itself.</returns>
		public FingerprintScannerDevice UseDevice(int devno)
		{
			// The list is fetched fresh on every call, so an index from an earlier GetDeviceList
			// may name a different device if devices were plugged in or removed since.
			List<string> l = GetDeviceList();
			if (devno < 0) throw new Exceptions.InvalidParameter("[pr22] (devno)");
			if (devno >= l.Count) throw new Exceptions.NoSuchDevice("[pr22] (devno)");
			return UseDevice(l[devno]);
		}
		/// <summary>
		/// With this method a specific fingerprint scanner device , which is given by its name, can be activated temporarily overwriting the configuration in 'prins.properties'.
		/// </summary>
		/// <param name="devname">Name of the device as obtained with <c>GetDeviceList</c>.</param>
		/// <remarks>A device name must be obtained with <c>GetDeviceList</c>.</remarks>
		/// <returns>Returns itself.</returns>
		public FingerprintScannerDevice UseDevice(string devname)
		{
			// Close first disposes the cached Peripherals and Scanner and releases the current
			// device. Wrappers created later are bound to the new device.
			Close();
			Prins.PR_PARM_PRAPI_USEDEVICE UseDeviceParm = default(Prins.PR_PARM_PRAPI_USEDEVICE);
			using (Prins.SysString device = new Prins.SysString(devname)) {
				UseDeviceParm.Device = device;
				// Mode 2 here, while Close releases the device with Mode 0.
				UseDeviceParm.Mode = 2; //async support
				ApiHandle.Call((int)Prins.CommonCallCodes.UseDevice, UseDeviceParm);
			}
			return this;
		}
		/// <summary>
		/// This property returns the name of the fingerprint scanner device if one is connected. Refer to <c>GetDeviceList</c>for more details.
		/// </summary>
		public string DeviceName
		{
			// Any General exception, for example when no device is in use, yields an empty string
			// instead of throwing. The name is the first entry of the device info variant.
			get
				{try
					{
						Prins.PR_PARM_PRAPI_GETDEVICEINFO GetDeviceInfoParm = default(Prins.PR_PARM_PRAPI_GETDEVICEINFO);
						GetDeviceInfoParm.DevInfo._variant=IntPtr.Zero;
						GetDeviceInfoParm = (Prins.PR_PARM_PRAPI_GETDEVICEINFO)ApiHandle.Call((int)Prins.CommonCallCodes.GetDeviceInfo,GetDeviceInfoParm);
						Util.Variant DeviceInfo = new Util.Variant(GetDeviceInfoParm.DevInfo);
						return DeviceInfo[0].ToString();
					}
				catch(Exceptions.General){return "";}
				}
		}
		
		
		/// <summary>
		/// This function gets the version number of the current release.
		/// </summary>
		/// <param name="component">Specifies which component should be asked for the version.
		/// <list type="bullet">
		/// <item><description>'S' The prapi.dll</description></item>
		/// <item><description>'A' The Pr22 library</description></item>
		/// </list>
		/// </param>
		/// <returns>The version number in the form 'maj.min.rev.count' on success. If <c>component</c> is invalid '-' is returned.</returns>
		public string GetVersion(char component)
		{
			// The component letter is case-sensitive: 'a' or 's' return "-".
			if (component == 'A'){
				return System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
			}else if (component == 'S'){
				return ApiHandle.GetProperty("api_version");
			}else return "-";
		}
		
		/// <summary>
		/// This function closes the connection to the device and stops all background communication.
		/// </summary>
		public void Close()
		{
			// The wrappers are disposed before the device is released. Nulling them makes the next
			// property access build new ones.
			if (_Device != null) _Device.Dispose();
			_Device = null;
			if (_Scanner != null) _Scanner.Dispose();
			_Scanner = null;
			// Skipped once the handle is no longer valid, so Close then only clears the cached
			// wrappers.
			if (ApiHandle.IsValid())
			{
				Prins.PR_PARM_PRAPI_USEDEVICE UseDeviceParm = default(Prins.PR_PARM_PRAPI_USEDEVICE);
	            UseDeviceParm.Device.indata = IntPtr.Zero;
	            UseDeviceParm.Mode = 0;
            	ApiHandle.Call((int)Prins.CommonCallCodes.UseDevice, UseDeviceParm);
			}
		}
		
		/// <summary>
		/// Sets a device specific parameter to a new value.
		/// </summary>
		/// <param name="property">Property name.</param>
		/// <param name="value">New value for the property.</param>
		public void SetProperty(string property, string value)
        {
            ApiHandle.SetProperty(property, value);
        }
		
		/// <summary>
		/// Gets the value of a device specific parameter.
		/// </summary>
		/// <param name="property">Property name. For a list of available properties, refer to the <c>API_Reference_Guide.pdf</c> file.</param>
        public string GetProperty(string property)
        {
            return ApiHandle.GetProperty(property);
        }
		
		/// <summary>
		/// This property gives access to the <c>Peripherals</c> class.
		/// </summary>
		public Peripherals Peripherals
		{
			get{
				// Created on first access and reused until Close discards it.
				if(_Device==null)_Device = new Peripherals(ApiHandle);
				return _Device;
			}
		}
		
		/// <summary>
		/// This property gives access to the <c>FingerScanner</c> class.
		/// </summary>
		public FingerScanner Scanner
        {
            get
            {
				// Created on first access and reused until Close discards it.
				if(_Scanner==null) _Scanner = new FingerScanner(ApiHandle);
				return _Scanner;
            }
        }
    }
}
