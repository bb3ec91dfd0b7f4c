/*
 * Controls the BRT module at CAN node 21 by reading and writing CANopen SDO objects through the
 * Can layer and by draining received PDOs. Init registers the node with Can. The configuration
 * calls add together the error codes of their SDO calls and succeed only when the total equals
 * CANError.NoError. Capsule discovery uses SromConfig to dump the module's SROM to BRT.srom in the
 * option folder, then scans that file for OPC probe sections. MonitorPDO4 keeps the timestamp of
 * the last value it returned, so each temperature sample is reported once.
 */
using System;
using System.Text;
using System.IO;

namespace OpticalMFP.Hardware
{
    public class BRTReal : BRTBase
    {
        #region Constants

        /// <summary>
        /// Node id used for every SDO, PDO and SROM call in this class.
        /// </summary>
        private const int BRT_NODE = 21;
        private const int BRT_FIELD_PDO_COMM = 5120;

        #endregion

        #region Fields

        /// <summary>
        /// Timestamp of the last PDO 4 value that MonitorPDO4 returned; it starts at 0, so the
        /// first sample with a positive timestamp is reported.
        /// </summary>
        private double _lastPdo4TimeStamp;
        
        #endregion

        #region Constructors

        ~BRTReal()
        {
            DeInit();
        }

        #region BRTReal()

        public BRTReal()
        {
        }

        #endregion

        #region Init()

