using Pr22.Exceptions;
using Pr22.Prins;

namespace Pr22.Task
{
	/// <summary>
	///     Controls a running read-task.
	/// </summary>
	public class TaskControl
	{
		private gxModule ApiHandle;
		private int pid;

		internal TaskControl(gxModule handle, int id)
		{
			ApiHandle = handle;
			pid = id;
		}

		/// <summary>
		///     Sends a stop request to the currently running task.
		/// </summary>
		/// <returns>The TaskControl to process further.</returns>
		public TaskControl Stop()
		{
			// pid 0 means there is no task to control, so no call is made.
			if (pid == 0)
			{
				return this;
			}

			var tt = new cmPROCESS { ProcessId = pid };
			tt = (cmPROCESS)ApiHandle.Call((int)CommonCallCodes.StopProc, tt);
			// The id comes back from the module, which may set it to 0.
			pid = tt.ProcessId;
			return this;
		}

		/// <summary>
		///     Waits for the task to terminate.
		/// </summary>
		public void Wait()
		{
			if (pid == 0)
			{
				return;
			}

			var tt = new cmPROCESS { ProcessId = pid };
			ApiHandle.Call((int)CommonCallCodes.WaitProc, tt);
			// After waiting, pid is 0, so further Stop and Wait calls do nothing.
			pid = 0;
		}

		/// <summary>
		///     Checks the status of the task.
		/// </summary>
		/// <returns>Returns the value of the process state, or 0 on error.</returns>
		public int GetState()
		{
			// Module errors of type General are read as state 0.
			try
			{
				var tt = new cmPROCESS { ProcessId = pid };
				tt = (cmPROCESS)ApiHandle.Call((int)CommonCallCodes.GetProcStatus, tt);
				return tt.Status;
			}
			catch (General)
			{
				return 0;
			}
		}
	}
}
