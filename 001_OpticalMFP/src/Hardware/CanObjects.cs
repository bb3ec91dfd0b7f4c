namespace OpticalMFP.Hardware
{
    /// <summary>
    /// CAN object dictionary of the BRT and VersaLab modules: object indexes, subindexes and
    /// values as BRTReal, BRTSim and VLReal use them.
    /// Known from the code: CANError.NoError is 0; ODevice.BRT_0_CMD_STATUS + channel addresses
    /// one object per channel; OControl.Brt_PDO4_Temp is 1173 (0x495), the address G registers
    /// for the redirect; COB-ID subindexes are 1, as in a CANopen PDO communication record.
    /// Not known from the code: every other value, which is only kept distinct here.
    /// </summary>
    public enum CANError { NoError = 0 }

    public enum ODevice
    {
        BRT_GEN = 0x2000,
        BRT_0_CMD_STATUS = 0x2010,
        BRT_1_BRT_NAME = 0x2020,
        BRT_1_BRT_LOAD = 0x2021,
        BRT_1_BRT_READ = 0x2022,
        BRT_LOCAL_TEMP = 0x2030,
        BRT_USER_TEMP = 0x2031
    }

    public enum OControl
    {
        Brt_PDO1_Field = 0x195,
        Brt_PDO4_Temp = 0x495,
        VL_XPDO9_TEMP = 0x289
    }

    public enum BRT_CMD_STATUS
    {
        COB_ID = 1, NODE, DRIVE_MODE, TEC_CURRENT, LIM_SP, POWER_LIM, VOLT_LIM, UPDATE_PD, FLAGS
    }

    public enum BRT_BRT_NAME { NAME = 1, REFRESH_OP }

    public enum BRT_BRT_LOAD { DOWNLOAD_OP = 1, SENSORS = 1 }

    public enum BRT_BRT_READ { TEMP_OP = 1, SENSORS = 1 }

    public enum BRT_GEN { STATUS = 1 }

    public enum BRT_APPLICATION { TX_PDO = 1, DEFAULT_PDO = 8 }

    public enum BRT_LOCAL_TEMP { COBID = 1, NODE }

    public enum BRT_USER_TEMP { TEMP = 1 }

    public enum VLIds
    {
        TPDO_A_COMM = 0x1800,
        PDO_SEL = 0x2000,
        AEON_PARAM = 0x2100,
        AEON_CONFIG = 0x2101,
        ROTATOR_APPROACH = 0x2200,
        MAX_OTEMP_LIMIT = 0x2300,
        RESERVED_MAX_TEMP = 0x2301
    }

    public enum TxPDO { COBID = 1, NODE }

    public enum PDO_SEL { TPDO_A_OBJ_0 = 1, TPDO_A_OBJ_1 = 2, TPDO_A_OBJ_3 = 4 }

    public enum AEON_PARAM { TYPE = 1 }

    public enum AEON_CONFIG { FLAGS_3 = 4 }

    public enum ROTATOR_APPROACH
    {
        INDEX_SUB = 1, INDEX_TYPE, LIST, NAME,
        NEAR_KP, NEAR_TI, NEAR_TD, MAX_OUT, MIN_OUT, MIN_RATE, RAMP_KP, RAMP_TI, RAMP_TD,
        MAX_IE, BRK_TIME, BRK_RATE, RAMP_ACC, TEMP_BW, MIN_TEMP_E, INIT_IE,
        FSETTLE_2 = 2, FSETTLE_3 = 3, NOOVERSHOOT_2 = 4, NOOVERSHOOT_3 = 5
    }
}
