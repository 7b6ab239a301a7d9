using System;
using System.Collections.Generic;

using Pr22.Util;
using Pr22.Prins;
using Pr22.Task;
using Pr22.Processing;
using System.Runtime.InteropServices;

namespace Pr22.Processing
{
    /// <summary>
    /// Represents a collected set of finger images and
    /// contains methods to apply post-processing methods.
    /// </summary>
    public class FingerCollection
    {
        /// <summary>
        /// A list of standard file formats to which the collected
        /// data can be saved.
        /// </summary>
        public enum FileFormat
        {
            /// <summary>
            /// Marks the file as a .NIS file according to the NIST standard.
            /// More information about this standard can be found at
            /// www.nist.gov/itl/div894/standards.cfm.
            /// </summary>
            Nist,
            /// <summary>
            /// Marks the file as a .FMR file
            /// </summary>
            FingerMinutiaRecord
        }

        /// <summary>
        /// An entry of fingers equal to this value marks a collected finger. Only those entries set
        /// a bit in the mask.
        /// </summary>
        private const int FingerCollected = 3;
        private const int CmdFingerCollectionToMemNist = 537395341;
        private const int CmdFingerCollectionToMemFmr = 537395388;
        private const int CmdGlobalRealloc = 268566528;

        /// <summary>
        /// Copies the finger images in memory into a binary data recorder that can be
        /// saved to a file.
        /// </summary>
        /// <param name="format">The file format for the binary data.</param>
        /// <param name="properties">A tree of properties specific to the file format.
        /// Only properties for fingers that were collected should be set - all others
        /// are ignored or throw exceptions.</param>
        /// <returns>An object containing the resulting binary data.</returns>
        public BinData Save(FileFormat format, Variant properties)
        {
            PR_PARM_FPS_FINGERCOLLECTIONTOMEM p = new PR_PARM_FPS_FINGERCOLLECTIONTOMEM();
            // A null tree is replaced by an empty list. A tree that is passed in is changed in
            // place, because member 1 is overwritten with the mask.
            if (properties == null)
                properties = new Variant(0, Variant.ListT.List);
            // Build mask for nonempty fingers
            int mask = 0;
            // Bit i stands for fingers[i], so {3, 0, 3} gives mask 0b101 = 5. Only the first 32
            // entries get distinct bits, since C# takes shift counts modulo 32.
            for (int i = 0; i < fingers.Length; ++i)
            {
                if (fingers[i] == FingerCollected)
                    mask |= 1 << i;
            }
            // Convert any nonempty fingers to properties.
            properties.member(1).Update(mask);
            p.fields = properties._variant._variant;
            p.buffer = Marshal.AllocHGlobal(IntPtr.Size);
            // Both out slots start at zero, so the finally block reads a null buffer and a zero
            // length if the call throws before filling them.
            Marshal.WriteIntPtr(p.buffer, IntPtr.Zero);
            p.buflen = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteInt32(p.buflen, 0);

            byte[] raw;
            try
            {
                // Call returns the filled-in parameters. They replace p so that buflen and buffer
                // can be read afterwards.
                if (format == FileFormat.Nist)
                    p = (PR_PARM_FPS_FINGERCOLLECTIONTOMEM)apiHandle.Call(
                        CmdFingerCollectionToMemNist, p);
                if (format == FileFormat.FingerMinutiaRecord)
                    p = (PR_PARM_FPS_FINGERCOLLECTIONTOMEM)apiHandle.Call(
                        CmdFingerCollectionToMemFmr, p);
                // This is the length in bytes written by the call. raw is a managed copy, so the
                // result outlives the native buffer freed below.
                int length = Marshal.ReadInt32(p.buflen);
                raw = new byte[length];
                Marshal.Copy(Marshal.ReadIntPtr(p.buffer), raw, 0, length);
            }
            finally
            {
                // The buffer address must be read from p.buffer before that slot is freed. A
                // realloc to size 0 releases the native buffer.
                GX_PARM_GLOBALREALLOC c = new GX_PARM_GLOBALREALLOC();
                c.Buffer = Marshal.ReadIntPtr(p.buffer);
                c.Size = 0;
                GX_CALL.CallDirect(CmdGlobalRealloc, c);
                Marshal.FreeHGlobal(p.buffer);
                Marshal.FreeHGlobal(p.buflen);
            }
            return new BinData(raw);
        }

        /// <summary>
        /// fingers refers to the task's own array, so Save sees its state at the time Save is
        /// called.
        /// </summary>
        internal FingerCollection(gxModule handle, FingerTask task)
        {
            apiHandle = handle;
            fingers = task.fingers;
        }

        private gxModule apiHandle;
        private int[] fingers;
    }
}
