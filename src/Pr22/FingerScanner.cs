using Pr22.Exceptions;
using Pr22.Imaging;
using Pr22.Processing;
using Pr22.Prins;
using Pr22.Task;
using Pr22.Util;
using System;
using System.Drawing;
using System.Threading;

namespace Pr22
{
	/// <summary>
	///     Connection to a fingerprint scanner.
	/// </summary>
	public class FingerScanner : IDisposable
	{
		/// <summary>
		/// _Info is created on first use of Info and released in Dispose or the finalizer.
		/// </summary>
		internal gxModule ApiHandle;
		Information _Info;
		bool Disposed;

		internal FingerScanner(gxModule handle)
		{
			ApiHandle = handle;
			_Info = null;
		}
		/// <summary>
		///     Releases all resource used by an open fingerprint scanner connection.
		/// </summary>
		public void Dispose()
		{
			lock (this)
			{
				// The lock and flag make a second Dispose a no-op, so _Info is not released twice.
				if (Disposed)
					return;
				if (_Info != null)
					_Info.Dispose();
				Disposed = true;
				GC.SuppressFinalize(this);
			}
		}

		~FingerScanner()
		{
			// Exceptions are swallowed because one escaping a finalizer would end the process.
			try
			{
				if (_Info != null)
					_Info.Dispose();
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		///     Information of the device (general, extended, etc.)
		/// </summary>
		public Information Info
		{
			get
			{
				if (_Info == null)
					_Info = new Information(ApiHandle);
				return _Info;
			}
		}

		/// <summary>
		///     Reads the selected fingerprint from the device.
		/// </summary>
		/// <param name="position">The position of the finger</param>
		/// <param name="mode">Impression type of the finger</param>
		/// <returns>Image of the finger.</returns>
		public FingerImage GetFinger(FingerPosition position, ImpressionType mode)
		{
			var pp = new PR_PARM_FPS_GETIMAGEV
			{
				Position = (int)position,
				Smode = (int)mode,
				Type = (int)ImageType.Finger
			};
			pp = (PR_PARM_FPS_GETIMAGEV)ApiHandle.Call((int)FpsApiCallCodes.GetImageV, pp);
			// The variant is handed to FingerImage and not disposed here.
			var img = new Variant(pp.Img);
			return new FingerImage(ApiHandle, img, position, mode);
		}

		/// <summary>
		///     Reads finger collection from the device.
		/// </summary>
		/// <param name="task">Desired fingers from family.</param>
		/// <returns>Captured finger collection.</returns>
		public FingerCollection GetFingerCollection(FingerTask task)
		{
			return new FingerCollection(ApiHandle, task);
		}

		/// <summary>
		///     Reads a live image from the device. Returned image can be converted with RawImage.ToBitmap().
		/// </summary>
		/// <returns>The live image.</returns>
		public RawImage GetLiveImage()
		{
			var img = new RawImage();
			var pp = new PR_PARM_FPS_GETIMAGEV
			{
				Position = 0,
				Smode = 0,
				Type = (int)ImageType.Preview
			};
			pp = (PR_PARM_FPS_GETIMAGEV)ApiHandle.Call((int)FpsApiCallCodes.GetImageV, pp);
			// The variant is disposed as soon as it has been converted into img.
			using (var v = new Variant(pp.Img))
				return img.FromVariant(v);
		}

		/// <summary>
		///     Performs appropriate task for the scanner.
		/// </summary>
		/// <param name="task">Finger task or biometric process id.</param>
		/// <returns>Control of task execution.</returns>
		public TaskControl StartTask(FingerTask task)
		{
			// CF100 and FP_AUTO go to the capture call. Any other task id is started as a process,
			// and its returned ProcessId drives TaskControl.
			if (task.task == (int)Progress.CF100 || task.task == (int)Progress.FP_AUTO)
			{
				var pp = new PR_PARM_FPS_CAPTURE
				{
					Mode = task.task == (int)Progress.CF100 ? 0 : 1,
					Quality = task.GetQuality(),
					Timeout = task.GetTimeout(),
					FingerList = 0
				};
				// Indexes 1..10 of fingers are read, so the array needs at least 11 entries. Index
				// 1 takes bits 0..3 and index 6 takes bits 4..7. Indexes 2..5 and 7..10 map
				// pairwise onto the same nibbles at bits 20, 16, 12 and 8, and are ORed together.
				var lh = task.fingers[6] << 4;
				var rh = task.fingers[1];
				for (var i = 2; i <= 5; i++)
				{
					// If only fingers[2] is 1, rh is 0x00100000 and the final FingerList is
					// 0x20100000.
					rh |= (task.fingers[i]) << ((7 - i) * 4);
				}
				for (var i = 7; i <= 10; i++)
				{
					lh |= (task.fingers[i] << ((12 - i) * 4));
				}
				pp.FingerList = lh | rh;
				// Identical non-zero selections for both hands set the whole low byte.
				if (rh == lh && rh != 0)
					pp.FingerList |= 0x00FF;
				// Bit 28 marks a left-hand selection and bit 29 a right-hand one.
				if (lh != 0)
					pp.FingerList |= 0x10000000;
				if (rh != 0)
					pp.FingerList |= 0x20000000;
				pp.ReqId = 0;
				pp = (PR_PARM_FPS_CAPTURE)ApiHandle.Call((int)FpsApiCallCodes.CaptureStart, pp);
				return new TaskControl(ApiHandle, pp.ReqId);
			}
			else
			{
				var tt = new cmPROCESS {ProcessId = task.task};
				tt = (cmPROCESS) ApiHandle.Call((int)CommonCallCodes.StartFrvTask, tt);
				return new TaskControl(ApiHandle, tt.ProcessId);
			}
		}

		/// <summary>
		///     Clears the current data in the module.
		/// </summary>
		public void CleanUpData()
		{
			var pp = new PR_PARM_PRAPI_RESETDOCUMENT {lastpage = 0};
			ApiHandle.Call((int)FpsApiCallCodes.ResetFingerList, pp);
		}

		/// <summary>
		///     Information of the connected Reader, e.g. calibration status, version.
		/// </summary>
		public class Information : IDisposable
		{
			readonly gxModule ApiHandle;
			readonly Variant Info;
			bool Disposed;

			internal Information(gxModule handle)
			{
				ApiHandle = handle;
				var pp = new PR_PARM_PRAPI_GETDEVICEINFO {DevInfo = {_variant = IntPtr.Zero}};
				pp = (PR_PARM_PRAPI_GETDEVICEINFO)ApiHandle.Call((int)CommonCallCodes.GetDeviceInfo, pp);
				// Only the item selected by this path is kept, and later queries read from it.
				Info = new Variant(pp.DevInfo).GetItemByPath("L/V=1");
			}

			/// <summary>
			///     Releases all resource used by the device information.
			/// </summary>
			public void Dispose()
			{
				lock (this)
				{
					if (Disposed)
						return;
					Info.Leave();
					GC.SuppressFinalize(this);
					Disposed = true;
				}
			}

			~Information()
			{
				try
				{
					Info.Leave();
				}
				catch (Exception)
				{ }
			}

			/// <summary>
			///		Version number of the selected component.
			/// </summary>
			/// <param name="component">Identifier of the component.</param>
			/// <returns>The version number.</returns>
			public string GetVersion(char component)
			{
				try
				{
					return Info.GetChild((int)VariantId.Version, 0).GetListItem(VariantPos.ById(component)).
						ToString();
				}
				catch (General)
				{
					// Any library error, for example an unknown component, yields "-" instead of
					// an exception.
					return "-";
				}
			}

			/// <summary>
			///     Checks if the device is calibrated.
			/// </summary>
			/// <returns>The result of the check.</returns>
			public bool IsCalibrated()
			{
				return IsCalibrated(-1);
			}

			bool IsCalibrated(int objectWindow)
			{
				var pp = new PR_PARM_PRAPI_ISCALIBRATED
				{
					WindowId = ((objectWindow + 1) << 24)
				};
				try
				{
					pp = (PR_PARM_PRAPI_ISCALIBRATED)ApiHandle.Call((int)FpsApiCallCodes.IsCalibrated, pp);
				}
				catch (EntryNotFound)
				{
					// Only EntryNotFound means not calibrated. Other errors propagate to the
					// caller.
					return false;
				}
				return true;
			}

			/// <summary>
			///     Size of the selected object window.
			/// </summary>
			/// <param name="objectWindow">The Object window.</param>
			/// <returns>The rectangle of the window size.</returns>
			public Rectangle GetSize(int objectWindow)
			{
				var frame = Info.GetChild((int)VariantId.WindowList, 0)[objectWindow].ToFrame();
				// Width and height come from opposite corners. With x1 = 10 and x3 = 110, the
				// width is 100.
				return new Rectangle(frame.x1, frame.y1, frame.x3 - frame.x1, frame.y3 - frame.y1);
			}

			int GetWindowCount()
			{
				return Info.GetChild((int)VariantId.WindowList, 0).NItems;

			}
		}

	}
}
