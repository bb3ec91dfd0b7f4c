using System.Runtime.InteropServices;
using System.Windows;
using MultiVuLib;

namespace OpticalMFP
{

    /// <summary>
    /// This MultiVu class is a base class for communicating with MultiVu.exe
    /// which then communicates with the Physical Properties Measurement System.
    /// You should derive your class from either PpmsMultiVu, DynacoolMultiVu,
    /// Mpms3MultiVu or VersalabMultiVu to properly reflect the hardware and
    /// software you are communicating with.
    /// </summary>
    public class MultiVu
    {
        /// <summary>
        /// The finalizer is the only place in this class that calls ReleaseCom. Without an explicit
        /// call, the COM reference is held until the garbage collector finalizes this object.
        /// </summary>
        ~MultiVu()
        {
            // ReleaseCom is virtual, so this dispatches to the derived override and releases the
            // COM interface and, for some variants, MvVariant. It runs on the finalizer thread at
            // collection time, not on the thread that created the object.
            ReleaseCom();
        }

        /// <summary>
        /// This base version does nothing. Every variant overrides it to release its own interface
        /// field.
        /// </summary>
        public virtual
        void ReleaseCom()
        {
        }

        /// The EnableMenuItem method enables and disables MultiVu menu items.
        /// This method should be called by the built-in measurement that
        /// wants to enable or disable a menu item owned by the custom program.
        /// <param name="optHandle">The WIN handle to use to identify which
        /// built-in measurement this custom program is attached to.</param>
        /// <param name="msgId">A menu message identifier corresponding to
        /// the menu item that you want to enable or disable. This function
        /// will ignore any menu items sent by other measurements. You will
        /// get these menu message identifiers from the AddMenuItem method.</param>
        /// <param name="enbl">A Boolean value indicating whether to enable
        /// or disable the menu. Nonzero (TRUE) enables the menu item,
        /// FALSE disables it.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int EnableMenuItem(int optHandle, int msgId, int enbl)
        {
            // Every base member returns 0, which the documentation names S_OK, and does nothing
            // else. A variant that does not override a member therefore reports success with no
            // effect, and ref arguments come back exactly as the caller passed them.
            return 0;       // success
        }

        /// The AddMenuItem method adds a menu item to the specified MultiVu
        /// measurement's menu. This method works on built-in measurements, custom
        /// programs, and sequencing measurements.
        /// <param name="optHandle">The WIN handle to use to identify which
        /// built-in measurement this custom program is attached to. For built-in
        /// measurements, call RegisterInternalMeasurement(). For customprograms,
        /// see the comments for their Variant Struct in this header file.</param>
        /// <param name="menuStr">The string to use in the menu item. Use ampersand
        /// characters to specify mnemonics.</param>
        /// <param name="msgId">The message ID of the newly-added menu item to
        /// use for CheckMenuItem and EnableMenuItem calls.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int AddMenuItem(int optHandle, string menuStr, ref int msgId)
        {
            return 0;       // success
        }

        /// The CheckMenuItem method manages check marks on specific menu items.
        /// This method should be called by the built-in measurement that wants
        /// to check or clear the check mark on one of the measurement custom
        /// program's menu items.
        /// <param name="optHandle">The WIN handle to use to identify which
        /// built-in measurement this custom program is attached to.</param>
        /// <param name="msgId">A menu message identifier corresponding to the
        /// menu item that you want to enable or disable. This function will
        /// ignore any menu items sent by other measurements. You will get these
        /// menu message identifiers from the AddMenuItem method.</param>
        /// <param name="setCheck">A Boolean value indicating whether to set
        /// or clear the menu item's check mark. Nonzero (TRUE) sets the check
        /// mark, FALSE clears it.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int CheckMenuItem(int optHandle, int msgId, int setCheck)
        {
            return 0;       // success
        }

        /// The LogError method formats and writes a string containing a
        /// timestamp, given function name, and error message to the
        /// MultiVu_Errors.txt log file and optionally displays it to
        /// the end user.
        /// <param name="optHandle">The WIN handle to use to identify which
        /// built-in measurement this custom program is attached to.</param>
        /// <param name="severity">The severity of the error to log, value
        /// is as found in CLMV_ERROR_CODES.h of the API, use 0 for informational,use
        /// 1 for severe errors.</param>
        /// <param name="funcName">A string containing the name of the
        /// function that will be logged as the error source.</param>
        /// <param name="message">A string containing the error message
        /// itself.</param>
        /// <param name="timeout">A long value indicating how long in 
        /// seconds to display the error in a message box to the end user.
        /// Zero means do not display the error box, merely log it.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int LogError(int optHandle, int severity, string funcName,
            string message, int timeout)
        {
            return 0;       // success
        }

