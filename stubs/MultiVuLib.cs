// Stand-in for the host program's COM interop (MultiVuLib): the option interface the host
// calls, the host interfaces and coclasses the option calls back through, and MvVariant.
// A plain host: menu items and measurements get new ids, set values are kept and read back,
// LogError writes to the trace. The host program itself is not here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace MultiVuLib
{
    /// <summary>
    /// The interface through which the host drives an option.
    /// </summary>
    public interface IWpfOptionInterface
    {
        int SubmitDatafile(string szDatafilePath, int mode);
        bool CommandMessage(long messageId, long wparam, long lParam);
        bool Install(int optHandle, int mainWndHandle, int bSimulating);
        bool InstallEx(int optHandle, int mainWndHandle, int bSimulating, long canSimFlags);
        bool UnInstall();
        bool Configure();
        int RunSequenceMeasurement(int hMeasure, string cmdStr);
        int AbortMeasurement(int hMeasure, int bQuery);
        int QueryAbort(int hMeasure);
        int DestroySeqCmd(int hMeasure, int hSeqCmd);
        int ParseCommandString(int hMeasure, int hSeqCmd, string cmdStr);
        string GetEditorString(int hMeasure, int hSeqCmd);
        string GetFileString(int hMeasure, int hSeqCmd);
        string GetToolbarString(int hMeasure, int hSeqCmd);
        int EditSeqCommand(int hMeasure, int hSeqCmd);
        int GetClassItem(int hMeasure, int lMode, int hSeqCmd);
        int InitParams(int hMeasure, int hSeqCmd);
    }

    public interface IMultiVuCommon
    {
        int EnableMenuItem(int hOption, int msgId, int enbl);
        int AddMenuItem(int hOption, string menuStr, ref int msgId);
        int CheckMenuItem(int hOption, int msgId, int setCheck);
        int LogError(int hOption, short severity, string funcName, string message, int timeout);
        int RegisterMeasurement(int hOption, string measureName, string progId, int id);
        int DeleteMenuItem(int hOption, string menuStr, int msgId);
        int UnRegisterMeasurement(int hOption, int measHandle);
        int SetSeqCmdItem(int hOption, int measHandle, int seqHandle);
        int ClrSeqCmdItem(int hOption, int measHandle, int seqCmdHandle);
        int DisplayGraph(int hOption, string path);
        int SetChamber(int code);
        int SetField(double field, double rate, int approach, int mode);
        int SetTemperature(double temp, double rate, int approach);
        int SequenceMeasure(string seqstr);
        void SetHoldoffState(int state);
        int GetMacroState();
        int RunMacro(string macroFile);
        int GetTemperature(ref double temp, ref int state);
        int GetField(ref double field, ref int state);
        int GetChamber(ref int state);
    }

    public interface IPpmsMultiVu : IMultiVuCommon
    {
        int SendPpmsCommand(string command, ref string reply, ref string error, int device, int timeout);
        int GetChamberPressure(ref double pressure, ref int units);
        int ReleaseQmap(string optName);
    }

    public interface IMpms3MultiVu : IMultiVuCommon
    {
        int GetChamberPressure(ref double pressure, ref int units);
        double GetTimestamp();
        int GetLastTempSetpoint(ref double temperature, ref double rate, ref int mode);
    }

    public interface IVersalabMultiVu : IMultiVuCommon
    {
        int SetOptionTempLimits(short optionActive, float minT, float maxT, float minRate, float maxRate);
        int GetTempLimits(ref double minTemp, ref double maxTemp, ref double minRate, ref double maxRate);
        int GetPressure(ref double pressure, ref int units);
        double GetTimeStamp();
        int GetLastTempSetpoint(ref double temperature, ref double rate, ref int mode);
        int ReleaseQmap(string optName);
    }

    /// <summary>
    /// The host behind every coclass. Menus and measurements are shared, as in one host program.
    /// </summary>
    public class MultiVuHost
    {
        /// <summary>
        /// The menu items the options added, by id.
        /// </summary>
        public static readonly Dictionary<int, string> MenuItems = new Dictionary<int, string>();

        /// <summary>
        /// The sequence measurements the options registered, by handle.
        /// </summary>
        public static readonly Dictionary<int, string> Measurements = new Dictionary<int, string>();

        private static int _lastId;
        // An idle instrument at room temperature, with the limits G starts from.
        private double _temperature = 300, _temperatureRate, _field;
        private int _temperatureApproach, _chamber, _holdoff;
        private double _minTemp = 50, _maxTemp = 400, _minRate = 0.01, _maxRate = 20;

        public int EnableMenuItem(int hOption, int msgId, int enbl)
        {
            return MenuItems.ContainsKey(msgId) ? 0 : 1;
        }

        public int AddMenuItem(int hOption, string menuStr, ref int msgId)
        {
            msgId = ++_lastId;
            MenuItems[msgId] = menuStr;
            return 0;
        }

        public int CheckMenuItem(int hOption, int msgId, int setCheck)
        {
            return MenuItems.ContainsKey(msgId) ? 0 : 1;
        }

        public int LogError(int hOption, short severity, string funcName, string message, int timeout)
        {
            Trace.WriteLine(DateTime.Now + " " + severity + " " + funcName + ": " + message);
            return 0;
        }

        public int RegisterMeasurement(int hOption, string measureName, string progId, int id)
        {
            Measurements[++_lastId] = measureName;
            return _lastId;
        }

        public int DeleteMenuItem(int hOption, string menuStr, int msgId)
        {
            return MenuItems.Remove(msgId) ? 0 : 1;
        }

        public int UnRegisterMeasurement(int hOption, int measHandle)
        {
            return Measurements.Remove(measHandle) ? 0 : 1;
        }

        public int SetSeqCmdItem(int hOption, int measHandle, int seqHandle)
        {
            return Measurements.ContainsKey(measHandle) ? 0 : 1;
        }

        public int ClrSeqCmdItem(int hOption, int measHandle, int seqCmdHandle)
        {
            return Measurements.ContainsKey(measHandle) ? 0 : 1;
        }

        public int DisplayGraph(int hOption, string path)
        {
            return File.Exists(path) ? 0 : 1;
        }

        public int SetChamber(int code)
        {
            _chamber = code;
            return 0;
        }

        /// <summary>
        /// Only the target field is kept; rate, approach and mode are ignored. GetField therefore
        /// reports the target at once, unlike the host program, which drives the magnet toward it
        /// at the given rate.
        /// </summary>
        public int SetField(double field, double rate, int approach, int mode)
        {
            _field = field;
            return 0;
        }

        /// <summary>
        /// The setpoint is stored and GetTemperature returns it immediately. The host program
        /// instead reports the measured temperature while it ramps toward the setpoint.
        /// </summary>
        public int SetTemperature(double temp, double rate, int approach)
        {
            _temperature = temp;
            _temperatureRate = rate;
            _temperatureApproach = approach;
            return 0;
        }

        /// <summary>
        /// The sequence string is ignored and 0 is returned; the host program runs the given
        /// sequence command.
        /// </summary>
        public int SequenceMeasure(string seqstr)
        {
            return 0;
        }

        public void SetHoldoffState(int state)
        {
            _holdoff = state;
        }

        /// <summary>
        /// This host runs no macros, so the macro runner is always idle.
        /// </summary>
        public int GetMacroState()
        {
            return 0;
        }

        public int RunMacro(string macroFile)
        {
            return 1;
        }

        /// <summary>
        /// Only HOLDOFF followed by an integer is understood here, and it sets the holdoff state.
        /// Any other command returns 1 with an error text and no reply, whereas the host program
        /// passes commands on to the instrument.
        /// </summary>
        public int SendPpmsCommand(string command, ref string reply, ref string error, int device, int timeout)
        {
            if (command.StartsWith("HOLDOFF ") && int.TryParse(command.Substring(8), out _holdoff))
            {
                return 0;
            }
            error = "Unknown command: " + command;
            return 1;
        }

        public int GetTemperature(ref double temp, ref int state)
        {
            temp = _temperature;
            return 0;
        }

        public int GetField(ref double field, ref int state)
        {
            field = _field;
            return 0;
        }

        public int GetChamber(ref int state)
        {
            state = _chamber;
            return 0;
        }

        /// <summary>
        /// Returns 0 but leaves pressure and units as the caller passed them, whereas the host
        /// program reports the chamber's pressure.
        /// </summary>
        public int GetPressure(ref double pressure, ref int units)
        {
            return 0;
        }

        public int GetChamberPressure(ref double pressure, ref int units)
        {
            return GetPressure(ref pressure, ref units);
        }

        public double GetTimeStamp()
        {
            return DateTime.Now.Ticks / (double)TimeSpan.TicksPerSecond;
        }

        public double GetTimestamp()
        {
            return GetTimeStamp();
        }

        public int GetLastTempSetpoint(ref double temperature, ref double rate, ref int mode)
        {
            temperature = _temperature;
            rate = _temperatureRate;
            mode = _temperatureApproach;
            return 0;
        }

        public int GetTemperatureSetpoints(ref double temperature, ref double rate, ref int mode)
        {
            return GetLastTempSetpoint(ref temperature, ref rate, ref mode);
        }

        public int SetOptionTempLimits(short optionActive, float minT, float maxT, float minRate, float maxRate)
        {
            _minTemp = minT;
            _maxTemp = maxT;
            _minRate = minRate;
            _maxRate = maxRate;
            return 0;
        }

        public int GetTempLimits(ref double minTemp, ref double maxTemp, ref double minRate, ref double maxRate)
        {
            minTemp = _minTemp;
            maxTemp = _maxTemp;
            minRate = _minRate;
            maxRate = _maxRate;
            return 0;
        }

        public int UnregisterRedirect(ulong optionId, ulong component)
        {
            return 0;
        }

        public int RegisterRedirectEx(ulong optionId, ulong component, ulong cobIdControl, ulong cobIdDisplay, ulong tempMode)
        {
            return 0;
        }

        public int LoadQmapFile(string optName, string filePath, ref string descriptions)
        {
            return File.Exists(filePath) ? 0 : 1;
        }

        /// <summary>
        /// Returns 0 and leaves data unchanged, so no Qmap values are delivered, unlike the host
        /// program.
        /// </summary>
        public int GetQmapData(string optName, ulong itemsMask, ref string data)
        {
            return 0;
        }

        public int ReleaseQmap(string optName)
        {
            return 0;
        }
    }

    public class PpmsMultiVuCoclass : MultiVuHost, IPpmsMultiVu { }

    public class DynacoolMultiVuCoclass : MultiVuHost, OpticalMFP.IDynacoolMultiVu { }

    public class Mpms3MultiVuCoclass : MultiVuHost, IMpms3MultiVu { }

    public class VersalabMultiVuCoclass : MultiVuHost, IVersalabMultiVu { }

    /// <summary>
    /// Qmap files: the channel descriptions are the file's lines, one a channel.
    /// </summary>
    public static class MvVariant
    {
        private static bool _initialized;

        public static void Init()
        {
            _initialized = true;
        }

        public static void DeInit()
        {
            _initialized = false;
        }

        public static long LoadQmapFile(string optionName, string filePath, string[] descriptions)
        {
            if (!_initialized || !File.Exists(filePath))
            {
                return 1;
            }
            string[] lines = File.ReadAllLines(filePath);
            Array.Copy(lines, descriptions, Math.Min(lines.Length, descriptions.Length));
            return 0;
        }

        /// <summary>
        /// Returns success when initialised but never writes into data, so callers see the array as
        /// they passed it.
        /// </summary>
        public static long GetQmapData(string optionName, uint itemsMask, double[] data)
        {
            return _initialized ? 0 : 1;
        }
    }
}