        public override bool Init()
        {
            // Init reports true whatever AddNode does, because its result is not looked at.
            Can.AddNode(BRT_NODE);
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

        #region Functions

        #region GetStatus()

        public override bool GetStatus(out int status)
        {
            status = 0;
            return (true);
        }

        #endregion
        #region GetStatusString()

        public override bool GetStatusString(out string statusString)
        {
            statusString = "";
            if (StatusCode == (int)CANError.NoError)
            {
                statusString = "BRT module OK...";
            }
            return (true);
        }

        #endregion

        #region DownloadCapsuleStrings()

        public override bool DownloadCapsuleStrings(
                out string[] capsule, out string errorString)
        {
            string fileName = G.GetOptionFolder() + "\\BRT.srom";
            capsule = new string[0];
            errorString = "";
            if (!DownloadSromToFile(4, fileName, out errorString))
            {
                return (false);
            }
            bool ret = GetCapsuleNamesFromSromFile(fileName, out capsule);
            // An empty result gets this message whether the file was missing or held no OPC
            // sections; ret is false in both cases because GetCapsuleNamesFromSromFile returns
            // capsule.Length != 0.
            if (capsule.Length == 0)
            {
                errorString = "No Capsule records in BRT module SROM!";
            }
            return (ret);
        }

        #endregion

        #region WriteBridgeConfig()

        public override bool WriteBridgeConfig(int channel,
                double currentLimit, double powerLimit, int driveMode,
                int calMode, double voltageLimit)
        {
            int error, offset;
            byte[] bArr = new byte[999];

            // The channel number is added to the base object index, so channel 0 uses
            // BRT_0_CMD_STATUS and channel 1 uses the index after it.
            offset = (int)ODevice.BRT_0_CMD_STATUS + channel;
            // A positive current limit writes the full configuration and enables the drive; a zero
            // or negative limit only writes drive mode 0.
            if (currentLimit > 0)
            {
                // Each one-byte write sends the first byte of the two-byte short, while the limits
                // go out as four-byte singles, so each double argument is narrowed to float before
                // sending.
                bArr = BitConverter.GetBytes((short)(0));
                error = Can.WriteSDO(BRT_NODE, offset,
                        (int)BRT_CMD_STATUS.TEC_CURRENT, 1, bArr);
                bArr = BitConverter.GetBytes((Single)(currentLimit));
                error += Can.WriteSDO(BRT_NODE, offset,
                        (int)BRT_CMD_STATUS.LIM_SP, 4, bArr);
                bArr = BitConverter.GetBytes((Single)(powerLimit));
                error += Can.WriteSDO(BRT_NODE, offset,
                        (int)BRT_CMD_STATUS.POWER_LIM, 4, bArr);
                bArr = BitConverter.GetBytes((Single)(voltageLimit));
                error += Can.WriteSDO(BRT_NODE, offset,
                        (int)BRT_CMD_STATUS.VOLT_LIM, 4, bArr);

                bArr = BitConverter.GetBytes((uint)(60));
                error += Can.WriteSDO(BRT_NODE, offset,
                        (int)BRT_CMD_STATUS.UPDATE_PD, 4, bArr);

                bArr = BitConverter.GetBytes((short)(1));
                error += Can.WriteSDO(BRT_NODE, offset,
                        (int)BRT_CMD_STATUS.FLAGS, 1, bArr);

                bArr = BitConverter.GetBytes((short)(1));
                error += Can.WriteSDO(BRT_NODE, offset,
                        (int)BRT_CMD_STATUS.DRIVE_MODE, 1, bArr);
            }
            else
            {
                bArr = BitConverter.GetBytes((short)(0));
                error = Can.WriteSDO(BRT_NODE, offset,
                        (int)BRT_CMD_STATUS.DRIVE_MODE, 1, bArr);
            }

            // The error codes of all writes are summed, so the method reports success only when
            // that sum equals CANError.NoError.
            return (error == (int)CANError.NoError);
        }

        #endregion

        #region RedirectTemperature()

        public override bool RedirectTemperature(string capsule)
        {
            int error;
            byte[] bArr = new byte[999];


            // An empty capsule name turns redirection off by writing 0 to LOCAL_TEMP.NODE; any
            // other name runs the full set-up below.
            if (capsule != "")
            {
                // The name is sent as its ASCII bytes, with a length equal to the string length
                // and no terminator added.
                bArr = System.Text.Encoding.ASCII.GetBytes(capsule);
                error = Can.WriteSDO(BRT_NODE, (int)ODevice.BRT_1_BRT_NAME,
                        (int)BRT_BRT_NAME.NAME, bArr.Length, bArr);

                bArr = BitConverter.GetBytes((short)(BRT_BRT_LOAD.SENSORS));
                error += Can.WriteSDO(BRT_NODE, (int)ODevice.BRT_1_BRT_LOAD, (int)BRT_BRT_LOAD.DOWNLOAD_OP, 1, bArr);
                bArr = BitConverter.GetBytes((short)(BRT_BRT_READ.SENSORS));
                error += Can.WriteSDO(BRT_NODE, (int)ODevice.BRT_1_BRT_READ, (int)BRT_BRT_READ.TEMP_OP, 1, bArr);
                bArr = BitConverter.GetBytes((short)(BRT_BRT_READ.SENSORS));
                error += Can.WriteSDO(BRT_NODE, (int)ODevice.BRT_1_BRT_NAME, (int)BRT_BRT_NAME.REFRESH_OP, 1, bArr);

                bArr = BitConverter.GetBytes((short)(1));
                error += Can.WriteSDO(BRT_NODE, (int)ODevice.BRT_GEN, (int)BRT_GEN.STATUS, 1, bArr);

                // Creates PDO 4 on the module under the COB-ID OControl.Brt_PDO4_Temp; MonitorPDO4
                // later picks these frames out by node 21 and index code 4.
                error += Can.CreatePDO(BRT_NODE, 4, 1, 1, (int)BRT_APPLICATION.TX_PDO, (int)BRT_APPLICATION.DEFAULT_PDO, (int)(OControl.Brt_PDO4_Temp), 0);

                // LOCAL_TEMP gets the same COB-ID as the PDO created above and a NODE entry of
                // 255; writing 0 to that NODE entry is how the empty-name branch turns this off.
                bArr = BitConverter.GetBytes((uint)(OControl.Brt_PDO4_Temp));
                error += Can.WriteSDO(BRT_NODE, (int)ODevice.BRT_LOCAL_TEMP,
                        (int)BRT_LOCAL_TEMP.COBID, 4, bArr);
                bArr = BitConverter.GetBytes((short)(255));
                error += Can.WriteSDO(BRT_NODE, (int)ODevice.BRT_LOCAL_TEMP,
                        (int)BRT_LOCAL_TEMP.NODE, 1, bArr);

                // CANopen nodes send PDOs only in the operational state, so the node is switched
                // to operational after the mapping writes.
                error += Can.SetOperational(BRT_NODE);
            }
            else
            {
                bArr = BitConverter.GetBytes((short)(0));
                error = Can.WriteSDO(BRT_NODE, (int)ODevice.BRT_LOCAL_TEMP,
                        (int)BRT_LOCAL_TEMP.NODE, 1, bArr);
            }

            return (error == (int)CANError.NoError);
        }

        #endregion

        #region SetFieldPDO()

        public override bool SetFieldPDO(bool on)
        {
            int error;
            byte[] bArr = new byte[999];

            // Turning on writes the field PDO's COB-ID and a node entry of 255 to object 5120 and
            // then makes the node operational; turning off only writes node 0 and leaves the
            // COB-ID in place.
            if (on)
            {
                bArr = BitConverter.GetBytes((uint)(OControl.Brt_PDO1_Field));
                error = Can.WriteSDO(BRT_NODE, BRT_FIELD_PDO_COMM,
                        (int)BRT_CMD_STATUS.COB_ID, 4, bArr);
                bArr = BitConverter.GetBytes((short)(255));
                error += Can.WriteSDO(BRT_NODE, BRT_FIELD_PDO_COMM,
                        (int)BRT_CMD_STATUS.NODE, 1, bArr);

                error += Can.SetOperational(BRT_NODE);
            }
            else
            {
                bArr = BitConverter.GetBytes((short)(0));
                error = Can.WriteSDO(BRT_NODE, BRT_FIELD_PDO_COMM,
                        (int)BRT_CMD_STATUS.NODE, 1, bArr);
            }
            return (error == (int)CANError.NoError);
        }

        #endregion

        #region ReadUserTemperature()

        /// <summary>
        /// Returns false when the read fails. A failed read, NaN or infinity all give 0.
        /// </summary>
        public override bool ReadUserTemperature(out double temperature)
        {
            int error, index;
            byte[] bArr = new byte[999];

            error = Can.ReadSDO(BRT_NODE,
                    (int)ODevice.BRT_USER_TEMP, (int)BRT_USER_TEMP.TEMP, out index, bArr);
            temperature = (double)BitConverter.ToSingle(bArr, 0);
            if ((error != (int)CANError.NoError) ||
                    Double.IsNaN(temperature) || Double.IsInfinity(temperature))
            {
                temperature = 0;
            }
            // The result depends only on the SDO error, so a successful read that yields NaN still
            // returns true, with temperature set to 0.
            return (error == (int)CANError.NoError);
        }

        #endregion

        #region MonitorPDO4()

        public override bool MonitorPDO4(out double value)
        {
            int nodeId, indexCode, pdoSize;
            byte[] pdo = new byte[999];
            double timeStamp = 0;
            double pdoTimeStamp = 0;
            double pdoValue = 0;
            value = -1;
            bool ret = false;

            // Reads PDOs until ReadPDOEx stops returning NoError, which drains the receive queue;
            // frames from other nodes or with other index codes are read and dropped here.
            while (Can.ReadPDOEx(out nodeId, out indexCode, out pdoSize, pdo, out timeStamp) == (int)CANError.NoError)
            {
                if (nodeId == BRT_NODE)
                {
                    // Later PDO 4 frames overwrite earlier ones, so only the last one in the queue
                    // counts.
                    if (indexCode == 4)
                    {
                        pdoValue = (double)BitConverter.ToSingle(pdo, 0);
                        pdoTimeStamp = timeStamp;
                    }
                }
            }
            // Example: with a stored stamp of 10.0 and queued PDO 4 frames at 12.0 and 13.5, the
            // value from 13.5 is returned and 13.5 is stored; a next call with an empty queue
            // leaves pdoTimeStamp at 0 and returns -1 with false.
            if (pdoTimeStamp > _lastPdo4TimeStamp)
            {
                value = pdoValue;
                ret = true;
                _lastPdo4TimeStamp = pdoTimeStamp;
            }
            return (ret);
        }

        #endregion

        #region Private Functions

        #region DownloadSromToFile()

        /// <summary>
        /// Runs the SromConfig calls Load, SetNodeId (with BRT_NODE), RequestLock, ReadSROM and
        /// WriteSROMFile, then releases the lock and the library; each failure undoes the steps
        /// already taken and returns a message naming the failed step.
        /// </summary>
        private bool DownloadSromToFile(int node,
                string fileName, out string errorString)
        {
            bool ret;
            errorString = "";

            ret = SromConfig.Load();
            if (!ret)
            {
                errorString = "SRomCfg.dll missing or invalid.";
                return (false);
            }
            ret = SromConfig.SetNodeId(BRT_NODE);
            if (!ret)
            {
                errorString = "SRomCfg.dll SetNodeId() failed.";
                SromConfig.UnLoad();
                return (false);
            }

            // Lock the ID to this module //
            ret = SromConfig.RequestLock(5 * 1000);
            if (!ret)
            {
                errorString = "SRomCfg.dll RequestLock() failed.";
                SromConfig.Release();
                SromConfig.UnLoad();
                return (false);
            }

            // An exception from ReadSROM is treated as a plain failure, and the clean-up after it
            // is wrapped as well, so an exception there is swallowed and false is still returned.
            try
            {
                ret = SromConfig.ReadSROM();
            }
            catch (Exception)
            {
                ret = false;
            }
            if (!ret)
            {
                errorString = "SRomCfg.dll ReadSROM() failed.";
                try
                {
                    SromConfig.ReleaseLock();
                    SromConfig.Release();
                    SromConfig.UnLoad();
                }
                catch (Exception)
                {
                }
                return (false);
            }
            ret = SromConfig.WriteSROMFile(fileName);
            if (!ret)
            {
                errorString = "SRomCfg.dll WriteSROMFile() failed.";
                SromConfig.ReleaseLock();
                SromConfig.Release();
                SromConfig.UnLoad();
                return (false);
            }
            SromConfig.ReleaseLock();
            SromConfig.Release();
            SromConfig.UnLoad();
            return (true);
        }

        #endregion
        #region GetCapsuleNamesFromSromFile()

        /// <summary>
        /// Scans an INI-style file in which a line starting with [ opens a section; a section is
        /// recorded once a line exactly equal to ProbeType=STR:OPC appears in it. Lines before the
        /// first section, and sections without that line, add nothing.
        /// </summary>
        private bool GetCapsuleNamesFromSromFile(string fileName,
                out string[] capsule)
        {
            StreamReader rdr = null;
            string inLine, section;

            capsule = new string[0];

            if (!File.Exists(fileName))
            {
                return (false);
            }
            rdr = File.OpenText(fileName);

            section = "";
            while ((inLine = rdr.ReadLine()) != null)
            {
                // For the line [Probe0], IndexOf gives 0, so Substring(1, 6) yields Probe0; this
                // relies on ] being the last character of the header line.
                if (inLine.StartsWith("["))
                {
                    // [Probe0]
                    section = inLine.Substring(inLine.IndexOf('[') + 1, inLine.Length - 2);
                    continue;
                }
                if (section != "")
                {
                    if (inLine == "ProbeType=STR:OPC")
                    {
                        Array.Resize<string>(ref capsule, capsule.Length + 1);
                        capsule[capsule.Length - 1] = section;
                        // Clearing the section keeps a second matching line in the same section
                        // from adding the name twice.
                        section = "";
                    }
                }
            }
            rdr.Close();
            return (capsule.Length != 0);
        }

        #endregion

        #endregion

        #endregion
    }
}
