// Stand-in for the FPGALink USB library of the piezo controller, with its board attached.
// The board keeps its registers: a register write (data on channel 1, then the address on
// channel 0) is read back by a register read (address on channel 2, data on channel 3).
// Channel 4 takes the waveform FIFO bytes. flProgram needs the configuration file to exist.
using System;
using System.Collections.Generic;
using System.IO;

public static class FPGALink
{
    public enum FLStatus
    {
        FL_SUCCESS = 0,
        FL_PROGRAM_ERROR = 1
    }

    /// <summary>
    /// The bytes written to the waveform FIFO, in the order the board received them.
    /// </summary>
    public static readonly List<byte> Fifo = new List<byte>();

    private static readonly Dictionary<byte, byte[]> _registers = new Dictionary<byte, byte[]>();
    private static byte[] _data = new byte[0];
    private static byte _readAddress;
    private static int _lastHandle;

    public static FLStatus flInitialise(int logLevel, IntPtr error)
    {
        return FLStatus.FL_SUCCESS;
    }

    public static FLStatus flIsDeviceAvailable(string vp, ref byte available, IntPtr error)
    {
        available = 1;
        return FLStatus.FL_SUCCESS;
    }

    public static FLStatus flLoadStandardFirmware(string currentVidPid, string newVidPid, IntPtr error)
    {
        return FLStatus.FL_SUCCESS;
    }

    public static FLStatus flOpen(string vp, ref IntPtr handle, IntPtr error)
    {
        handle = (IntPtr)(++_lastHandle);
        return FLStatus.FL_SUCCESS;
    }

    public static void flClose(IntPtr handle)
    {
    }

    public static FLStatus flProgram(IntPtr handle, string progConfig, string progFile, IntPtr error)
    {
        return File.Exists(progFile) ? FLStatus.FL_SUCCESS : FLStatus.FL_PROGRAM_ERROR;
    }

    public static FLStatus flSelectConduit(IntPtr handle, byte conduit, IntPtr error)
    {
        return FLStatus.FL_SUCCESS;
    }

    public static FLStatus flWriteChannel(IntPtr handle, byte channel, UIntPtr count, byte[] data, IntPtr error)
    {
        byte[] bytes = new byte[(int)count];
        Array.Copy(data, bytes, bytes.Length);
        if (channel == 0)
        {
            _registers[bytes[0]] = _data;
        }
        else if (channel == 1)
        {
            _data = bytes;
        }
        else if (channel == 2)
        {
            _readAddress = bytes[0];
        }
        else if (channel == 4)
        {
            Fifo.AddRange(bytes);
        }
        return FLStatus.FL_SUCCESS;
    }

    public static FLStatus flReadChannel(IntPtr handle, byte channel, UIntPtr count, byte[] buffer, IntPtr error)
    {
        byte[] register;
        Array.Clear(buffer, 0, (int)count);
        if (channel == 3 && _registers.TryGetValue(_readAddress, out register))
        {
            Array.Copy(register, buffer, Math.Min(register.Length, (int)count));
        }
        return FLStatus.FL_SUCCESS;
    }
}
