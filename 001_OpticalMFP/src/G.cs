/*
 * Gives the rest of the option one static entry point to the host's windows, hardware objects and
 * MultiVu link, and gathers the helpers they share: INI-style settings in OpticalMFP.cfg and
 * OPVersalab.cfg, command-line splitting, unique file names, 24-bit image saving and centre
 * cropping. Every accessor forwards to InterfaceImplementation, so G holds no object references of
 * its own. RedirectTemperature picks a routine by system type. In that routine a non-empty capsule
 * name turns the temperature redirect on and an empty name turns it off, and
 * ReadRedirectedTemperature reads the redirected value back. The Versalab path keeps state between
 * calls: ReadVersalabPIDParameters fills eight PID sets, UpdateVersalabPID sends the pair that
 * fits the current setpoint and remembers what it sent, and limits saved when the redirect starts
 * are restored when it stops. The PPMS path shares _mapdatChannel between the capsule command
 * file, the clear commands and the channel read.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using OpticalMFP.Hardware;

namespace OpticalMFP
{
    /// <summary>
    /// All members are static, so the private fields below are one copy shared by every caller, and
    /// their values carry over from one call to the next.
    /// </summary>
    public static class G
    {
        /// <summary>
        /// Passed unchanged as the first argument of every qmap call in this class: ReleaseQmap,
        /// LoadQmapFile and GetQmapData.
        /// </summary>
        public const string OPTION_ID = "OpticalMFP.InterfaceImplementation";

        /// <summary>
        /// Each accessor asks InterfaceImplementation again on every use instead of caching, so
        /// callers get whatever object it holds at that moment; nothing here checks the result for
        /// null.
        /// </summary>
        public static MultiVu  GetMv()       { return InterfaceImplementation.GetMultiVu();}
        /// <summary>
        /// The returned number is compared against the PPMS, DYNACOOL, MPMS3 and VERSALAB constants
        /// below to choose the redirect and readback routines.
        /// </summary>
        public static int      GetMvType()   { return InterfaceImplementation.GetMvType();}

        public static MainWindow        GetMainDlg()        { return InterfaceImplementation.GetMainWindow();}
        public static AdvancedWindow    GetAdvancedDlg()    { return InterfaceImplementation.GetAdvancedWindow();}
        public static ChangeCapsuleWindow GetChangeCapsuleDlg() { return InterfaceImplementation.GetChangeCapsuleWindow();}
        public static PositionerWindow  GetPositionerDlg()  { return InterfaceImplementation.GetPositionerWindow();}
        public static BackgroundProcess GetProcess()        { return InterfaceImplementation.GetBackgroundProcess();}

        /// <summary>
        /// The redirect routines below use GetBRT, GetVL, GetPpms and GetMv, and
        /// ReadRedirectedTemperature uses GetBRT or GetPpms depending on the system type.
        /// </summary>
        public static CameraBase        GetCamera()         { return InterfaceImplementation.GetCamera(); }
        public static PositionerBase    GetPositioner()     { return InterfaceImplementation.GetPositioner();}
        public static LampShutterBase   GetLampShutter()    { return InterfaceImplementation.GetLampShutter();}
        public static BRTBase           GetBRT()            { return InterfaceImplementation.GetBRT(); }
        public static VLBase            GetVL()             { return InterfaceImplementation.GetVL(); }
        public static PpmsBase          GetPpms()           { return InterfaceImplementation.GetPpms(); }
        public static IntPtr            GetMvWindow()       { return InterfaceImplementation.GetMultiVuWindow(); }
        /// <summary>
        /// Supplies the handle passed to RegisterRedirectEx and UnregisterRedirect in the Dynacool
        /// routine.
        /// </summary>
        public static int               GetOptionHandle()   { return InterfaceImplementation.GetOptionHandle();}
        public static bool              IsMacroRunning()    { return InterfaceImplementation.IsMacroRunning();}

        // Message ID's
        public const int WM_SHOW_POSITIONER     = 1025;
        /// <summary>
        /// Both values lie just above the Windows WM_USER base of 1024, the range set aside for
        /// application-defined window messages.
        /// </summary>
        public const int WM_MOVE_POSITIONER     = 1026;

        // MvType ID's
        /// <summary>
        /// Values returned by GetMvType. The redirect code acts only for PPMS, DYNACOOL and
        /// VERSALAB.
        /// </summary>
        public const int PPMS   = 1;
        public const int DYNACOOL   = 2;
        /// <summary>
        /// No redirect routine exists for MPMS3: RedirectTemperature returns false for it, and
        /// ReadRedirectedTemperature returns false with a temperature of 0.
        /// </summary>
        public const int MPMS3  = 3;
        public const int VERSALAB  = 4;

        // Ppms constants
        /// <summary>
        /// Values stored in _temperatureRange by UpdateVersalabPID. 0 means no range has been
        /// selected yet.
        /// </summary>
        public const int COOL_DOWN_HI = 1;
        public const int COOL_DOWN_LO = 2;
        /// <summary>
        /// Warm-up ranges are chosen when the setpoint is above the measured temperature and
        /// cool-down ranges otherwise; HI means a setpoint above 200, and LO means a setpoint of
        /// 200 or less.
        /// </summary>
        public const int WARM_UP_HI = 3;
        public const int WARM_UP_LO = 4;

        // PID array index
        private static int _mapdatChannel = 27;     // VerseLab CH:28 should be last in the DataFile 
        /// <summary>
        /// Reset to 0 whenever UpdateVersalabPID starts a scan. The first range it then picks can
        /// never equal 0, so the matching PID pair is sent.
        /// </summary>
        private static int _temperatureRange = 0;
        /// <summary>
        /// Set to -1 when a scan starts, so the first call sends the approach-mode bank unless
        /// MultiVu itself reports -1.
        /// </summary>
        private static int _lastApproachMode;
        /// <summary>
        /// Ranges are reconsidered only when the setpoint differs from this value. It is reset to 0
        /// on start, so a first setpoint of exactly 0 skips range selection.
        /// </summary>
        private static double _lastSetpoint = 0;
        /// <summary>
        /// These four limits are overwritten by GetTempLimits when the Versalab redirect starts and
        /// are written back when it stops. The initial values here are sent only if the stop path
        /// runs before any start.
        /// </summary>
        private static double _vlMinTemp = 50;
        private static double _vlMaxTemp = 400;           // hard coded, not sure the correct value
        private static double _vlMinRate = 0.01;
        private static double _vlMaxRate = 20;            // hard coded, not sure the correct value
        /// <summary>
        /// Receives the controller's current over-temperature limit before the start path raises it
        /// to 410, and is written back when the redirect stops.
        /// </summary>
        private static double _vlMaxOverTemp = 405;       // hard coded, not sure the correct value

        // PPMS Char sweep PID parameters
        //      Fast settle
        private static PIDParameters _pidFastSettleCoolDownLo;
        private static PIDParameters _pidFastSettleCoolDownHi;        
        private static PIDParameters _pidFastSettleWarmUpLo;
        private static PIDParameters _pidFastSettleWarmUpHi;        
        //      No overshoot 
        private static PIDParameters _pidNoOvershootCoolDownLo;
        private static PIDParameters _pidNoOvershootCoolDownHi;
        private static PIDParameters _pidNoOvershootWarmUpLo;
        private static PIDParameters _pidNoOvershootWarmUpHi;
  
        // read config file
        [DllImport("kernel32.dll")]
        private static  extern int GetPrivateProfileString(string lpAppName,string lpKeyName,string lpDefault,StringBuilder lpReturnedString, int nSize,string lpFileName);
        /// <summary>
        /// Only SaveOpParameter writes through this call, and its return value is discarded.
        /// Reading goes through GetPrivateProfileString in LoadOpParameter or through the line
        /// parser ReadConfigParameter, and both read the same OpticalMFP.cfg.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern long WritePrivateProfileString(string section,string key,string val,string filePath);

        // Get option folder
        public static string GetOptionFolder()
        {
            // Returns the folder holding the executing assembly, upper-cased, with a trailing
            // \SYSTEM segment removed: C:\Apps\Option\System becomes C:\APPS\OPTION. The case
            // change does not affect file access, because Windows paths ignore case.
            string strFolder = "";

            strFolder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // normalize to all upper case
            strFolder = strFolder.ToUpper();

            // get parent folder
            if (strFolder.EndsWith("\\SYSTEM"))
                strFolder = strFolder.Remove( strFolder.LastIndexOf("\\SYSTEM"));

            // The EndsWith test guarantees that LastIndexOf finds the suffix itself, so only that
            // final segment is cut even when SYSTEM also appears higher up the path. A folder such
            // as C:\APPS\SUBSYSTEM is kept whole, because the match needs the backslash.
            return strFolder;
        }

        // Parse Comand String
        public static string[] ParseCommandToSubstrings(string commandString)
        {
            // Splits a command line on single spaces; text between double quotes becomes one
            // element with its spaces kept and the quotes dropped. inQuote is set while inside an
            // unquoted word and outQuote while inside a quoted string. Example: MOVE "a b" 5 gives
            // MOVE, a b and 5. Runs of spaces add no empty elements, an empty input gives an empty
            // array, and tabs are not separators.
            int index;
            int subCount;
            string[] commandSubstrings = new string[0];

            subCount = 0;
            bool inQuote = false;
            bool outQuote = false;
            for (index = 0; index < commandString.Length; index++)
            {
                // A space always ends an unquoted word; inside a quoted string it is appended as
                // text.
                if (commandString[index] == ' ')
                {
                    inQuote = false;
                    if (outQuote)
                        commandSubstrings[subCount - 1] += commandString[index].ToString();
                }
                else if (commandString[index] == '\"')
                {
                    // A quote met inside an unquoted word is ignored and the word goes on, so ab"c
                    // yields abc. Otherwise a quote either closes the open quoted element or opens
                    // a new one. The new element is set to "" so that a pair of quotes with
                    // nothing between them still yields an empty element.
                    if (!inQuote)
                    {
                        if (!outQuote)
                        {
                            subCount++;
                            Array.Resize(ref commandSubstrings, subCount);
                            commandSubstrings[subCount - 1] = "";
                            outQuote = true;
                        }
                        else
                            outQuote = false;
                    }
                }
                else
                {
                    // Any other character starts a new element when neither flag is set, and that
                    // includes the character right after a closing quote: "ab"c gives ab and c.
                    // The new slot is null after Array.Resize, and appending a string to null
                    // gives just that string.
                    if (!inQuote && !outQuote)
                    {
                        subCount++;
                        Array.Resize(ref commandSubstrings, subCount);
                        inQuote = true;
                    }
                    commandSubstrings[subCount - 1] += commandString[index].ToString();
                }
            }
            // An opening quote that is never closed leaves the rest of the input in the last
            // element. A null commandString throws at the Length check.
            return commandSubstrings;
        }
      
        // Increment the given filename until a file is found that does not already exist
        public static void GetNextFileName(ref string fileName)
        {
            // Directory, base name and extension are taken once from the name as passed in, which
            // is why each attempt appends its counter to the original base name.
            string strDir = System.IO.Path.GetDirectoryName(fileName);
            string strName = System.IO.Path.GetFileNameWithoutExtension(fileName);
            string strExt = System.IO.Path.GetExtension(fileName);
            int extensionCount = 0;

            // An existing name gets a three-digit counter appended to the original base name, not
            // to the previous attempt: img\shot.bmp becomes img\shot001.bmp, then img\shot002.bmp.
            // Past 999 the counter grows to four digits. A name without a folder stays in the
            // current folder. A name that does not exist yet is left unchanged.
            while (File.Exists(fileName))
            {
                // increment extension counter
                extensionCount++;

                // modify the filename by appending the count to the file name
                fileName = (strDir == "" ? "" : strDir + "\\") + strName + String.Format("{0:D3}", extensionCount) + strExt;
            }

        }

        // SaveImageToFile
        public static bool SaveImageToFile(string filename, int width, int height, byte[] imageData)
        {
            // create the bitmap; it is disposed on the way out, also when a step throws
            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                // lock it
                BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                    ImageLockMode.WriteOnly, bitmap.PixelFormat);

                // copy it
                Marshal.Copy(imageData, 0, bitmapData.Scan0, imageData.Length);
                // The block copy above ignores bitmapData.Stride. So imageData must already match
                // how GDI+ stores 24-bit rows: blue, green, red per pixel, top row first, each row
                // padded to a multiple of four bytes (width 10 gives 30 pixel bytes plus 2
                // padding), and no longer than Stride × height. UnlockBits then commits the bytes
                // to the bitmap before Save.
                bitmap.UnlockBits(bitmapData);

                // save
                bitmap.Save(filename);

                // The bitmap cannot be null here, so a normal return is always true. Failures in
                // creating, copying or saving show up only as exceptions.
                return (bitmap != null);
            }
        }

        // Load option parameter from the .cfg file
        public static string LoadOpParameter(string section, string keyname)
        {           
            // Reads one key from OpticalMFP.cfg through the Windows profile API with "" as the
            // default, so an absent file, section or key returns "". The 1000-character buffer
            // holds at most 999 characters of value, and longer values are cut.
            string strFile = "";

            strFile = GetOptionFolder() + "\\OpticalMFP.cfg";
            StringBuilder str = new StringBuilder(1000);
            GetPrivateProfileString(section, keyname, "", str, 1000, strFile);

            return str.ToString();
        }

        // Save option parameter to the .cfg file
        public static void SaveOpParameter(string section, string keyname, string parameter)
        {
            string strFile = "";

            strFile = GetOptionFolder() + "\\OpticalMFP.cfg";
            // Writes the text exactly as given, so callers format numbers themselves, as
            // SaveCameraSettings does.
            WritePrivateProfileString(section, keyname, parameter, strFile);

        }

        // Load option camera settings from the .cfg file
        public static void LoadCameraSettings(ref CameraParameters camParam)
        {
            // ReadConfigParameter resets strValue to "" before each lookup, so no value carries
            // over from one key to the next. int.TryParse writes 0 to its out field when parsing
            // fails. So an absent or non-numeric key puts 0 into that camera field rather than
            // keeping its earlier value.
            string strFile = "";
            string strValue = "";

            strFile = GetOptionFolder() + "\\OpticalMFP.cfg";

            ReadConfigParameter(strFile, "Camera", "Exposure", ref strValue);
            int.TryParse(strValue, out camParam.Exposure);

            ReadConfigParameter(strFile, "Camera", "Brightness", ref strValue);
            int.TryParse(strValue, out camParam.Brightness);

            ReadConfigParameter(strFile, "Camera", "Contrast", ref strValue);
            int.TryParse(strValue, out camParam.Contrast);

            ReadConfigParameter(strFile, "Camera", "Gain", ref strValue);
            int.TryParse(strValue, out camParam.Gain);

            ReadConfigParameter(strFile, "Camera", "Gamma", ref strValue);
            int.TryParse(strValue, out camParam.Gamma);

            ReadConfigParameter(strFile, "Camera", "Red", ref strValue);
            int.TryParse(strValue, out camParam.Red);

            ReadConfigParameter(strFile, "Camera", "Green", ref strValue);
            int.TryParse(strValue, out camParam.Green);

            ReadConfigParameter(strFile, "Camera", "Blue", ref strValue);
            int.TryParse(strValue, out camParam.Blue);

        }

        // Save option camera settings to the .cfg file
        public static void SaveCameraSettings(CameraParameters camParam)
        {
            // "{0:D1}" writes the integer with at least one digit and no padding: 5 becomes "5"
            // and -12 becomes "-12". Each of the eight keys goes to the [Camera] section through
            // its own SaveOpParameter call.
            string strValue = "";

            strValue = string.Format("{0:D1}", camParam.Exposure);
            SaveOpParameter("Camera", "Exposure", strValue);

            strValue = string.Format("{0:D1}", camParam.Brightness);
            SaveOpParameter("Camera", "Brightness", strValue);

            strValue = string.Format("{0:D1}", camParam.Contrast);
            SaveOpParameter("Camera", "Contrast", strValue);

            strValue = string.Format("{0:D1}", camParam.Gain);
            SaveOpParameter("Camera", "Gain", strValue);

            strValue = string.Format("{0:D1}", camParam.Gamma);
            SaveOpParameter("Camera", "Gamma", strValue);

            strValue = string.Format("{0:D1}", camParam.Red);
            SaveOpParameter("Camera", "Red", strValue);

            strValue = string.Format("{0:D1}", camParam.Green);
            SaveOpParameter("Camera", "Green", strValue);

            strValue = string.Format("{0:D1}", camParam.Blue);
            SaveOpParameter("Camera", "Blue", strValue);

        }

        // Read OptionalConfiguration file
        public static void ReadConfigParameter(string file, string section, string parameter, ref string value)
        {
            // Line-based INI reader. Section and key names are compared in upper case, so their
            // case in the file does not matter, but the value keeps its own case.
            StreamReader srReader = null;
            string strInput = "";
            bool inSection = false;

            // The result is cleared first, so every early exit (no file, no section, no key)
            // leaves "".
            value = "";
            if (!File.Exists(file))
                return;

            // normalize criteria to all upper case
            section = section.ToUpper();
            parameter = parameter.ToUpper();
            // The reader is closed on both normal exits: at end of file and after the key is
            // found.
            srReader = File.OpenText(file);

            // search for the desired section
            while ( true )
            {
                // read the next line
                strInput = srReader.ReadLine();
                // Reaching the end means the key was not found inside the section, so value stays
                // "".
                if (strInput == null)
                {
                    srReader.Close();
                    return;
                }

                // A section header matches only at the very start of a line with no leading
                // spaces, and any later line starting with "[" ends the section. The key matches
                // as a prefix of the line, and the first matching line inside the section is
                // taken. A section header that occurs twice makes both copies searchable.
                if (strInput.ToUpper().StartsWith("[" + section + "]"))               // each section name starts with "["
                    inSection = true;
                else if (inSection && strInput.StartsWith("["))                         // the next line contains a "[", which means we are leaving the section we are interested in
                    inSection = false;
                else if (inSection && strInput.ToUpper().StartsWith(parameter))         // found what we are looking for
                    break;
            }

            // The text after the key is trimmed. If it starts with "=", the sign is dropped, the
            // rest is trimmed again and surrounding double quotes are removed: Exposure = "120"
            // gives 120. A line with no "=", such as Exposure 120, also gives 120, but any quotes
            // are then kept.
            value = strInput.Substring(parameter.Length).Trim();

            // strip equal sign
            if (value.StartsWith("="))
                value = value.Substring("=".Length).Trim().Trim('\"');

            srReader.Close();
        }


        // get debug mode from the .cfg file 
        public static bool GetDebugMode()
        {
            // Any non-zero integer in [General] Debug turns debug mode on: 1 or -1 give true,
            // while 0, an absent key or text such as yes give false.
            string strValue = "";
            int value = 0;

            G.ReadConfigParameter(G.GetOptionFolder() + "\\OpticalMFP.cfg", "General", "Debug", ref strValue);
            if ( strValue != "" )
                int.TryParse(strValue, out value);

            return value != 0;
        }

        // get camera type from the .cfg file 
        public static int GetCameraType()
        {
            // The value is compared exactly. The key lookup ignores case but the returned value
            // does not, so only upper-case UEYE or ECAM are recognised and anything else returns
            // 0.
            string strValue = "";
            int value = 0;

            G.ReadConfigParameter(G.GetOptionFolder() + "\\OpticalMFP.cfg", "Camera", "Type", ref strValue);
            if (strValue == "UEYE")
                value = UEYE;
            if (strValue == "ECAM")
                value = ECAM;

            return value;
        }

        /// <summary>
        /// Codes returned by GetCameraType; 0 stands for an absent or unrecognised type.
        /// </summary>
        public const int UEYE = 1;
        public const int ECAM = 2;

        // get camera resolution from the .cfg file 
        public static int GetCameraResolution()
        {
            // Returns the integer in [Camera] Resolution, or 0 when the key is absent or not a
            // whole number.
            string strValue = "";
            int value = 0;

            G.ReadConfigParameter(G.GetOptionFolder() + "\\OpticalMFP.cfg", "Camera", "Resolution", ref strValue);
            if (strValue != "")
                int.TryParse(strValue, out value);

            return value;
        }


        // Magnify Image; the resulting image is centered along X and Y on the center point of the source image
        public static void MagnifyImage(byte[] sourceBytes, int sourceWidth, int sourceHeight, int magPercent, ref byte[] destBytes, out int destWidth, out int destHeight)
        {
            // Compute destination size, width rounded down to an even number of pixels
            destWidth = (sourceWidth * 100 / magPercent / 2) * 2;
            // Crops the centre of a packed 24-bit image (three bytes per pixel, rows without
            // padding) to 100/magPercent of its size: 640 × 480 at 200 gives 320 × 240. magPercent
            // must be above 0. Values below 100 give a destination larger than the source and
            // negative offsets, which Array.Copy rejects.
            destHeight = sourceHeight * 100 / magPercent;

            // Compute offset of destination within source
            int sourceOffsetY = (sourceHeight - destHeight) / 2;
            // Unlike the Y offset, this one is counted in bytes: (640 − 320) × 3 / 2 = 480 bytes,
            // which is 160 pixels. Rounding the destination width to even keeps the difference
            // even when the source width is even, so the offset falls on a pixel boundary.
            int sourceOffsetX = (sourceWidth - destWidth) * 3 / 2;

            // Compute width of source and destination arrays in bytes
            int sourceWidthBytes = sourceWidth * 3;
            // In the 320-pixel example each destination row is 960 bytes, copied from a 1920-byte
            // source row. destBytes must not be null, and it is reallocated only when its length
            // differs from the needed size, so reusing one array for equal sizes avoids a new
            // allocation.
            int destWidthBytes = destWidth * 3;

            // size the destination array 
            if (destBytes.Length != destHeight * destWidthBytes)
                Array.Resize(ref destBytes, destHeight * destWidthBytes);

            // copy the source array into the destination array
            for (int destY = 0; destY < destHeight; destY++)
            {
                // copy a row at a time
                Array.Copy(sourceBytes, (sourceOffsetY + destY) * sourceWidthBytes + sourceOffsetX, destBytes, destY * destWidthBytes, destWidthBytes);
            }

        }

        // get qmap description
        public static void GetQmapDescriptions(string qmapFile, ref string[] channelDescriptions)
        {
            // The previous qmap for OPTION_ID is released before every load. The caller's array is
            // replaced only when at least 16 descriptions come back; otherwise its earlier
            // contents stay in place.
            string[] strDescriptions = null;

            GetMv().ReleaseQmap(OPTION_ID);
            GetMv().LoadQmapFile(OPTION_ID, qmapFile, out strDescriptions);
            if (strDescriptions != null && strDescriptions.Length >= 16)
                channelDescriptions = strDescriptions;
        }

        // get qmap data
        public static void GetQmapData(uint channelMask, ref double[] channelData)
        {
            // channelMask is passed through unchanged. The caller's array is replaced only by a
            // result of at least 16 values, so a null or shorter result leaves the previous data
            // in place.
            double[] pssData = null;

            GetMv().GetQmapData(OPTION_ID, channelMask, out pssData);
            if (pssData != null && pssData.Length >= 16)
                channelData = pssData;
        }

        // check if we are ready to redirect temperature
        public static bool RedirectTemperature(string capsule)
        {
            // Returns false for MPMS3 or any unknown type, since none of the checks below matches.
            // The type is fetched again for each check, and the constants differ, so at most one
            // routine runs.
            bool res = false;

            // MultiVuType: 1-PPMS 2-DYNACOOL 3-MPMS3 4-VERSALAB

            if (GetMvType() == PPMS)
                res = RedirectTemperaturePpms(capsule);

            if (GetMvType() == DYNACOOL)
                res = RedirectTemperatureDynacool(capsule);

            if (GetMvType() == VERSALAB)
                res = RedirectTemperatureVersalab(capsule);

            return res;
        }

        // Redirect temperature of PPMS
        public static bool RedirectTemperaturePpms(string capsule)
        {
            // With a capsule name, sends every line of the option folder's capsule .cfg to the
            // PPMS as a command. With an empty name, sends the fixed clear-table commands built
            // around _mapdatChannel. The result is true when the last command sent returned error
            // code 0.
            bool result;
            string strFile;
            StreamReader srReader = null;

            string strCommand = "";
            string strResponse = "";
            string strErrorText = "";
            int errorCode = 0;

            if (capsule != "")
            {
                // normalize file name
                strFile = GetOptionFolder() + "\\" + capsule + ".cfg";

                // Confirm the "temperature_table" file exists. If it does not, this function fails. It will contain      ex. "TABLE 27 0 0 #0 0,0,200,200,400,400;" 
                // and there may be other configuration commands that require specific exisiting files
                if (!File.Exists(strFile))
                    return false;

                // Lines are sent in file order until one fails or the file ends, and blank lines
                // are sent too. An empty file sends nothing and counts as success, because
                // errorCode starts at 0.
                srReader = File.OpenText(strFile);

                // The file is closed in finally, also when a line or a send throws.
                try
                {
                    do
                    {
                        // load each line the file and execute the command 
                        strCommand = srReader.ReadLine();
                        if (strCommand == null)
                            break;

                        // The channel is taken as exactly two characters after "MAPDAT ", so it
                        // needs two digits: MAPDAT 27 1; stores 27, but MAPDAT 5; parses "5;",
                        // fails and stores 0. A line shorter than nine characters makes Substring
                        // throw, and the finally block still closes the file. The line is parsed
                        // before it is sent, so the channel changes even if the command then
                        // fails.
                        if (strCommand.ToUpper().StartsWith("MAPDAT "))
                            int.TryParse(strCommand.Substring("MAPDAT ".Length, 2), out _mapdatChannel);

                        errorCode = G.GetPpms().SendCommand(strCommand, out strResponse, out strErrorText);
               
                    } while (errorCode == 0);

                    // Only the command that stopped the loop is shown; its non-zero code then
                    // makes the method return false.
                    if (errorCode != 0)
                        System.Windows.MessageBox.Show("Command: " + strCommand + "\nError Code: " + errorCode.ToString() + "\n" + strErrorText, "GetPpms()-6000 Command Error");
                }
                finally
                {
                    srReader.Close();
                }
            }

            // clear table
            else
            {
                // Clear path. Six commands are sent in turn, and each failure gets its own message
                // box.
                strCommand = "$ALT_TEMP 0;";
                errorCode = G.GetPpms().SendCommand(strCommand, out strResponse, out strErrorText);
                if (errorCode != 0)
                    System.Windows.MessageBox.Show("Command: " + strCommand + "\nError Code: " + errorCode.ToString() + "\n" + strErrorText, "GetPpms()-6000 Command Error");

                // user cfg may not defined until the capsule gets identified, so we can't handle the error
                if (errorCode == 28) //undefined cfg file
                    return false;

                // Reached once the first command succeeded or failed with a code other than 28.
                // From here every remaining command runs whatever the result of the one before.
                strCommand = "USERTEMP 0;";
                errorCode = G.GetPpms().SendCommand(strCommand, out strResponse, out strErrorText);
                if (errorCode != 0)
                    System.Windows.MessageBox.Show("Command: " + strCommand + "\nError Code: " + errorCode.ToString() + "\n" + strErrorText, "GetPpms()-6000 Command Error");

                // These commands use whatever channel the last capsule file set, or 27 if none
                // did: with 27 this sends TBLMODE 27 0; and then TABLE 27 0 0 #0
                // 0,0,200,200,400,400;.
                strCommand = "TBLMODE " + String.Format("{0:D1}", _mapdatChannel) + " 0;";
                errorCode = G.GetPpms().SendCommand(strCommand, out strResponse, out strErrorText);
                if (errorCode != 0)
                    System.Windows.MessageBox.Show("Command: " + strCommand + "\nError Code: " + errorCode.ToString() + "\n" + strErrorText, "GetPpms()-6000 Command Error");

                strCommand = "TABLE " + String.Format("{0:D1}", _mapdatChannel) + " 0 0 #0 0,0,200,200,400,400;";
                errorCode = G.GetPpms().SendCommand(strCommand, out strResponse, out strErrorText);
                if (errorCode != 0)
                    System.Windows.MessageBox.Show("Command: " + strCommand + "\nError Code: " + errorCode.ToString() + "\n" + strErrorText, "GetPpms()-6000 Command Error");

                strCommand = "MAP_ID " + String.Format("{0:D1}", _mapdatChannel) + " \"\";";
                errorCode = G.GetPpms().SendCommand(strCommand, out strResponse, out strErrorText);
                if (errorCode != 0)
                    System.Windows.MessageBox.Show("Command: " + strCommand + "\nError Code: " + errorCode.ToString() + "\n" + strErrorText, "GetPpms()-6000 Command Error");

                strCommand = "MAPDAT " + String.Format("{0:D1}", _mapdatChannel) + " 0;";                       // 27:CH28[29]
                errorCode = G.GetPpms().SendCommand(strCommand, out strResponse, out strErrorText);
                if (errorCode != 0)
                    System.Windows.MessageBox.Show("Command: " + strCommand + "\nError Code: " + errorCode.ToString() + "\n" + strErrorText, "GetPpms()-6000 Command Error");
            }

            // Only the last command sent decides the result, so on the clear path an earlier
            // failure still yields true if the final MAPDAT command succeeds.
            result = (errorCode == 0);

            return result;
        }




        // Reditect temperature of DYNACOOL
        public static bool RedirectTemperatureDynacool(string capsule)
        {
            // Start order: bridge setup, BRT temperature redirect, field PDO, then registration of
            // the MultiVu redirect. Each failure is shown to the user and the remaining steps
            // still run.
            if (capsule != "")                   // when we want to switch the temperature control from DYNACOOL temperature controller to thermometer on PCB
            {
                // The six bridge arguments are fixed; the stop path sends the same first argument
                // followed by zeros.
                if (!G.GetBRT().WriteBridgeConfig(4, 1000, 100, 1, 0, 10))            // measured resistance 853 Ohm
                    MessageBox.Show("GetBRT().WriteBridgeConfig() failed.");
                
                // redirect temperature control of the system to the thermometer we put in the spacer. Default temperature controller device for Dynacool is C0030
                if (!G.GetBRT().RedirectTemperature(capsule))
                    MessageBox.Show("GetBRT().RedirectTemperature() failed.");

                //Turns Field PDO command on to monitor PDO4 and check for a the field to be ramping, at target or done with the ramp. The value of the field will be on PDO3.
                if (!G.GetBRT().SetFieldPDO(true))
                    MessageBox.Show("GetBRT().SetFieldPDO() failed.");

                // MultiVuAddress:0; TemperatureAddress:1173(0x495)[F8]; FieldAddress:1173(0x495)[F8]; StatusBits:2[Temp Stable] 
                G.GetMv().RegisterRedirectEx(G.GetOptionHandle(), 0, 1173, 1173, 2);             

            }

            else                  // when the experiment is finished, redirect temperature control back to the DYNACOOL temperature controller
            {
                // The stop path runs in reverse of the start order: the MultiVu redirect is
                // dropped first, then field PDO, the BRT redirect (empty name) and the bridge
                // settings. The results of UnregisterRedirect and RegisterRedirectEx are not
                // checked.
                G.GetMv().UnregisterRedirect(G.GetOptionHandle(), 0);

                if (!G.GetBRT().SetFieldPDO(false))
                    MessageBox.Show("GetBRT().SetFieldPDO() failed.");
 
                
                if (!G.GetBRT().RedirectTemperature(""))
                    MessageBox.Show("GetBRT().RedirectTemperature() failed.");
                
                //DRVout, DrvOut, Monitor Out, Filter, Tset, Pset
                if (!G.GetBRT().WriteBridgeConfig(4, 0, 0, 0, 0, 0))
                    MessageBox.Show("GetBRT().WriteBridgeConfig() failed.");
            }

            // Always true, so RedirectTemperature cannot report a Dynacool failure through its
            // result; failures appear only in the message boxes.
            return true;
 
        }

        // Redirect temperature of Versalab
        //
        // Problem statement :: When PC have multiple thread(s) and each thread wakes up randomly it cannot guarantee constant time interval controller command execution 
        //                      This is the reason that we use external storage device (recorder) which will read actual temperature at a constant interval as it is driven by internal timer rather by PC
        public static bool RedirectTemperatureVersalab(string capsule)
        { 
            // Start order: bridge, BRT redirect, field PDO and the Versalab redirect are switched
            // on first, each failure shown and the next step still run, before any PID set is read
            // or sent.
            if (capsule != "")
            {
                if (!G.GetBRT().WriteBridgeConfig(4, 1000, 100, 1, 0, 10))             // measured resistance 982.8 Ohm
                    MessageBox.Show("GetBRT().WriteBridgeConfig() failed.");
                
                if (!G.GetBRT().RedirectTemperature(capsule))
                    MessageBox.Show("GetBRT().RedirectTemperature() failed.");

                if (!G.GetBRT().SetFieldPDO(true))
                    MessageBox.Show("GetBRT().SetFieldPDO() failed.");

                if (!G.GetVL().RedirectTemperature(true))
                    MessageBox.Show("GetVL().RedirectTemperature() failed.");
                // The sets must be filled before UpdateVersalabPID sends its first pair. The 0
                // passed next is ignored, because a starting call reads the temperature from
                // MultiVu instead.
                ReadVersalabPIDParameters();
                if (!UpdateVersalabPID( 0, true))
                    MessageBox.Show("UpdateVersalabPID() failed.");

				// The current over-temperature limit is saved into _vlMaxOverTemp before it is
				// raised to 410, so the stop path can put it back.
				G.GetVL().GetVLMaxOverTemp( ref _vlMaxOverTemp);       // hard coded.
				G.GetVL().SetVLMaxOverTemp( 410);                   // hard coded, restriction removed.   

				// max and min parameter have to be modified before we start an experiment otherwise temper might not change(not sure at least in 3.3v firmware)
            	G.GetMv().GetTempLimits( ref _vlMinTemp, ref _vlMaxTemp, ref _vlMinRate, ref _vlMaxRate);
            	// The MultiVu limits just read are kept in the four _vl fields. The controller's
            	// internal maximum is then set to 405, and the option limits are registered with
            	// mode 2 and the unchanged values; the stop path sends the saved values back with
            	// mode 0.
            	G.GetVL().SetVLInternalMaxTempLimit( 405);             
				G.GetMv().SetOptionTempLimits( 2, _vlMinTemp, _vlMaxTemp, _vlMinRate, _vlMaxRate);    // set the Min and Max temperature limits
            }

            else
            {
                // Stop order: the PID redirect is cleared and the Versalab redirect switched off
                // first, then PDO, the BRT redirect and the bridge, the reverse of the start
                // order.
                if (!G.GetVL().ClearRedirectPID())
                    MessageBox.Show("GetVL().ClearRedirectPID() failed.");
                if (!G.GetVL().RedirectTemperature( false))
                    MessageBox.Show("GetVL().RedirectTemperature() failed.");

                if (!G.GetBRT().SetFieldPDO(false))
                    MessageBox.Show("GetBRT().SetFieldPDO() failed.");

                if (!G.GetBRT().RedirectTemperature(""))            // "" means redirect clear
                    MessageBox.Show("GetBRT().RedirectTemperature() failed.");

                if (!G.GetBRT().WriteBridgeConfig(4, 0, 0, 0, 0, 0))
                    MessageBox.Show("GetBRT().WriteBridgeConfig() failed.");

                // max and min temperature parameter need to be reset to the defualt values
                G.GetVL().SetVLInternalMaxTempLimit(_vlMaxTemp);
                // Restores what the start path saved; if the start path never ran, the field
                // initialisers are sent instead.
                G.GetMv().SetOptionTempLimits(0, _vlMinTemp, _vlMaxTemp, _vlMinRate, _vlMaxRate);   // set the Min and Max temperature limits
                G.GetVL().SetVLMaxOverTemp(_vlMaxOverTemp);
            }

            // Always true, as in the Dynacool routine; failures appear only as message boxes.
            return true;

        }

        // update versalab PID
        public static bool UpdateVersalabPID(double temperature, bool starting)
        {
		// Sends the PID pair for the current range when a new setpoint falls into a different
		// range, and the approach-mode bank when the mode changes. With starting set, the
		// temperature argument is replaced by a fresh reading and the tracked state is reset, so a
		// first call with a positive setpoint always sends a pair.
		double setpoint = -1.0;
		double temperatureRate = 0.0;
		int temperatureApproachMode = 0;
		int temperatureStatus = 0;
		bool success = true;
		//Initialise the global vars
		if (starting){
			//New scan so read the temperature
			G.GetMv().GetTemperature(ref temperature, ref temperatureStatus);
			//Initialise to catch first step
			_lastSetpoint=0.0;
			_temperatureRange=0;
			_lastApproachMode=-1;
		}
		// Get setpoint the current approach mode
		G.GetMv().GetTemperatureSetpoint(ref setpoint, ref temperatureRate, ref temperatureApproachMode);
		// A negative setpoint or temperature ends the call with success. It also leaves
		// _lastSetpoint and _lastApproachMode unchanged, so the next valid reading is still
		// compared with the earlier values.
		if (setpoint < 0.0 || temperature < 0.0)
			return true;

		// When temperate ranges change, download the corresponding PID set.
		if (setpoint!=_lastSetpoint){
			// Example: at temperature 300 a new setpoint of 100 means cooling, and 100 ≤ 200 gives
			// COOL_DOWN_LO, so that pair is sent. A later setpoint of 150 at temperature 100 gives
			// WARM_UP_LO and the warm-up pair. A further setpoint of 180 while still below it
			// stays WARM_UP_LO, so nothing is sent. A setpoint equal to the temperature counts as
			// cooling.
			if (setpoint>temperature)	{
				//warming up
				if (setpoint>200){
					if (_temperatureRange !=WARM_UP_HI){
						success= G.GetVL().SetRedirectPID(_pidFastSettleWarmUpHi, _pidNoOvershootWarmUpHi);
					}
					_temperatureRange=WARM_UP_HI;
				}
				else{
					if (_temperatureRange !=WARM_UP_LO){
						success= G.GetVL().SetRedirectPID(_pidFastSettleWarmUpLo, _pidNoOvershootWarmUpLo);
					}
					_temperatureRange=WARM_UP_LO;
				}
			}
			else{
				//cooling down
				if (setpoint>200){
					if (_temperatureRange !=COOL_DOWN_HI){
						success= G.GetVL().SetRedirectPID(_pidFastSettleCoolDownHi, _pidNoOvershootCoolDownHi);
					}
					_temperatureRange=COOL_DOWN_HI;
				}
				else{
					if (_temperatureRange !=COOL_DOWN_LO){
						success= G.GetVL().SetRedirectPID(_pidFastSettleCoolDownLo, _pidNoOvershootCoolDownLo);
					}
					_temperatureRange=COOL_DOWN_LO;
				}
			}
		}
		// The result of SetApproachModeBank is not checked, so success reflects only the PID
		// download.
		if(temperatureApproachMode!=_lastApproachMode){
			G.GetVL().SetApproachModeBank(temperatureApproachMode);
		}
		// Stored even when no pair was sent, so the range is looked at again only on the next
		// setpoint change.
		_lastSetpoint=setpoint;
		_lastApproachMode=temperatureApproachMode;
		// False only when this call sent a PID pair and SetRedirectPID returned false.
		return success;

		}

        // read PID Versalab PID parameter
        public static bool ReadVersalabPIDParameters()
        {
            // Builds the eight PID sets in two steps: built-in defaults first, then any values
            // found in OPVersalab.cfg in the option folder. Each range section supplies NearKp,
            // NearTi and NearTd to both sets of that range. [FSETTLE_PID] supplies the other
            // thirteen values to all four fast-settle sets, and [NOOSHOOT_PID] supplies them to
            // all four no-overshoot sets. Returns true in every case.
            string strFile;
            string strValue = "";

            // normalize file name
            strFile = GetOptionFolder() + "\\OPVersalab.cfg";

            // LoadFastSetFlash cfg file to setup fastsettle pid arrays
            _pidFastSettleCoolDownHi.NearKp = 2.0F;
            // The defaults differ between ranges only in NearTi (300 when cooling, 100 when
            // warming) and NearTd (200 cool-down high, 0 cool-down low, 500 for both warm-up
            // ranges). Every other value is the same in all eight sets.
            _pidFastSettleCoolDownHi.NearTi = 300.0F;
            _pidFastSettleCoolDownHi.NearTd = 200.0F;
            _pidFastSettleCoolDownHi.MaxOut = 40.0F;
            _pidFastSettleCoolDownHi.MinOut = -20.0F;
            _pidFastSettleCoolDownHi.MinRate = 5.0F;
            _pidFastSettleCoolDownHi.RampKp = 25.0F;   
            _pidFastSettleCoolDownHi.RampTi = 0.0F;
            _pidFastSettleCoolDownHi.RampTd = 0.0F;
            _pidFastSettleCoolDownHi.MaxIE = 800.0F;
            _pidFastSettleCoolDownHi.BrkTime = 25.0F;
            _pidFastSettleCoolDownHi.BrkRate = 1.0F;
            _pidFastSettleCoolDownHi.RampAcc = 30.0F;
            _pidFastSettleCoolDownHi.TempBW = 4.0F;
            _pidFastSettleCoolDownHi.MinTempE = 25.0F;
            _pidFastSettleCoolDownHi.InitIE = 0.0F;

            // Same as the high cool-down defaults except NearTd, which is 0.
            _pidFastSettleCoolDownLo.NearKp = 2.0F;
            _pidFastSettleCoolDownLo.NearTi = 300.0F;
            _pidFastSettleCoolDownLo.NearTd = 0.0F;
            _pidFastSettleCoolDownLo.MaxOut = 40.0F;
            _pidFastSettleCoolDownLo.MinOut = -20.0F;
            _pidFastSettleCoolDownLo.MinRate = 5.0F;
            _pidFastSettleCoolDownLo.RampKp = 25.0F;   
            _pidFastSettleCoolDownLo.RampTi = 0.0F;
            _pidFastSettleCoolDownLo.RampTd = 0.0F;
            _pidFastSettleCoolDownLo.MaxIE = 800.0F;
            _pidFastSettleCoolDownLo.BrkTime = 25.0F;
            _pidFastSettleCoolDownLo.BrkRate = 1.0F;
            _pidFastSettleCoolDownLo.RampAcc = 30.0F;
            _pidFastSettleCoolDownLo.TempBW = 4.0F;
            _pidFastSettleCoolDownLo.MinTempE = 25.0F;
            _pidFastSettleCoolDownLo.InitIE = 0.0F;

            // Both warm-up ranges use NearTi 100 and NearTd 500.
            _pidFastSettleWarmUpHi.NearKp = 2.0F;
            _pidFastSettleWarmUpHi.NearTi = 100.0F;
            _pidFastSettleWarmUpHi.NearTd = 500.0F;
            _pidFastSettleWarmUpHi.MaxOut = 40.0F;
            _pidFastSettleWarmUpHi.MinOut = -20.0F;
            _pidFastSettleWarmUpHi.MinRate = 5.0F;
            _pidFastSettleWarmUpHi.RampKp = 25.0F;   
            _pidFastSettleWarmUpHi.RampTi = 0.0F;
            _pidFastSettleWarmUpHi.RampTd = 0.0F;
            _pidFastSettleWarmUpHi.MaxIE = 800.0F;
            _pidFastSettleWarmUpHi.BrkTime = 25.0F;
            _pidFastSettleWarmUpHi.BrkRate = 1.0F;
            _pidFastSettleWarmUpHi.RampAcc = 30.0F;
            _pidFastSettleWarmUpHi.TempBW = 4.0F;
            _pidFastSettleWarmUpHi.MinTempE = 25.0F;
            _pidFastSettleWarmUpHi.InitIE = 0.0F;

            _pidFastSettleWarmUpLo.NearKp = 2.0F;
            _pidFastSettleWarmUpLo.NearTi = 100.0F;
            _pidFastSettleWarmUpLo.NearTd = 500.0F;
            _pidFastSettleWarmUpLo.MaxOut = 40.0F;
            _pidFastSettleWarmUpLo.MinOut = -20.0F;
            _pidFastSettleWarmUpLo.MinRate = 5.0F;
            _pidFastSettleWarmUpLo.RampKp = 25.0F;   
            _pidFastSettleWarmUpLo.RampTi = 0.0F;
            _pidFastSettleWarmUpLo.RampTd = 0.0F;
            _pidFastSettleWarmUpLo.MaxIE = 800.0F;
            _pidFastSettleWarmUpLo.BrkTime = 25.0F;
            _pidFastSettleWarmUpLo.BrkRate = 1.0F;
            _pidFastSettleWarmUpLo.RampAcc = 30.0F;
            _pidFastSettleWarmUpLo.TempBW = 4.0F;
            _pidFastSettleWarmUpLo.MinTempE = 25.0F;
            _pidFastSettleWarmUpLo.InitIE = 0.0F;

            // LoadNoShootFlash cfg file to setup noshoot pid arrays
            _pidNoOvershootCoolDownHi.NearKp = 2.0F;
            // No-overshoot defaults repeat the fast-settle ones range by range, so only the file
            // can make the two families differ.
            _pidNoOvershootCoolDownHi.NearTi = 300.0F;
            _pidNoOvershootCoolDownHi.NearTd = 200.0F;
            _pidNoOvershootCoolDownHi.MaxOut = 40.0F;
            _pidNoOvershootCoolDownHi.MinOut = -20.0F;
            _pidNoOvershootCoolDownHi.MinRate = 5.0F;
            _pidNoOvershootCoolDownHi.RampKp = 25.0F;   
            _pidNoOvershootCoolDownHi.RampTi = 0.0F;
            _pidNoOvershootCoolDownHi.RampTd = 0.0F;
            _pidNoOvershootCoolDownHi.MaxIE = 800.0F;
            _pidNoOvershootCoolDownHi.BrkTime = 25.0F;
            _pidNoOvershootCoolDownHi.BrkRate = 1.0F;
            _pidNoOvershootCoolDownHi.RampAcc = 30.0F;
            _pidNoOvershootCoolDownHi.TempBW = 4.0F;
            _pidNoOvershootCoolDownHi.MinTempE = 25.0F;
            _pidNoOvershootCoolDownHi.InitIE = 0.0F;

            _pidNoOvershootCoolDownLo.NearKp = 2.0F;
            _pidNoOvershootCoolDownLo.NearTi = 300.0F;
            _pidNoOvershootCoolDownLo.NearTd = 0.0F;
            _pidNoOvershootCoolDownLo.MaxOut = 40.0F;
            _pidNoOvershootCoolDownLo.MinOut = -20.0F;
            _pidNoOvershootCoolDownLo.MinRate = 5.0F;
            _pidNoOvershootCoolDownLo.RampKp = 25.0F;   
            _pidNoOvershootCoolDownLo.RampTi = 0.0F;
            _pidNoOvershootCoolDownLo.RampTd = 0.0F;
            _pidNoOvershootCoolDownLo.MaxIE = 800.0F;
            _pidNoOvershootCoolDownLo.BrkTime = 25.0F;
            _pidNoOvershootCoolDownLo.BrkRate = 1.0F;
            _pidNoOvershootCoolDownLo.RampAcc = 30.0F;
            _pidNoOvershootCoolDownLo.TempBW = 4.0F;
            _pidNoOvershootCoolDownLo.MinTempE = 25.0F;
            _pidNoOvershootCoolDownLo.InitIE = 0.0F;

            _pidNoOvershootWarmUpHi.NearKp = 2.0F;
            _pidNoOvershootWarmUpHi.NearTi = 100.0F;
            _pidNoOvershootWarmUpHi.NearTd = 500.0F;
            _pidNoOvershootWarmUpHi.MaxOut = 40.0F;
            _pidNoOvershootWarmUpHi.MinOut = -20.0F;
            _pidNoOvershootWarmUpHi.MinRate = 5.0F;
            _pidNoOvershootWarmUpHi.RampKp = 25.0F;   
            _pidNoOvershootWarmUpHi.RampTi = 0.0F;
            _pidNoOvershootWarmUpHi.RampTd = 0.0F;
            _pidNoOvershootWarmUpHi.MaxIE = 800.0F;
            _pidNoOvershootWarmUpHi.BrkTime = 25.0F;
            _pidNoOvershootWarmUpHi.BrkRate = 1.0F;
            _pidNoOvershootWarmUpHi.RampAcc = 30.0F;
            _pidNoOvershootWarmUpHi.TempBW = 4.0F;
            _pidNoOvershootWarmUpHi.MinTempE = 25.0F;
            _pidNoOvershootWarmUpHi.InitIE = 0.0F;

            _pidNoOvershootWarmUpLo.NearKp = 2.0F;
            _pidNoOvershootWarmUpLo.NearTi = 100.0F;
            _pidNoOvershootWarmUpLo.NearTd = 500.0F;
            _pidNoOvershootWarmUpLo.MaxOut = 40.0F;
            _pidNoOvershootWarmUpLo.MinOut = -20.0F;
            _pidNoOvershootWarmUpLo.MinRate = 5.0F;
            _pidNoOvershootWarmUpLo.RampKp = 25.0F;   
            _pidNoOvershootWarmUpLo.RampTi = 0.0F;
            _pidNoOvershootWarmUpLo.RampTd = 0.0F;
            _pidNoOvershootWarmUpLo.MaxIE = 800.0F;
            _pidNoOvershootWarmUpLo.BrkTime = 25.0F;
            _pidNoOvershootWarmUpLo.BrkRate = 1.0F;
            _pidNoOvershootWarmUpLo.RampAcc = 30.0F;
            _pidNoOvershootWarmUpLo.TempBW = 4.0F;
            _pidNoOvershootWarmUpLo.MinTempE = 25.0F;
            _pidNoOvershootWarmUpLo.InitIE = 0.0F;



            // PpmsLoadFastSetFlash
            ReadConfigParameter(strFile, "COOL_DOWN_HI_RANGE", "NearKp", ref strValue);
            // Each lookup is its own ReadConfigParameter call, which reopens and rescans the file,
            // so a full load reads it 128 times; if the file does not exist, every default stays.
            // An absent key keeps its default. A key that is present but not a number sets the
            // field to 0, because Single.TryParse writes 0 on failure. Parsing follows the current
            // culture, so the decimal separator in the file must match it.
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownHi.NearKp);
            ReadConfigParameter(strFile, "COOL_DOWN_HI_RANGE", "NearTi", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownHi.NearTi);
            ReadConfigParameter(strFile, "COOL_DOWN_HI_RANGE", "NearTd", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownHi.NearTd);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MaxOut", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownHi.MaxOut);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MinOut", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownHi.MinOut);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MinRate", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownHi.MinRate);
            ReadConfigParameter(strFile, "FSETTLE_PID", "RampKp", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownHi.RampKp);
            ReadConfigParameter(strFile, "FSETTLE_PID", "RampTi", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownHi.RampTi);
            ReadConfigParameter(strFile, "FSETTLE_PID", "RampTd", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownHi.RampTd);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MaxIE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownHi.MaxIE);
            ReadConfigParameter(strFile, "FSETTLE_PID", "BrkTime", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownHi.BrkTime);
            ReadConfigParameter(strFile, "FSETTLE_PID", "BrkRate", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownHi.BrkRate);
            ReadConfigParameter(strFile, "FSETTLE_PID", "RampAcc", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownHi.RampAcc);
            ReadConfigParameter(strFile, "FSETTLE_PID", "TempBW", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownHi.TempBW);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MinTempE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownHi.MinTempE);
            ReadConfigParameter(strFile, "FSETTLE_PID", "InitIE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownHi.InitIE);

            ReadConfigParameter(strFile, "COOL_DOWN_LO_RANGE", "NearKp", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownLo.NearKp);
            ReadConfigParameter(strFile, "COOL_DOWN_LO_RANGE", "NearTi", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownLo.NearTi);
            ReadConfigParameter(strFile, "COOL_DOWN_LO_RANGE", "NearTd", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownLo.NearTd);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MaxOut", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownLo.MaxOut);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MinOut", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownLo.MinOut);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MinRate", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownLo.MinRate);
            ReadConfigParameter(strFile, "FSETTLE_PID", "RampKp", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownLo.RampKp);
            ReadConfigParameter(strFile, "FSETTLE_PID", "RampTi", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownLo.RampTi);
            ReadConfigParameter(strFile, "FSETTLE_PID", "RampTd", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownLo.RampTd);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MaxIE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownLo.MaxIE);
            ReadConfigParameter(strFile, "FSETTLE_PID", "BrkTime", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownLo.BrkTime);
            ReadConfigParameter(strFile, "FSETTLE_PID", "BrkRate", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownLo.BrkRate);
            ReadConfigParameter(strFile, "FSETTLE_PID", "RampAcc", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownLo.RampAcc);
            ReadConfigParameter(strFile, "FSETTLE_PID", "TempBW", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownLo.TempBW);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MinTempE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownLo.MinTempE);
            ReadConfigParameter(strFile, "FSETTLE_PID", "InitIE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleCoolDownLo.InitIE);

            ReadConfigParameter(strFile, "WARM_UP_HI_RANGE", "NearKp", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpHi.NearKp);
            // Written WARM_UP_Hi_RANGE here; it finds the same [WARM_UP_HI_RANGE] section, because
            // ReadConfigParameter compares section names in upper case.
            ReadConfigParameter(strFile, "WARM_UP_Hi_RANGE", "NearTi", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpHi.NearTi);
            ReadConfigParameter(strFile, "WARM_UP_Hi_RANGE", "NearTd", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpHi.NearTd);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MaxOut", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpHi.MaxOut);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MinOut", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpHi.MinOut);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MinRate", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpHi.MinRate);
            ReadConfigParameter(strFile, "FSETTLE_PID", "RampKp", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpHi.RampKp);
            ReadConfigParameter(strFile, "FSETTLE_PID", "RampTi", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpHi.RampTi);
            ReadConfigParameter(strFile, "FSETTLE_PID", "RampTd", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpHi.RampTd);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MaxIE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpHi.MaxIE);
            ReadConfigParameter(strFile, "FSETTLE_PID", "BrkTime", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpHi.BrkTime);
            ReadConfigParameter(strFile, "FSETTLE_PID", "BrkRate", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpHi.BrkRate);
            ReadConfigParameter(strFile, "FSETTLE_PID", "RampAcc", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpHi.RampAcc);
            ReadConfigParameter(strFile, "FSETTLE_PID", "TempBW", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpHi.TempBW);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MinTempE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpHi.MinTempE);
            ReadConfigParameter(strFile, "FSETTLE_PID", "InitIE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpHi.InitIE);

            ReadConfigParameter(strFile, "WARM_UP_LO_RANGE", "NearKp", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpLo.NearKp);
            ReadConfigParameter(strFile, "WARM_UP_LO_RANGE", "NearTi", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpLo.NearTi);
            ReadConfigParameter(strFile, "WARM_UP_LO_RANGE", "NearTd", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpLo.NearTd);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MaxOut", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpLo.MaxOut);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MinOut", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpLo.MinOut);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MinRate", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpLo.MinRate);
            ReadConfigParameter(strFile, "FSETTLE_PID", "RampKp", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpLo.RampKp);
            ReadConfigParameter(strFile, "FSETTLE_PID", "RampTi", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpLo.RampTi);
            ReadConfigParameter(strFile, "FSETTLE_PID", "RampTd", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpLo.RampTd);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MaxIE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpLo.MaxIE);
            ReadConfigParameter(strFile, "FSETTLE_PID", "BrkTime", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpLo.BrkTime);
            ReadConfigParameter(strFile, "FSETTLE_PID", "BrkRate", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpLo.BrkRate);
            ReadConfigParameter(strFile, "FSETTLE_PID", "RampAcc", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpLo.RampAcc);
            ReadConfigParameter(strFile, "FSETTLE_PID", "TempBW", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpLo.TempBW);
            ReadConfigParameter(strFile, "FSETTLE_PID", "MinTempE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpLo.MinTempE);
            ReadConfigParameter(strFile, "FSETTLE_PID", "InitIE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidFastSettleWarmUpLo.InitIE);

            // PpmsLoadNoOvershotFlash
            ReadConfigParameter(strFile, "COOL_DOWN_HI_RANGE", "NearKp", ref strValue);
            // The no-overshoot sets read the range sections again, so both sets of one range
            // always end up with the same NearKp, NearTi and NearTd; only the section for the
            // other thirteen values differs.
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownHi.NearKp);
            ReadConfigParameter(strFile, "COOL_DOWN_HI_RANGE", "NearTi", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownHi.NearTi);
            ReadConfigParameter(strFile, "COOL_DOWN_HI_RANGE", "NearTd", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownHi.NearTd);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MaxOut", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownHi.MaxOut);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MinOut", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownHi.MinOut);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MinRate", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownHi.MinRate);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "RampKp", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownHi.RampKp);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "RampTi", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownHi.RampTi);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "RampTd", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownHi.RampTd);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MaxIE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownHi.MaxIE);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "BrkTime", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownHi.BrkTime);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "BrkRate", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownHi.BrkRate);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "RampAcc", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownHi.RampAcc);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "TempBW", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownHi.TempBW);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MinTempE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownHi.MinTempE);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "InitIE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownHi.InitIE);

            ReadConfigParameter(strFile, "COOL_DOWN_LO_RANGE", "NearKp", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownLo.NearKp);
            ReadConfigParameter(strFile, "COOL_DOWN_LO_RANGE", "NearTi", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownLo.NearTi);
            ReadConfigParameter(strFile, "COOL_DOWN_LO_RANGE", "NearTd", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownLo.NearTd);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MaxOut", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownLo.MaxOut);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MinOut", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownLo.MinOut);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MinRate", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownLo.MinRate);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "RampKp", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownLo.RampKp);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "RampTi", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownLo.RampTi);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "RampTd", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownLo.RampTd);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MaxIE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownLo.MaxIE);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "BrkTime", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownLo.BrkTime);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "BrkRate", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownLo.BrkRate);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "RampAcc", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownLo.RampAcc);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "TempBW", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownLo.TempBW);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MinTempE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownLo.MinTempE);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "InitIE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootCoolDownLo.InitIE);

            ReadConfigParameter(strFile, "WARM_UP_HI_RANGE", "NearKp", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpHi.NearKp);
            ReadConfigParameter(strFile, "WARM_UP_HI_RANGE", "NearTi", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpHi.NearTi);
            ReadConfigParameter(strFile, "WARM_UP_HI_RANGE", "NearTd", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpHi.NearTd);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MaxOut", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpHi.MaxOut);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MinOut", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpHi.MinOut);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MinRate", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpHi.MinRate);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "RampKp", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpHi.RampKp);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "RampTi", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpHi.RampTi);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "RampTd", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpHi.RampTd);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MaxIE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpHi.MaxIE);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "BrkTime", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpHi.BrkTime);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "BrkRate", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpHi.BrkRate);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "RampAcc", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpHi.RampAcc);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "TempBW", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpHi.TempBW);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MinTempE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpHi.MinTempE);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "InitIE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpHi.InitIE);

            ReadConfigParameter(strFile, "WARM_UP_LO_RANGE", "NearKp", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpLo.NearKp);
            ReadConfigParameter(strFile, "WARM_UP_LO_RANGE", "NearTi", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpLo.NearTi);
            ReadConfigParameter(strFile, "WARM_UP_LO_RANGE", "NearTd", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpLo.NearTd);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MaxOut", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpLo.MaxOut);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MinOut", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpLo.MinOut);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MinRate", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpLo.MinRate);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "RampKp", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpLo.RampKp);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "RampTi", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpLo.RampTi);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "RampTd", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpLo.RampTd);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MaxIE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpLo.MaxIE);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "BrkTime", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpLo.BrkTime);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "BrkRate", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpLo.BrkRate);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "RampAcc", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpLo.RampAcc);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "TempBW", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpLo.TempBW);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "MinTempE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpLo.MinTempE);
            ReadConfigParameter(strFile, "NOOSHOOT_PID", "InitIE", ref strValue);
            if (strValue != "")
                Single.TryParse(strValue, out _pidNoOvershootWarmUpLo.InitIE);
            
            // No value is range-checked and no error is reported.
            return true;
        }
        
        // read redirected temperature
        public static bool ReadRedirectedTemperature(out double temperature)
        {
            // Returns false with temperature 0 for MPMS3 or any unknown type, since neither branch
            // below runs.
            bool res = false;
            temperature = 0;

            // MultiVuType: 1-PPMS 2-DYNACOOL 3-MPMS3 4-VERSALAB

            // on Dynacool
            // PDO Channel 6://Device number 1, Parameter number 43, Current temperature (of selected device number) [ decikelvin ] LSB = 0.001 K
            // on Versalab
            //PDO Channel 4://Device number 1, Parameter number 1003, Sample temperature [ K ] LSB = 0.010 K

            if (GetMvType() == DYNACOOL || GetMvType() == VERSALAB)
            {
                // Dynacool and Versalab both read through MonitorPDO4 of the BRT object, and its
                // result is returned as is.
                res = G.GetBRT().MonitorPDO4(out temperature);
            }

            if (GetMvType() == PPMS)
            {
                // The channel read is the one in _mapdatChannel, so it follows the MAPDAT line of
                // the last capsule file sent, or 27 if none was.
                res = G.GetPpms().ReadChannel(_mapdatChannel, out temperature);          // _mapdatChannel, CH:27[28]  and master device must be set to 1 -CmMasterDevice is then equal to 1 (CM) 
            }

            return res;
        }
    }
}