        /// The RegisterMeasurement method registers a MultiVu sequence measurement.
        /// <param name="optHandle">The WIN handle to use to identify which
        /// built-in measurement this custom program is attached to.</param>
        /// <param name="measureName">The name of the measurement that you
        /// want to create the sequence measurement for. (e.g., "Resistivity")
        /// The main PPMS software does not know about sequence
        /// measurements on custom measurements, so the supplied name will
        /// be truncated and final sequence name will be whatever will fit
        /// to a maximum name length of eight ASCII characters.</param>
        /// <param name="progId">The programmatic identifier of the custom 
        /// seqmeasures measurement object to be executed when this sequence
        /// measurement is run.</param>
        /// <param name="id">The id of the new sequence measurement.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int RegisterMeasurement(int optHandle, string measureName,
            string progId, int id)
        {
            return 0;       // success
        }

        /// The DeleteMenuItem method deletes a menu item from the
        /// MultiVu menu.
        /// <param name="optHandle">The WIN handle to use to identify which
        /// built-in measurement this custom program is attached to.</param>
        /// <param name="menuStr">The string displayed in the menu.</param>
        /// <param name="msgId">The message id of the menu item.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        // The string and message ID are required.
        public virtual
        int DeleteMenuItem(int optHandle, string menuStr, int msgId)
        {
            return 0;       // success
        }

        /// The UnRegisterMeasurement method unregisters a MultiVu sequence
        /// measurement.
        /// <param name="optHandle">The WIN handle to use to identify which
        /// built-in measurement this custom program is attached to.</param>
        /// <param name="measHandle">The handle of the sequence measurement
        /// to unregister.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int UnRegisterMeasurement(int optHandle, int measHandle)
        {
            return 0;       // success
        }

        /// The SetSeqCmdItem method registers an item to the sequence list
        /// of a custom existing custom measurement or a sequence measurement.
        /// <param name="optHandle">The WIN handle to use to identify which
        /// built-in measurement this custom program is attached to.</param>
        /// <param name="measHandle">The handle of the sequence measurement
        /// to register the item to.</param>
        /// <param name="seqHandle">The id of the measurement to register.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        // The sequence measurement handle is the same as the measId of the
        // custom measurement. This is a MultiVu customer command id
        public virtual
        int SetSeqCmdItem(int optHandle, int measHandle, int seqHandle)
        {
            return 0;       // success
        }

        /// The ClrSeqCmdItem method deletes an item from the sequence
        /// list of a custom existing custom measurement or a sequence measurement.
        /// <param name="optHandle">The WIN handle to use to identify which
        /// built-in measurement this custom program is attached to.</param>
        /// <param name="measHandle">The handle of the sequence measurement
        /// to register the item to.</param>
        /// <param name="seqCmdHandle">The id of the measurement to unregister.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int ClrSeqCmdItem(int optHandle, int measHandle, int seqCmdHandle)
        {
            return 0;       // success
        }

        /// The DisplayGraph method displays the MultiVu data display graph
        /// window with data from the specified filename.
        /// <param name="optionHandle">The WIN handle to use to identify which
        /// built-in measurement this custom program is attached to.</param>
        /// <param name="datafilePath">The complete file path to the data
        /// file to graph (non-null character string).</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int DisplayGraph(int optionHandle, string datafilePath)
        {
            return 0;       // success
        }

        /// The SendPpmsCommand method sends a PPMS command and returns
        /// the reply if one exists.
        /// <param name="command">The command to send.</param>
        /// <param name="reply">A string to receive the controller's reply.</param>
        /// <param name="error">A string to receive any error.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int SendPpmsCommand(string command, ref string reply, ref string error)
        {
            return 0;       // success
        }

        /// The SetChamber method sets a new chamber state.
        /// <param name="code">A chamber command. Choose a suitable command
        /// from the MultiVu_Messages.h file.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int SetChamber(int code)
        {
            return 0;       // success
        }

        /// The SetField method sets a new field.
        /// <param name="field">A new field value, in Oersteds.</param>
        /// <param name="rate">A new field change rate,  in Oersteds/second.</param>
        /// <param name="approach">One of the approach modes non-mpms instruments 
        /// found in MultiVuApp.h.</param>
        /// <param name="mode">One of the magnet mode found in MultiVuApp.h.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int SetField(double field, double rate, int approach, int mode)
        {
            return 0;       // success
        }

        /// The SetTemperature method sets a new temperature and approach mode.
        /// <param name="temperature">A new temperature, in Kelvin.</param>
        /// <param name="rate">A new rate, in Kelvin/minute.</param>
        /// <param name="approach">A new approach mode as found 
        /// in MultiVuApp.h.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int SetTemperature(double temperature, double rate, int approach)
        {
            return 0;       // success
        }

        /// The SetOptionTempLimits method sets a new minimum and maximum
        /// temperature and rate for a temperature-only option. (Pass FALSE
        /// if you are using built-in limits or have another way of setting
        /// limits.)
        /// <param name="optionActive">zero if the previously set limits are
        /// (now) invalid, non-zero otherwise.</param>
        /// <param name="minT">A new minimum temperature.</param>
        /// <param name="maxT">A new maximum temperature.</param>
        /// <param name="minRate">A new minimum temperature sweep rate.</param>
        /// <param name="maxRate">A new maximum temperature sweep rate.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int SetOptionTempLimits(int optionActive, double minT, double maxT,
            double minRate, double maxRate)
        {
            return 0;       // success
        }

        /// The SequenceMeasure method performs a sequence measurement.
        /// <param name="sequenceString">A string containing the 
        /// MultiVu measurement script. The measurement script specifies 
        /// four columns for each line; each column is separated 
        /// from the next by either a space or a comma. The columns
        /// are as follows:
        /// Column 1: field (in Oersted) or temperature (kelvin)
        /// Column 2: high field (in Oersted) or high temperature limit (kelvin)
        /// Column 3: magnet approach or temperature rate (kelvin/minute)
        /// Column 4: magnet mode or hysteresis</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int SequenceMeasure(string sequenceString)
        {
            return 0;       // success
        }

        /// The SetHoldoffState method holds off the MultiVu interface 
        /// on all running instruments.
        /// <param name="lHoldoffState">non-zero to holdoff,
        /// zero to release the holdoff.</param>
        public virtual
        void SetHoldoffState(int lHoldoffState)
        {
        }

        /// The GetMacroState method returns the state of the macro runner.
        /// <returns>True if the macro runner is running, false 
        /// otherwise.</returns>
        public virtual
        int GetMacroState()
        {
            // The base reports 0 for every call, so on a variant without an override the macro
            // runner always appears idle.
            return 0;
        }

        /// The RunMacro method runs a named ."smm" macro file.
        /// <param name="macroFile">The name of the macro file
        /// to be run. Unless an absolute path is given, this is
        /// asumed to be in the MultiVu pub folder.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int RunMacro(string macroFile)
        {
            return 0;       // success
        }

        /// The GetTemperature method returns the current 
        /// temperature and its stability status.
        /// <param name="temperature">A pointer to a double variable 
        /// that returns the current temperature.</param>
        /// <param name="state">A pointer to a int variable that receives
        /// the status.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int GetTemperature(ref double temperature, ref int state)
        {
            // The base leaves temperature and state as passed, so callers cannot tell from the
            // return code whether they were filled.
            return 0;       // success
        }

        /// The GetField method returns the current field value and 
        /// field stability status.
        /// <param name="field">A pointer to a double variable that 
        /// returns the current field.</param>
        /// <param name="state">A pointer to a int variable that receives
        /// the status.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int GetField(ref double field, ref int state)
        {
            // The base leaves field and state as passed, so callers cannot tell from the return
            // code whether they were filled.
            return 0;       // success
        }

        /// The GetChamber method returns the current state of the 
        /// chamber.
        /// <param name="code">A pointer to a int variable  that returns the 
        /// current chamber state as defined by the CLMV_CHAMBER values in
        /// MultiVu_Message.h.</param>
        ///    CLMV_CHAMBER_FLAGS_ATTRIBUTES	((long) 0x00007f80)
        ///  0 - 6   state
        ///  7       pending
        ///  8       stable
        ///  9       moving
        /// 10       purgeSealSet
        /// 11       vent
        /// 12       hi vacuum
        /// 13       flow
        /// 14       rough
        /// 15       vacuumseal
        /// 16       pumped
        /// 17       level
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int GetChamber(ref int code)
        {
            return 0;       // success
        }

        /// The GetTempLimits method returns the current max and min temperature
        /// limits and max and min rates.
        /// <param name="minTemp">A double variable to receive the min
        /// temperature limit.</param>
        /// <param name="maxTemp">A double variable to receive the max temperature
        /// limit.</param>
        /// <param name="minRate">A double variable to receive the current minimum
        /// temperature sweep rate.</param>
        /// <param name="maxRate">A double variable to receive the current maximum
        /// temperature sweep rate.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int GetTempLimits(ref double minTemp, ref double maxTemp,
            ref double minRate, ref double maxRate)
        {
            return 0;       // success
        }

        /// The GetPressure method returns the current chamber presssure.
        /// <param name="pressure">This variable gets the current pressure.</param>
        /// <param name="units">This is the pressure units code.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int GetPressure(ref double pressure, ref int units)
        {
            return 0;       // success
        }

        /// The GetTimestamp method returns an informational timestamp. 
        /// The numbers have no specific meaning other than being relative
        /// to each other. Differentiate them to get seconds of elapsed time.
        public virtual
        double GetTimeStamp()
        {
            // Two base timestamps always differ by 0.0, so an elapsed time computed from them on a
            // variant without an override is always zero seconds.
            return 0.0;
        }

        /// The GetTemperatureSetpoint method returns the current temperature, 
        /// sweep rate and mode setpoints.
        /// <param name="temperature">A double variable to receive the
        /// temperature.</param>
        /// <param name="rate">A double variable to receive the sweep rate.</param>
        /// <param name="mode">This variable receives the temperature 
        /// mode.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int GetTemperatureSetpoint(ref double temperature, ref double rate, ref int mode)
        {
            return 0;       // success
        }

        /// The UnregisterRedirect method restores normal communications with a
        /// puck that was previously set to redirect mode.
        /// <param name="optionId">The option ID of the puck.</param>
        /// <param name="component">The component ID associated with the base device.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int UnregisterRedirect(int optionId, int component)
        {
            return 0;       // success
        }

        /// The RegisterRedirectEx method allows communications with a puck.
        /// <param name="optionId">The option ID of the puck.</param>
        /// <param name="component">The component ID associated with the base device.</param>
        /// <param name="cobIdControl">For future use.</param>
        /// <param name="cobIdDisplay">For future use.</param>
        /// <param name="tempMode">For future use.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int RegisterRedirectEx(int optionId, int component, ulong cobIdControl,
            ulong cobIdDisplay, int tempMode)
        {
            return 0;       // success
        }

        /// The LoadQmapFile method Load a Qmap2 data file.
        /// <param name="optionName">The option name part of the option's OAA file.
        /// </param>
        /// <param name="filePath">The complete path of the Qmap file.</param>
        /// <param name="descriptions">The 15 pressure channel descriptions.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int LoadQmapFile(string optionName, string filePath,
            out string[] descriptions)
        {
            // The base sets the array to null yet still returns success. Callers must test the
            // array for null and not rely on the return code alone.
            descriptions = null;
            return 0;       // success
        }

        /// The GetQmapData method Retrieves Qmap pressure data.
        /// <param name="optionName">The option name part of the option's OAA file.
        /// </param>
        /// <param name="itemsMask">This mask selects the data you want to retrieve.</param>
        /// <param name="data">The pressure data.</param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int GetQmapData(string optionName, uint itemsMask, out double[] data)
        {
            // The base sets the array to null yet still returns success. Check data for null
            // before indexing it.
            data = null;
            return 0;       // success
        }

        /// The ReleaseQmap method release Qmap file resources.
        /// <param name="optionName">The option name part of the option's OAA file.
        /// </param>
        /// <returns>S_OK on success, or an error value from CLMV_ERROR_CODES.h.</returns>
        public virtual
        int ReleaseQmap(string optionName)
        {
            return 0;       // success
        }
    };

    /// <summary>
    /// This variant does not override GetTimeStamp, GetTemperatureSetpoint, GetTempLimits,
    /// SetOptionTempLimits or the redirect methods, so those fall back to the base members that
    /// return 0 with no action.
    /// </summary>
    public class PpmsMultiVu : MultiVu
    {
        /// Communications with the PPMS hardware is through the MultiVu
        /// middleware program using the supplied COM wrapper coclasses.
        /// So the member variable to perform that communication are defined
        /// as the corresponding COM interfaces of those coclasses, as
        /// defined by MultiVu.Interop.dll.
        protected IPpmsMultiVu Ppms;

        public PpmsMultiVu()
            : base()
        {
            // The coclass is created before the try block, so an exception from creating the COM
            // object propagates out of the constructor instead of reaching the message box below.
            PpmsMultiVuCoclass ppmsMultiVu = new PpmsMultiVuCoclass();
            try
            {
                if (ppmsMultiVu != null)
                {
                    // The as cast yields null rather than throwing when the object lacks this
                    // interface. Ppms then stays null, no message is shown, and every forwarding
                    // call in this class throws NullReferenceException.
                    Ppms = ppmsMultiVu as IPpmsMultiVu;
                }
            }
            catch (System.Exception)
            {
                // The message box is modal and blocks the constructor until it is dismissed.
                // Construction then continues with Ppms possibly unset.
                MessageBox.Show("Unexpected COM exception", "Camera/Positioner", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }

            // Init runs even if the interface could not be obtained. It is paired with the DeInit
            // in ReleaseCom.
            MvVariant.Init();
        }

        public override
        void ReleaseCom()
        {
            // MvVariant is torn down before the COM object is released, the reverse of the
            // constructor, which creates the COM object first and then calls Init.
            MvVariant.DeInit();
            // FinalReleaseComObject drops the runtime wrapper's reference count to zero. Any later
            // call through Ppms on this object throws InvalidComObjectException.
            if (Ppms != null && Marshal.IsComObject(Ppms)) Marshal.FinalReleaseComObject(Ppms);
        }

        public override
        int EnableMenuItem(int optHandle, int msgId, int enbl)
        {
            return Ppms.EnableMenuItem(optHandle, msgId, enbl);
        }

        public override
        int AddMenuItem(int optHandle, string menuStr, ref int msgId)
        {
            return Ppms.AddMenuItem(optHandle, menuStr, ref msgId);
        }

        public override
        int CheckMenuItem(int optHandle, int msgId, int setCheck)
        {
            return Ppms.CheckMenuItem(optHandle, msgId, setCheck);
        }

        public override
        int LogError(int optHandle, int severity, string funcName,
            string message, int timeout)
        {
            // The severity is narrowed to short with no check. In the default unchecked context,
            // 65537 becomes 1 and 65536 becomes 0, which turns an intended value into a different
            // severity.
            return Ppms.LogError(optHandle, (short)severity, funcName, message, timeout);
        }

        public override
        int RegisterMeasurement(int optHandle, string measureName,
    string progId, int id)
        {
            return Ppms.RegisterMeasurement(optHandle, measureName,
                progId, id);
        }

        public override
        int DeleteMenuItem(int optHandle, string menuStr, int msgId)
        {
            return Ppms.DeleteMenuItem(optHandle, menuStr, msgId);
        }

        public override
        int UnRegisterMeasurement(int optHandle, int measHandle)
        {
            return Ppms.UnRegisterMeasurement(optHandle, measHandle);
        }

        public override
        int SetSeqCmdItem(int optHandle, int measHandle, int seqHandle)
        {
            return Ppms.SetSeqCmdItem(optHandle, measHandle, seqHandle);
        }

        public override
        int ClrSeqCmdItem(int optHandle, int measHandle, int seqCmdHandle)
        {
            return Ppms.ClrSeqCmdItem(optHandle, measHandle, seqCmdHandle);
        }

        public override
        int DisplayGraph(int optionHandle, string datafilePath)
        {
            return Ppms.DisplayGraph(optionHandle, datafilePath);
        }

        public override
        int SendPpmsCommand(string command, ref string reply, ref string error)
        {
            // Both strings are cleared before the call, so whatever the caller held in them is
            // never passed to the instrument as input.
            reply = "";
            error = "";       // optional errors
            // Only this variant overrides SendPpmsCommand. On Dynacool, MPMS3 and VersaLab the
            // base returns 0 and leaves reply and error untouched.
            return Ppms.SendPpmsCommand(command, ref reply, ref error, 0, 0);
        }

        public override
        int SetChamber(int code)
        {
            return Ppms.SetChamber(code);
        }

        public override
        int SetField(double field, double rate, int approach, int mode)
        {
            return Ppms.SetField(field, rate, approach, mode);
        }

        public override
        int SetTemperature(double temperature, double rate, int approach)
        {
            return Ppms.SetTemperature(temperature, rate, approach);
        }

        public override
        int SequenceMeasure(string sequenceString)
        {
            return Ppms.SequenceMeasure(sequenceString);
        }

        public override
        void SetHoldoffState(int lHoldoffState)
        {
            string reply = "";
            string error = "";
            // G.IsMacroRunning() picks the path. Either way the outcome is discarded: this method
            // is void, and neither the command's return code nor its reply and error text reach
            // the caller, so a failed holdoff change goes unnoticed here.
            if (!G.IsMacroRunning())
            { // sending the holdoff change to the PpmsMultiVu directly causes a race
              // condition with the error monitoring thread, so we just do it the traditional
              // way 
                Ppms.SendPpmsCommand("HOLDOFF " + lHoldoffState.ToString(), ref reply, ref error, 15, 10000);
            }
            else
            {
                // unless a macro is running and it needs to be (un)held off asynchronously to
                // the macro waiting on PPMS conditions, in which case we go straight to PpmsMultiVu
                Ppms.SetHoldoffState(lHoldoffState);
            }

        }

        public override
        int GetMacroState()
        {
            return Ppms.GetMacroState();
        }

        public override
        int RunMacro(string macroFile)
        {
            return Ppms.RunMacro(macroFile);
        }

        public override
        int GetTemperature(ref double temperature, ref int state)
        {
            return Ppms.GetTemperature(ref temperature, ref state);
        }

        public override
        int GetField(ref double field, ref int state)
        {
            return Ppms.GetField(ref field, ref state);
        }

        public override
        int GetChamber(ref int code)
        {
            return Ppms.GetChamber(ref code);
        }

        public override
        int GetPressure(ref double pressure, ref int state)
        {
            // The second value is passed through as the pressure units code described in the base
            // documentation, despite the parameter name.
            return Ppms.GetChamberPressure(ref pressure, ref state);
        }

        public override
        int LoadQmapFile(string optionName, string filePath,
                        out string[] descriptions)
        {
            // On PPMS no Qmap file is loaded and the array is null with a success code, while
            // ReleaseQmap below still forwards to the instrument.
            descriptions = null;
            return 0;       // success
        }

        public override
        int GetQmapData(string optionName, uint itemsMask, out double[] data)
        {
            // On PPMS no Qmap data is read: data is null although the call returns 0.
            data = null;
            return 0;       // success
        }

        public override
        int ReleaseQmap(string optionName)
        {
            // This reaches the instrument even though LoadQmapFile on this variant never loaded
            // anything.
            return Ppms.ReleaseQmap(optionName);
        }
    };


    /// <summary>
    /// This variant does not override SendPpmsCommand, SetOptionTempLimits or GetTempLimits, so
    /// those return 0 without reaching the instrument. Unlike the PPMS and VersaLab variants, it
    /// never calls MvVariant.Init or DeInit.
    /// </summary>
    public class DynacoolMultiVu : MultiVu
    {
        /// Communications with the Dynacool hardware is through the MultiVu
        /// middleware program using the supplied COM wrapper coclasses.
        /// So the member variable to perform that communication are defined
        /// as the corresponding COM interfaces of those coclasses, as
        /// defined by MultiVu.Interop.dll.
        protected IDynacoolMultiVu Dc;

        public DynacoolMultiVu()
            : base()
        {
            DynacoolMultiVuCoclass dcMultiVu = new DynacoolMultiVuCoclass();
            try
            {
                if (dcMultiVu != null)
                {
                    Dc = dcMultiVu as IDynacoolMultiVu;
                }
            }
            catch (System.Exception)
            {
                // If the interface cast leaves Dc null, every forwarding call in this class throws
                // NullReferenceException.
                MessageBox.Show("Unexpected COM exception", "Camera/Positioner");
            }
        }

        public override
        void ReleaseCom()
        {
            // After this, any call through Dc on this object throws InvalidComObjectException.
            if (Dc != null && Marshal.IsComObject(Dc)) Marshal.FinalReleaseComObject(Dc);
        }

        public override
        int EnableMenuItem(int optHandle, int msgId, int enbl)
        {
            return Dc.EnableMenuItem(optHandle, msgId, enbl);
        }

        public override
        int AddMenuItem(int optHandle, string menuStr, ref int msgId)
        {
            return Dc.AddMenuItem(optHandle, menuStr, ref msgId);
        }

        public override
        int CheckMenuItem(int optHandle, int msgId, int setCheck)
        {
            return Dc.CheckMenuItem(optHandle, msgId, setCheck);
        }

        public override
        int LogError(int optHandle, int severity, string funcName,
            string message, int timeout)
        {
            // The severity is narrowed to short as in the other variants, so values outside the
            // short range wrap; for example, 65536 becomes 0.
            return Dc.LogError(optHandle, (short)severity, funcName, message, timeout);
        }

        public override
        int RegisterMeasurement(int optHandle, string measureName,
    string progId, int id)
        {
            return Dc.RegisterMeasurement(optHandle, measureName,
                progId, id);
        }

        public override
        int DeleteMenuItem(int optHandle, string menuStr, int msgId)
        {
            return Dc.DeleteMenuItem(optHandle, menuStr, msgId);
        }

        public override
        int UnRegisterMeasurement(int optHandle, int measHandle)
        {
            return Dc.UnRegisterMeasurement(optHandle, measHandle);
        }

        public override
        int SetSeqCmdItem(int optHandle, int measHandle, int seqHandle)
        {
            return Dc.SetSeqCmdItem(optHandle, measHandle, seqHandle);
        }

        public override
        int ClrSeqCmdItem(int optHandle, int measHandle, int seqCmdHandle)
        {
            return Dc.ClrSeqCmdItem(optHandle, measHandle, seqCmdHandle);
        }

        public override
        int DisplayGraph(int optionHandle, string datafilePath)
        {
            return Dc.DisplayGraph(optionHandle, datafilePath);
        }

        public override
        int SetChamber(int code)
        {
            return Dc.SetChamber(code);
        }

        public override
        int SetField(double field, double rate, int approach, int mode)
        {
            return Dc.SetField(field, rate, approach, mode);
        }

        public override
        int SetTemperature(double temperature, double rate, int approach)
        {
            return Dc.SetTemperature(temperature, rate, approach);
        }

        public override
        int SequenceMeasure(string sequenceString)
        {
            return Dc.SequenceMeasure(sequenceString);
        }

        public override
        void SetHoldoffState(int lHoldoffState)
        {
            Dc.SetHoldoffState(lHoldoffState);
        }

        public override
        int GetMacroState()
        {
            return Dc.GetMacroState();
        }

        public override
        int RunMacro(string macroFile)
        {
            return Dc.RunMacro(macroFile);
        }

        public override
        int GetTemperature(ref double temperature, ref int state)
        {
            return Dc.GetTemperature(ref temperature, ref state);
        }

        public override
        int GetField(ref double field, ref int state)
        {
            return Dc.GetField(ref field, ref state);
        }

        public override
        int GetChamber(ref int code)
        {
            return Dc.GetChamber(ref code);
        }

        public override
        int GetPressure(ref double pressure, ref int units)
        {
            return Dc.GetPressure(ref pressure, ref units);
        }

        public override
        double GetTimeStamp()
        {
            return Dc.GetTimeStamp();
        }

        public override
        int GetTemperatureSetpoint(ref double temperature, ref double rate, ref int mode)
        {
            // The COM method name is plural. Temperature, rate and mode are returned together, not
            // the current temperature.
            return Dc.GetTemperatureSetpoints(ref temperature, ref rate, ref mode);
        }

        public override
        int UnregisterRedirect(int optionId, int component)
        {
            // Both ints are reinterpreted as ulong. A negative value such as -1 becomes
            // 18446744073709551615 rather than failing.
            return Dc.UnregisterRedirect((ulong)optionId, (ulong)component);
        }

        public override
        int RegisterRedirectEx(int optionId, int component, ulong cobIdControl,
            ulong cobIdDisplay, int tempMode)
        {
            // tempMode is widened to ulong like the IDs, so a negative mode also becomes a very
            // large unsigned value.
            return Dc.RegisterRedirectEx((ulong)optionId, (ulong)component,
                cobIdControl, cobIdDisplay, (ulong)tempMode);
        }

        public override
        int LoadQmapFile(string optionName, string filePath,
                    out string[] descriptions)
        {
            // On Dynacool, loading is a no-op that returns null descriptions with success, while
            // ReleaseQmap still forwards to the COM object.
            descriptions = null;
            return 0;       // success
        }

        public override
        int GetQmapData(string optionName, uint itemsMask, out double[] data)
        {
            // On Dynacool no data is read: data is null although the call returns 0.
            data = null;
            return 0;       // success
        }

        public override
        int ReleaseQmap(string optionName)
        {
            return Dc.ReleaseQmap(optionName);
        }
    };


    /// <summary>
    /// This variant does not override SendPpmsCommand, SetOptionTempLimits, GetTempLimits,
    /// UnregisterRedirect, RegisterRedirectEx, LoadQmapFile, GetQmapData or ReleaseQmap. Those
    /// calls get the base behaviour: a 0 return with no action and null arrays from the Qmap
    /// methods.
    /// </summary>
    public class Mpms3MultiVu : MultiVu
    {
        /// Communications with the MPMS3 hardware is through the MultiVu
        /// middleware program using the supplied COM wrapper coclasses.
        /// So the member variable to perform that communication are defined
        /// as the corresponding COM interfaces of those coclasses, as
        /// defined by MultiVu.Interop.dll.
        protected IMpms3MultiVu Mpms3;

        public Mpms3MultiVu()
        : base()
        {
            Mpms3MultiVuCoclass mpms3MultiVu = new Mpms3MultiVuCoclass();
            try
            {
                if (mpms3MultiVu != null)
                {
                    Mpms3 = mpms3MultiVu as IMpms3MultiVu;
                }
            }
            catch (System.Exception)
            {
                // If the interface cast leaves Mpms3 null, every forwarding call in this class
                // throws NullReferenceException.
                MessageBox.Show("Unexpected COM exception", "Spectroscopy");
            }
        }

        public override
        void ReleaseCom()
        {
            // After this, any call through Mpms3 on this object throws InvalidComObjectException.
            if (Mpms3 != null && Marshal.IsComObject(Mpms3)) Marshal.FinalReleaseComObject(Mpms3);
        }

        public override
        int EnableMenuItem(int optHandle, int msgId, int enbl)
        {
            return Mpms3.EnableMenuItem(optHandle, msgId, enbl);
        }

        public override
        int AddMenuItem(int optHandle, string menuStr, ref int msgId)
        {
            return Mpms3.AddMenuItem(optHandle, menuStr, ref msgId);
        }

        public override
        int CheckMenuItem(int optHandle, int msgId, int setCheck)
        {
            return Mpms3.CheckMenuItem(optHandle, msgId, setCheck);
        }

        public override
        int LogError(int optHandle, int severity, string funcName,
            string message, int timeout)
        {
            return Mpms3.LogError(optHandle, (short)severity, funcName, message, timeout);
        }

        public override
        int RegisterMeasurement(int optHandle, string measureName,
    string progId, int id)
        {
            return Mpms3.RegisterMeasurement(optHandle, measureName,
                progId, id);
        }

        public override
        int DeleteMenuItem(int optHandle, string menuStr, int msgId)
        {
            return Mpms3.DeleteMenuItem(optHandle, menuStr, msgId);
        }

        public override
        int UnRegisterMeasurement(int optHandle, int measHandle)
        {
            return Mpms3.UnRegisterMeasurement(optHandle, measHandle);
        }

        public override
        int SetSeqCmdItem(int optHandle, int measHandle, int seqHandle)
        {
            return Mpms3.SetSeqCmdItem(optHandle, measHandle, seqHandle);
        }

        public override
        int ClrSeqCmdItem(int optHandle, int measHandle, int seqCmdHandle)
        {
            return Mpms3.ClrSeqCmdItem(optHandle, measHandle, seqCmdHandle);
        }

        public override
        int DisplayGraph(int optionHandle, string datafilePath)
        {
            return Mpms3.DisplayGraph(optionHandle, datafilePath);
        }

        public override
        int SetChamber(int code)
        {
            return Mpms3.SetChamber(code);
        }

        public override
        int SetField(double field, double rate, int approach, int mode)
        {
            return Mpms3.SetField(field, rate, approach, mode);
        }

        public override
        int SetTemperature(double temperature, double rate, int approach)
        {
            return Mpms3.SetTemperature(temperature, rate, approach);
        }

        public override
        int SequenceMeasure(string sequenceString)
        {
            return Mpms3.SequenceMeasure(sequenceString);
        }

        public override
        void SetHoldoffState(int lHoldoffState)
        {
            Mpms3.SetHoldoffState(lHoldoffState);
        }

        public override
        int GetMacroState()
        {
            return Mpms3.GetMacroState();
        }

        public override
        int RunMacro(string macroFile)
        {
            return Mpms3.RunMacro(macroFile);
        }

        public override
        int GetTemperature(ref double temperature, ref int state)
        {
            return Mpms3.GetTemperature(ref temperature, ref state);
        }

        public override
        int GetField(ref double field, ref int state)
        {
            return Mpms3.GetField(ref field, ref state);
        }

        public override
        int GetChamber(ref int code)
        {
            return Mpms3.GetChamber(ref code);
        }

        public override
        int GetPressure(ref double pressure, ref int state)
        {
            // The second value is passed through as the pressure units code described in the base
            // documentation, despite the parameter name.
            return Mpms3.GetChamberPressure(ref pressure, ref state);
        }

        public override
        double GetTimeStamp()
        {
            return Mpms3.GetTimestamp();
        }

        public override
        int GetTemperatureSetpoint(ref double temperature, ref double rate, ref int mode)
        {
            // This returns the last temperature setpoint sent to the instrument, through the COM
            // method of that name.
            return Mpms3.GetLastTempSetpoint(ref temperature, ref rate, ref mode);
        }
    };


    public class VersalabMultiVu : MultiVu
    {
        /// Communications with the VersaLab hardware is through the MultiVu
        /// middleware program using the supplied COM wrapper coclasses.
        /// So the member variable to perform that communication are defined
        /// as the corresponding COM interfaces of those coclasses, as
        /// defined by VersaLab.Interop.dll.
        protected IVersalabMultiVu Vl;

        public VersalabMultiVu()
            : base()
        {
            VersalabMultiVuCoclass vlMultiVu = new VersalabMultiVuCoclass();
            try
            {
                if (vlMultiVu != null)
                {
                    Vl = vlMultiVu as IVersalabMultiVu;
                }
            }
            catch (System.Exception)
            {
                // If the interface cast leaves Vl null, the forwarding calls throw, but
                // MvVariant.Init below still runs.
                System.Windows.MessageBox.Show("Unexpected COM exception", "Spectroscopy");
            }

            // LoadQmapFile and GetQmapData below call into MvVariant, so this Init must have run
            // before them.
            MvVariant.Init();
        }

        public override
        void ReleaseCom()
        {
            MvVariant.DeInit();
            // Teardown runs in reverse order of construction, as in the PPMS variant. Afterwards,
            // calls through Vl throw InvalidComObjectException.
            if (Vl != null && Marshal.IsComObject(Vl)) Marshal.FinalReleaseComObject(Vl);
        }

        public override
        int EnableMenuItem(int optHandle, int msgId, int enbl)
        {
            return Vl.EnableMenuItem(optHandle, msgId, enbl);
        }

        public override
        int AddMenuItem(int optHandle, string menuStr, ref int msgId)
        {
            return Vl.AddMenuItem(optHandle, menuStr, ref msgId);
        }

        public override
        int CheckMenuItem(int optHandle, int msgId, int setCheck)
        {
            return Vl.CheckMenuItem(optHandle, msgId, setCheck);
        }

        public override
        int LogError(int optHandle, int severity, string funcName,
            string message, int timeout)
        {
            return Vl.LogError(optHandle, (short)severity, funcName, message, timeout);
        }

        public override
        int RegisterMeasurement(int optHandle, string measureName,
    string progId, int id)
        {
            return Vl.RegisterMeasurement(optHandle, measureName,
                progId, id);
        }

        public override
        int DeleteMenuItem(int optHandle, string menuStr, int msgId)
        {
            return Vl.DeleteMenuItem(optHandle, menuStr, msgId);
        }

        public override
        int UnRegisterMeasurement(int optHandle, int measHandle)
        {
            return Vl.UnRegisterMeasurement(optHandle, measHandle);
        }

        public override
        int SetSeqCmdItem(int optHandle, int measHandle, int seqHandle)
        {
            return Vl.SetSeqCmdItem(optHandle, measHandle, seqHandle);
        }

        public override
        int ClrSeqCmdItem(int optHandle, int measHandle, int seqCmdHandle)
        {
            return Vl.ClrSeqCmdItem(optHandle, measHandle, seqCmdHandle);
        }

        public override
        int DisplayGraph(int optionHandle, string datafilePath)
        {
            return Vl.DisplayGraph(optionHandle, datafilePath);
        }

        public override
        int SetChamber(int code)
        {
            return Vl.SetChamber(code);
        }

        public override
        int SetField(double field, double rate, int approach, int mode)
        {
            return Vl.SetField(field, rate, approach, mode);
        }

        public override
        int SetTemperature(double temperature, double rate, int approach)
        {
            return Vl.SetTemperature(temperature, rate, approach);
        }

        public override
        int SetOptionTempLimits(int optionActive, double minT, double maxT,
            double minRate, double maxRate)
        {
            // The flag is narrowed to short, so a nonzero int such as 65536 becomes 0, which the
            // base documentation treats as invalid limits. The doubles become floats, which keep
            // about seven significant digits; near 300 K the step is about 0.00003 K.
            return Vl.SetOptionTempLimits((short)optionActive,
                (float)minT, (float)maxT, (float)minRate, (float)maxRate);
        }

        /// <summary>
        /// This method is intended to support MultiVu 1.x modules.
        /// </summary>
        /// <param name="sequenceString">
        /// A string containing the
        /// MultiVu measurement SCRIPT.  The measurement script specifies
        /// four columns for each line; each column is separated from the
        /// next by either a space or a comma.  The columns are as follows:
        /// Column 1:  field (in Oersted) or temperature (in Kelvins)
        /// Column 2:  high field (in Oersted) or high temperature limit
        /// (in Kelvins)
        /// Column 3:  magnet approach or temperature rate
        /// (in Kelvins/minute)
        /// Column 4:  magnet mode or hysteresis</param>
        /// <returns></returns>
        public override
        int SequenceMeasure(string sequenceString)
        {
            return Vl.SequenceMeasure(sequenceString);
        }

        public override
        void SetHoldoffState(int lHoldoffState)
        {
            Vl.SetHoldoffState(lHoldoffState);
        }

        public override
        int GetMacroState()
        {
            return Vl.GetMacroState();
        }

        public override
        int RunMacro(string macroFile)
        {
            return Vl.RunMacro(macroFile);
        }

        public override
        int GetTemperature(ref double temperature, ref int state)
        {
            return Vl.GetTemperature(ref temperature, ref state);
        }

        public override
        int GetField(ref double field, ref int state)
        {
            return Vl.GetField(ref field, ref state);
        }

        public override
        int GetChamber(ref int code)
        {
            return Vl.GetChamber(ref code);
        }

        public override
        int GetTempLimits(ref double minTemp, ref double maxTemp,
            ref double minRate, ref double maxRate)
        {
            return Vl.GetTempLimits(ref minTemp, ref maxTemp,
                ref minRate, ref maxRate);
        }

        public override
        int GetPressure(ref double pressure, ref int units)
        {
            return Vl.GetPressure(ref pressure, ref units);
        }

        public override
        double GetTimeStamp()
        {
            return Vl.GetTimeStamp();
        }

        public override
        int GetTemperatureSetpoint(ref double temperature, ref double rate, ref int mode)
        {
            // This returns the last temperature setpoint sent to the instrument, through the COM
            // method of that name.
            return Vl.GetLastTempSetpoint(ref temperature, ref rate, ref mode);
        }

        public override
        int LoadQmapFile(string optionName, string filePath,
                    out string[] descriptions)
        {
            // The array holds 16 entries, although the base documentation speaks of 15 channels,
            // so callers should read descriptions.Length rather than assume 15. Each slot starts
            // as 256 NUL characters; a slot that is left untouched comes back as that padding, not
            // as an empty string.
            string[] d = new string[16];
            for (int i = 0; i < 16; i++)
            {
                d[i] = new string('\0', 256);
            }
            // The call goes to MvVariant, not to Vl, which is why this class runs MvVariant.Init
            // in its constructor.
            long result = MvVariant.LoadQmapFile(optionName, filePath, d);
            // The array is returned to the caller even when result reports a failure, so check the
            // return code before trusting the text.
            descriptions = d;
            // Casting the long result to int keeps only its low 32 bits.
            return (int)result;
        }

        public override
        int GetQmapData(string optionName, uint itemsMask, out double[] data)
        {
            // Sixteen doubles start at 0.0. Any entry the call does not fill, for example an item
            // not selected by itemsMask, stays 0.0 and is indistinguishable from a real zero
            // reading.
            double[] d = new double[16];
            long result = MvVariant.GetQmapData(optionName, itemsMask, d);
            // Unlike the other variants, data is never null here, even when result reports a
            // failure.
            data = d;
            return (int)result;
        }

        public override
        int ReleaseQmap(string optionName)
        {
            // Release goes through the COM interface, while loading and reading go through
            // MvVariant.
            return Vl.ReleaseQmap(optionName);
        }
    };
}
