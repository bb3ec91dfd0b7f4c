/*
 * Configures the VersaLab controller at CAN node 2 through SDO reads and writes. It routes a
 * temperature reading onto transmit PDO A, installs two named PID parameter banks in the rotator
 * approach table, selects which bank is active, and reads or writes temperature limits.
 * SetRedirectPID stores the bank numbers the device reports, SetApproachModeBank writes one of
 * them back, and ClearRedirectPID resets both banks and zeroes the stored numbers, so
 * SetRedirectPID has to run first for the other two to address real banks. Most methods sum their
 * SDO error codes and succeed only when the total equals CANError.NoError.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Media.Media3D;

namespace OpticalMFP.Hardware
{
    public class VLReal : VLBase
    {
        #region Constants

        /// <summary>
        /// Node id used in every SDO call of this class.
        /// </summary>
        private const int VERSALAB_NODE = 2;

        #endregion

        #region Fields

        /// <summary>
        /// Bank numbers read back from the device for the two PID sets; 0 means no bank is
        /// assigned, which ClearRedirectPID treats as nothing to clear.
        /// </summary>
        private int _bankFastSettle;
        private int _bankNoOvershoot;

        #endregion

        #region Constructors

        ~VLReal()
        {
            DeInit();
        }

        #region VLReal()

        public VLReal()
        {
        }

        #endregion
        #region Init()

        public override bool Init()
        {
            // AddNode's result is not used, so Init reports true regardless.
            Can.AddNode(VERSALAB_NODE);
            return (true);
        }

        #endregion
        #region DeInit()

        public override bool DeInit()
        {
            return (true);
        }

        #endregion

        #endregion

        #region Configuration

        #region RedirectTemperature()

        public override bool RedirectTemperature(bool on)
        {
            int error;
            int index = 0;
            byte[] bArr = new byte[999];


            // Turning on sets transmit PDO A's COB-ID to OControl.VL_XPDO9_TEMP with a node entry
            // of 255, then fills the PDO_SEL mapping entries; turning off writes 0 to mapping
            // entry 1 and to the node entry, leaving the COB-ID as it is.
            if (on)
            {
                bArr = BitConverter.GetBytes((uint)(OControl.VL_XPDO9_TEMP));
                error = Can.WriteSDO(VERSALAB_NODE, (int)VLIds.TPDO_A_COMM, (int)TxPDO.COBID, 4, bArr);
                bArr = BitConverter.GetBytes((short)(255));
                error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.TPDO_A_COMM, (int)TxPDO.NODE, 1, bArr);

                // Set PDO_SEL register to 0x0001 (TSENS), 0x0000 (none) //
                bArr = BitConverter.GetBytes((short)(1));
                error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.PDO_SEL, (int)PDO_SEL.TPDO_A_OBJ_0, 1, bArr);

                // Map TSENS register to PDO_X9 A value [151] //
                bArr = BitConverter.GetBytes((short)(1));
                error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.PDO_SEL, (int)PDO_SEL.TPDO_A_OBJ_1, 1, bArr);
                // 20480 is sent as a four-byte unsigned int, unlike the one-byte entries written
                // before it.
                bArr = BitConverter.GetBytes((uint)(20480));
                error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.PDO_SEL, (int)PDO_SEL.TPDO_A_OBJ_3, 4, bArr);

                // Monitor case temperature //
                error += Can.ReadSDO(VERSALAB_NODE, (int)VLIds.AEON_PARAM, (int)AEON_PARAM.TYPE, out index, bArr);
                // Both branches end the same way: the first byte read back from AEON_PARAM.TYPE
                // decides, so a type of 3 or more writes FLAGS_3 = 1 and a type of 0 to 2 writes
                // nothing; the read's error code also counts toward the result.
                if (bArr[0] > 2)
                {
                    // Monitor case temperature //
                    bArr = BitConverter.GetBytes((short)(1));
                    error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.AEON_CONFIG, (int)AEON_CONFIG.FLAGS_3, 1, bArr);
                }

            }
            else
            {
                bArr = BitConverter.GetBytes((short)(0));
                error = Can.WriteSDO(VERSALAB_NODE, (int)VLIds.PDO_SEL, (int)PDO_SEL.TPDO_A_OBJ_1, 1, bArr);

                bArr = BitConverter.GetBytes((short)(0));
                error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.TPDO_A_COMM, (int)TxPDO.NODE, 1, bArr);

                // Monitor case temperature //
                error += Can.ReadSDO(VERSALAB_NODE, (int)VLIds.AEON_PARAM, (int)AEON_PARAM.TYPE, out index, bArr);
                if (bArr[0] > 2)
                {
                    // Monitor case temperature //
                    bArr = BitConverter.GetBytes((short)(1));
                    error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.AEON_CONFIG, (int)AEON_CONFIG.FLAGS_3, 1, bArr);
                }

            }
            return (error == (int)CANError.NoError);
        }

        #endregion
        #region SetRedirectPID()

        /// <summary>
        /// Clears four fixed slots, then installs the fast-settle set and the no-overshoot set in
        /// turn. For each set it writes a slot number to INDEX_SUB, reads LIST, writes the set's
        /// name, reads INDEX_SUB back as the bank number kept in a field, writes the LIST byte
        /// back, writes the sixteen parameters as singles and sets INDEX_TYPE to 3.
        /// </summary>
        public override bool SetRedirectPID(PIDParameters fastSettle, PIDParameters noOvershoot)
        {
            int error = 0;
            byte[] bArr = new byte[999];


            // Clear approach bank slots //
            bArr = BitConverter.GetBytes((short)(ROTATOR_APPROACH.FSETTLE_2));
            Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_SUB, 1, bArr);
            bArr = BitConverter.GetBytes((short)(0));
            Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_TYPE, 1, bArr);

            bArr = BitConverter.GetBytes((short)(ROTATOR_APPROACH.FSETTLE_3));
            Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_SUB, 1, bArr);
            bArr = BitConverter.GetBytes((short)(0));
            Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_TYPE, 1, bArr);

            bArr = BitConverter.GetBytes((short)(ROTATOR_APPROACH.NOOVERSHOOT_2));
            Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_SUB, 1, bArr);
            bArr = BitConverter.GetBytes((short)(0));
            Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_TYPE, 1, bArr);

            bArr = BitConverter.GetBytes((short)(ROTATOR_APPROACH.NOOVERSHOOT_3));
            Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_SUB, 1, bArr);
            bArr = BitConverter.GetBytes((short)(0));
            Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_TYPE, 1, bArr);


            bArr = BitConverter.GetBytes((short)(0));
            // error is reset here, so only calls from this point on can make the method report
            // failure.
            error = Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_SUB, 1, bArr);

            error += Can.ReadSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.LIST, out error, bArr);
            // The first byte of LIST is kept so it can be written back once the name has been set.
            byte bank = bArr[0];


            bArr = System.Text.Encoding.ASCII.GetBytes("ROTATOR_FSETTLE_PID");
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.NAME, 20, 
                bArr);
            error += Can.ReadSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_SUB, out error, bArr);
            // The slot reported after the name write is what SetApproachModeBank and
            // ClearRedirectPID later use for the fast-settle set.
            _bankFastSettle = bArr[0];

            bArr = BitConverter.GetBytes((short)(bank));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.LIST, 1, bArr);
            
            // Each PID value is cast to a four-byte Single before it is sent.
            bArr = BitConverter.GetBytes((Single)(fastSettle.NearKp));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.NEAR_KP, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(fastSettle.NearTi));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.NEAR_TI, 4, bArr);

            bArr = BitConverter.GetBytes((Single)(fastSettle.NearTd));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.NEAR_TD, 4, bArr);

            bArr = BitConverter.GetBytes((Single)(fastSettle.MaxOut));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.MAX_OUT, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(fastSettle.MinOut));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.MIN_OUT, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(fastSettle.MinRate));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.MIN_RATE, 4, bArr);

            bArr = BitConverter.GetBytes((Single)(fastSettle.RampKp));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.RAMP_KP, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(fastSettle.RampTi));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.RAMP_TI, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(fastSettle.RampTd));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.RAMP_TD, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(fastSettle.MaxIE));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.MAX_IE, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(fastSettle.BrkTime));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.BRK_TIME, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(fastSettle.BrkRate));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.BRK_RATE, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(fastSettle.RampAcc));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.RAMP_ACC, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(fastSettle.TempBW));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.TEMP_BW, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(fastSettle.MinTempE));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.MIN_TEMP_E, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(fastSettle.InitIE));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INIT_IE, 4, bArr);
            
            // INDEX_TYPE 3 is written only after all parameters of the set are in place; the
            // clearing steps above write 0 to this same entry.
            bArr = BitConverter.GetBytes((short)3);
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_TYPE, 1, bArr);

            
            bArr = BitConverter.GetBytes((short)(1));
            // The same steps repeat for the no-overshoot set, starting from slot 1 instead of slot
            // 0.
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_SUB, 1, bArr);
            
            error += Can.ReadSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.LIST, out error, bArr);
            bank = bArr[0];


            bArr = System.Text.Encoding.ASCII.GetBytes("ROTATOR_NOOSHOOT_PID");
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.NAME, 20,
                bArr);
            error += Can.ReadSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_SUB, out error, bArr);
            // Stored for SetApproachModeBank to use when it is asked for MODE_NO_OVERSHOOT.
            _bankNoOvershoot = bArr[0];
            
            bArr = BitConverter.GetBytes((short)(bank));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.LIST, 1, bArr);

            bArr = BitConverter.GetBytes((Single)(noOvershoot.NearKp));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.NEAR_KP, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(noOvershoot.NearTi));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.NEAR_TI, 4, bArr);

            bArr = BitConverter.GetBytes((Single)(noOvershoot.NearTd));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.NEAR_TD, 4, bArr);

            bArr = BitConverter.GetBytes((Single)(noOvershoot.MaxOut));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.MAX_OUT, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(noOvershoot.MinOut));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.MIN_OUT, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(noOvershoot.MinRate));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.MIN_RATE, 4, bArr);

            bArr = BitConverter.GetBytes((Single)(noOvershoot.RampKp));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.RAMP_KP, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(noOvershoot.RampTi));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.RAMP_TI, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(noOvershoot.RampTd));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.RAMP_TD, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(noOvershoot.MaxIE));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.MAX_IE, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(noOvershoot.BrkTime));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.BRK_TIME, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(noOvershoot.BrkRate));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.BRK_RATE, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(noOvershoot.RampAcc));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.RAMP_ACC, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(noOvershoot.TempBW));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.TEMP_BW, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(noOvershoot.MinTempE));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.MIN_TEMP_E, 4, bArr);
            
            bArr = BitConverter.GetBytes((Single)(noOvershoot.InitIE));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INIT_IE, 4, bArr);

            bArr = BitConverter.GetBytes((short)3);
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_TYPE, 1, bArr);

            // Success needs the error total accumulated since the reset to equal CANError.NoError.
            return (error == (int)CANError.NoError);
        }

        #endregion
        #region ClearRedirectPID()

        public override bool ClearRedirectPID()
        {
            int error = 0;
            byte[] bArr = new byte[999];
            // Returns true with no CAN traffic when either bank is 0, which is the case before
            // SetRedirectPID has stored both banks or after an earlier clear.
            if ((_bankFastSettle == 0) || (_bankNoOvershoot == 0)) return (true);

            // The no-overshoot bank is cleared before the fast-settle bank, each by selecting it
            // through INDEX_SUB and then writing INDEX_TYPE 0.
            bArr = BitConverter.GetBytes((short)(_bankNoOvershoot));
            error = Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_SUB, 1, bArr);
            bArr = BitConverter.GetBytes((short)(0));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_TYPE, 1, bArr);

            bArr = BitConverter.GetBytes((short)(_bankFastSettle));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_SUB, 1, bArr);
            bArr = BitConverter.GetBytes((short)(0));
            error += Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_TYPE, 1, bArr);

            // Zeroing both fields makes a repeat call return true at once and makes
            // SetApproachModeBank select slot 0 until SetRedirectPID runs again.
            _bankFastSettle = 0;
            _bankNoOvershoot = 0;
            return (error == (int)CANError.NoError);
        }

        #endregion

        #region SetApproachModeBank()

        public override bool SetApproachModeBank(int approachMode)
        {
            int error;
            byte[] bArr = new byte[999];

            // Only MODE_NO_OVERSHOOT selects the no-overshoot bank; every other mode value selects
            // the fast-settle bank.
            if (approachMode == MODE_NO_OVERSHOOT)
            {
                bArr = BitConverter.GetBytes((short)(_bankNoOvershoot));
            }
            else
            {
                bArr = BitConverter.GetBytes((short)(_bankFastSettle));
            }
            error = Can.WriteSDO(VERSALAB_NODE, (int)VLIds.ROTATOR_APPROACH, (int)ROTATOR_APPROACH.INDEX_SUB, 1, bArr);
            
            return (error == (int)CANError.NoError);
        }

        #endregion

        #region SetVLInternalMaxTempLimit()

        public override bool SetVLInternalMaxTempLimit(double mTemp)
        {
            int error;
            byte[] bArr = new byte[999];

            bArr = BitConverter.GetBytes((Single)mTemp);
            // The limit goes to sub-index 1 of MAX_OTEMP_LIMIT as a single, so a value of 300.1 is
            // sent as about 300.1000061.
            error = Can.WriteSDO(VERSALAB_NODE, (int)VLIds.MAX_OTEMP_LIMIT, 1, 4, bArr);

            return (error == (int)CANError.NoError);
        }

        #endregion

        #region GetVLMaxOverTemp()

        public override bool GetVLMaxOverTemp(ref double temp)
        {
            int error, index;
            byte[] bArr = new byte[999];

            // Reads sub-index 5 of RESERVED_MAX_TEMP, the same entry that SetVLMaxOverTemp writes.
            error = Can.ReadSDO(VERSALAB_NODE, (int)VLIds.RESERVED_MAX_TEMP, 5, out index, bArr);
            // temp is overwritten from the buffer even when the read failed, so the caller has to
            // check the return value before using it.
            temp = (double)BitConverter.ToSingle(bArr, 0);

            return(error == (int)CANError.NoError);
        }

        #endregion

        #region SetVLMaxOverTemp()

        public override bool SetVLMaxOverTemp(double mTemp)
        {
            int error;
            byte[] bArr = new byte[999];

            bArr = BitConverter.GetBytes((Single)mTemp);
            // The double is narrowed to a single, so a value read back through GetVLMaxOverTemp
            // can differ from mTemp in its low digits.
            error = Can.WriteSDO(VERSALAB_NODE, (int)VLIds.RESERVED_MAX_TEMP, 5, 4, bArr);

            return (error == (int)CANError.NoError);
        }

        #endregion
        #endregion
    }
}
