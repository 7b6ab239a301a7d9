using System;
using System.Runtime.InteropServices;
using Pr22.Exceptions;
using Pr22.Prins;

namespace Pr22.Control
{
	/// <summary>
	///     Access to the user data area of the device.
	/// </summary>
	public class UserData
	{
		gxModule apiHandle;

		
		/// <summary>
		/// Every method below asks the device for the block layout again, so sizes are never cached
		/// between calls.
		/// </summary>
		internal UserData(gxModule handle)
		{
			apiHandle = handle;
		}

		/// <summary>
		///     Finds out the size of the user data space.
		/// </summary>
		/// <returns>Size in bytes.</returns>
		public int GetSize()
		{
			var pp = new PR_PARM_PRAPI_GETUSERDATAINFO
			{
				NBlocks = 0,
				SBlock = 0
			};
			pp = (PR_PARM_PRAPI_GETUSERDATAINFO)apiHandle.Call((int)CommonCallCodes.UserDataInfo, pp);
			// Capacity is block count times block size; 4 blocks of 256 bytes give 1024.
			return pp.NBlocks*pp.SBlock;
		}

		/// <summary>
		///     Read the user data from the card. The size of the buffer matches with the available size on the card.
		/// </summary>
		/// <returns>User data.</returns>
		public byte[] Read()
		{
			var pp = new PR_PARM_PRAPI_GETUSERDATAINFO
			{
				NBlocks = 0,
				SBlock = 0
			};
			// The layout is read first because the read request names the block count and the
			// result buffer is sized from it.
			pp = (PR_PARM_PRAPI_GETUSERDATAINFO)apiHandle.Call((int)CommonCallCodes.UserDataInfo, pp);
			PR_PARM_PRAPI_READUSERDATA rp = new PR_PARM_PRAPI_READUSERDATA();
			rp.FirstBlock = 0;
			rp.NBlocks = pp.NBlocks;
			rp = (PR_PARM_PRAPI_READUSERDATA)apiHandle.Call((int)CommonCallCodes.ReadUserData, rp);
			// Copied into a managed array before the native buffer is handed back.
			var res = new byte[pp.NBlocks * pp.SBlock];
			Marshal.Copy(rp.Data, res, 0, res.Length);
			GX_PARM_GLOBALREALLOC pGLOBALREALLOC = new GX_PARM_GLOBALREALLOC();
			pGLOBALREALLOC.Buffer = rp.Data;
			pGLOBALREALLOC.Size = 0;
			// Hands rp.Data back through the same realloc request with Size 0 that GetDeviceList
			// uses on its list.
			GX_CALL.CallDirect(268566528, pGLOBALREALLOC);
			return res;
		}

		/// <summary>
		///     Write user data to the card. The size of the buffer must match with the available size on the card.
		/// </summary>
		/// <param name="data">User data.</param>
		public void Write(byte[] data)
		{
			var pp = new PR_PARM_PRAPI_GETUSERDATAINFO
			{
				NBlocks = 0,
				SBlock = 0
			};
			pp = (PR_PARM_PRAPI_GETUSERDATAINFO)apiHandle.Call((int)CommonCallCodes.UserDataInfo, pp);
			// Longer data is rejected before any unmanaged memory is allocated.
			if (data.Length > pp.NBlocks * pp.SBlock)
				throw new DataOutOfRange("[pr22] data length >" + (pp.NBlocks * pp.SBlock));
			var wp = new PR_PARM_PRAPI_WRITEUSERDATA
			{
				FirstBlock = 0,
				NBlocks = pp.NBlocks
			};
			// Shorter data is zero-padded to the full area, because the write always covers every
			// block from block 0.
			var ToWrite = new byte[pp.NBlocks * pp.SBlock];
			data.CopyTo(ToWrite, 0);
			wp.Data = Marshal.AllocHGlobal(pp.NBlocks * pp.SBlock);
			Marshal.Copy(ToWrite, 0, wp.Data, ToWrite.Length);
			try
			{
				apiHandle.Call((int)CommonCallCodes.WriteUserData, wp);
			}
			catch (General e)
			{
				throw e;
			}
			finally
			{
				// The unmanaged copy is freed whether the write succeeds or throws.
				Marshal.FreeHGlobal(wp.Data);
			}
		}
	}
}
