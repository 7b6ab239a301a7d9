/*
 * Marshals strings to and from native wide-character buffers sized for the platform's wchar_t, 4
 * bytes on Unix and macOS and 2 elsewhere, with UTF-32 or UTF-16 to match. Each instance owns the
 * unmanaged buffer in indata until Dispose frees it. The implicit conversions hand out that same
 * pointer, so whatever receives it may use it only until this SysString is disposed.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Pr22.Prins;

/// <summary>
///     A native wide-character string (wchar_t: 4 bytes on Linux, 2 on Windows).
/// </summary>
internal class SysString : IDisposable
{
    internal static readonly bool isLinux = Environment.OSVersion.Platform == PlatformID.Unix
        || Environment.OSVersion.Platform == PlatformID.MacOSX;

    private static readonly int charSize = isLinux ? 4 : 2;
    /// <summary>
    /// Both encodings are little-endian and write no byte order mark.
    /// </summary>
    private static readonly Encoding encoding = isLinux ? (Encoding)new UTF32Encoding(false, false) : new UnicodeEncoding(false, false);

    internal IntPtr indata;

    public SysString()
    {
        indata = IntPtr.Zero;
    }

    public SysString(string str)
    {
        indata = IntPtr.Zero;
        if (str == null)
            return;
        // Appending "\0" gives a terminator of one whole native character, so "ab" takes 12 bytes
        // on Unix and 6 elsewhere.
        var bytes = encoding.GetBytes(str + "\0");
        indata = Marshal.AllocHGlobal(bytes.Length);
        Marshal.Copy(bytes, 0, indata, bytes.Length);
    }

    /// <summary>
    ///     Allocates a zeroed buffer of the given number of characters.
    /// </summary>
    public static SysString Alloc(int chars)
    {
        var str = new SysString();
        str.indata = Marshal.AllocHGlobal(chars * charSize);
        // AllocHGlobal leaves memory uninitialised, so zeros are copied in, and the buffer reads
        // back as "" until something is written to it.
        Marshal.Copy(new byte[chars * charSize], 0, str.indata, chars * charSize);
        return str;
    }

    public static string ReadString(IntPtr p)
    {
        if (p == IntPtr.Zero)
            return "";
        var len = 0;
        // Counts whole native characters up to the first zero unit; a zero pointer gives "" rather
        // than null.
        while ((charSize == 4 ? Marshal.ReadInt32(p, len * 4) : Marshal.ReadInt16(p, len * 2)) != 0)
            len++;
        var bytes = new byte[len * charSize];
        Marshal.Copy(p, bytes, 0, bytes.Length);
        return encoding.GetString(bytes);
    }

    /// <summary>
    ///     The number of native characters of a string, without the terminating zero.
    /// </summary>
    public static int CharCount(string str)
    {
        // Counts encoding units, so under UTF-16 a character outside the basic plane counts as 2.
        return encoding.GetByteCount(str) / charSize;
    }

    public override string ToString()
    {
        return ReadString(indata);
    }

    public void Dispose()
    {
        if (indata != IntPtr.Zero)
            Marshal.FreeHGlobal(indata);
        // Resetting to zero makes a second Dispose do nothing.
        indata = IntPtr.Zero;
    }

    public static implicit operator LowString(SysString str)
    {
        return new LowString { indata = str.indata };
    }

    public static implicit operator IntPtr(SysString str)
    {
        return str.indata;
    }
}
