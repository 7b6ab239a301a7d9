/*
 * Two TaskControl implementations stop, wait for and query a task identified by an integer id.
 * CommonTaskControl sends each request to its gxModule as a new cmPROCESS record holding that id,
 * with one call code per action. FrTaskControl passes the id to its scanner's StopTask, makes Wait
 * the same as Stop, and zeroes the id afterwards.
 */
using Pr22.Prins;

namespace Pr22.Task
{
    class CommonTaskControl : TaskControl
    {
        gxModule ApiHandle;
        int pid;

        public CommonTaskControl(gxModule handle, int id)
        {
            ApiHandle = handle;
            pid = id;
        }

        public override void Stop()
        {
            cmPROCESS proc = new cmPROCESS();
            proc.ProcessId = pid;
            ApiHandle.Call((int)CommonCallCodes.StopProc, proc);
        }

        public override void Wait()
        {
            cmPROCESS proc = new cmPROCESS();
            proc.ProcessId = pid;
            ApiHandle.Call((int)CommonCallCodes.WaitProc, proc);
        }

        public override int GetState()
        {
            cmPROCESS proc = new cmPROCESS();
            proc.ProcessId = pid;
            // The status comes from the cmPROCESS that the call returns, not from the record
            // passed in.
            proc = (cmPROCESS)ApiHandle.Call((int)CommonCallCodes.GetProcStatus, proc);
            return proc.Status;
        }
    }

    /// <summary>
    /// To be used internally, not by the client
    /// </summary>
    class FrTaskControl : TaskControl
    {
        int pid;
        object Scanner;

        public FrTaskControl(object scanner, int id)
        {
            pid = id;
            Scanner = scanner;
        }

        public override void Stop()
        {
            // An object of neither scanner type is skipped, but the id is still cleared below.
            if (Scanner is DocScanner)
                ((DocScanner)Scanner).StopTask(pid);
            if (Scanner is FingerScanner)
                ((FingerScanner)Scanner).StopTask(pid);

            pid = 0;
        }

        public override void Wait()
        {
            Stop();
        }

        public override int GetState()
        {
            return 0;
        }
    }
}
