/*
 * Declares the named integer codes used for subsystems, sweeper states, fatal errors, log levels,
 * sensors and temperature channels, recipes, modes, mains settings, UI views and notifications,
 * and tests. Most members take implicit values that count up from the previous one. Adding a
 * member in the middle of a list therefore shifts every later value. Several enums end with a
 * total or maximum member whose value equals the count of members before it.
 */
namespace iTor11QALibrary
{
    /// <summary>
    /// Values run from RESERVED = 0 to MODE = 27; PRESS (4) and PRESS_SUBSYS (16) are separate
    /// codes.
    /// </summary>
    public enum TSubSystemID
    {
        RESERVED,
        RMS,
        KICKER,
        SWEEPER,
        PRESS,
        VT,
        DISPENSER,
        ADS1148,
        DISPLAY,
        TOUCH_BUTTON,
        TEMPERATURE,
        ENCODER,
        ADAPTIVE_SUBSYS,
        CALIBRATION_SUBSYS,
        SETTING_SUBSYS,
        KN_SUBSYS,
        PRESS_SUBSYS,
        MEASUREMENT_SUBSYS,
        SYSTEM_SERVICES,
        PC_INTERFACE,
        ROTI,
        DOOR,
        GENERIC_BDC,
        KNEADER_MOTOR,
        SELF_TEST,
        UI,
        POST,
        MODE
    };

    /// <summary>
    /// Values follow declaration order, ESweeperIdle = 0 up to ESweeperDoughCentringback = 14.
    /// </summary>
    public enum TSweepingState
    {
        ESweeperIdle,
        ESweeperTapping1,
        ESweeperTapBack1,
        ESweeperTapping2,
        ESweeperTapBack2,
        ESweeperTapping3,
        ESweeperTapBack3,
        ESweeperTapping4,
        ESweeperTapBack4,
        ESweeperStuck,
        ESweeperCleaningPos,
        ESweeperCleaningWait,
        ESweeperCleaningPosBack,
        ESweeperDoughCentring,
        ESweeperDoughCentringback,
        /// <summary>
        /// This member's value is 15, after all the others, so comparing states by value does not
        /// place it next to ESweeperTapBack3 (6).
        /// </summary>
        ESweeperTapBack3Delay,
    };

    /// <summary>
    /// Only the first member is set explicitly; the trailing comments record the implicit values,
    /// which stay correct only while the order is unchanged.
    /// </summary>
    public enum TSystemFatalErrorCode
    {
        EUsrExp_NoExp = 0,
        EUsrExp_CAPTouchADCHung, // 1
        EUsrExp_LCDCreateErr, // 2
        EUsrExp_LCDProcessErr, // 3
        EUsrExp_LCDBtn_Process, // 4
        EUsrExp_LCDBtn_RotiUpdate, // 5
        EUsrExp_LCDBtn_Text_Process, // 6
        EUsrExp_LCDSimpleImageErr, // 7
        EUsrExp_LCDStaticTextErr, // 8
        EUsrExp_LCDUntillFinishErr, // 9
        EUsrExp_LCDSettingValueDrawErr, // 10
        EUsrExp_LCDGOL_FreeErr, // 11
        EUsrExp_LCDGOL_DeleErr, // 12
        EUsrExp_LCDGOL_FindErr, // 13
        EUsrExp_LCDGOL_AddObjErr, // 14
        EUsrExp_LCDGOL_DrawErr, // 15
        EUsrExp_LCDGOL_ReDrawErr, // 16
        EUsrExp_LCDGOL_MsgErr, // 17
        EUsrExp_LCDGOL_PanelDrawTskErr, // 18
        EUsrExp_LCDGOL_PanelDrawEmbosErr, // 19
        EUsrExp_LCDGOL_PanelDrawEmbos2Err, // 20
        EUsrExp_LCDGOL_PanelDrawEmbos3Err, // 21
        EUsrExp_LCDGOL_PanelDrawEmbos4Err, // 22
        EUsrExp_EEPROM_ByteWriteErr, // 23
        EUsrExp_EEPROM_ByteReadErr, // 24
        EUsrExp_EEPROM_ByteRead2Err, // 25
        EUsrExp_EEPROM_BytesReadErr,	// 26
        EUsrExp_EEPROM_DoubleWorWritedErr, // 27
        EUsrExp_EEPROM_RuleStructureErr, // 28
        EUsrExp_EEPROM_StartTransErr, // 29
        EUsrExp_EEPROM_TransOneByteErr,	// 30
        EUsrExp_EEPROM_TransOneByte2Err, // 31
        EUsrExp_TOUCH_Btn_Stablize1Err, // 32
        EUsrExp_TOUCH_Btn_Stablize2Err, // 33
        EUsrExp_USB_CtrlTrfTxServiceErr, // 34
        EUsrExp_USB_CtrlTrfTxService2Err, // 35
        EUsrExp_PCInf_UserSimulatedErr, // 36
    }

    /// <summary>
    /// USER_LEVEL = 0 through DEBUG_LEVEL = 3.
    /// </summary>
    public enum TlogLevel
    {
        USER_LEVEL,
        APPLICATION_LEVEL,
        DRIVER_LEVEL,
        DEBUG_LEVEL,
    }

    public enum TTemperatureSensor
    {
        EPressTop,
        EPressBottom,
        ERoastTop,
        ERoastBottom,
        EOnBoardTemperature,
        /// <summary>
        /// Equals 5, the number of sensors above it, so it can size an array indexed by this enum.
        /// </summary>
        ETotalNumberOfTempSensors
    }

    /// <summary>
    /// Sixteen channels numbered 0 to 15, as the comments show.
    /// </summary>
    public enum ThermocoupleChanels
    {
        Kicker_Mtr,      //0
        Kneader_Mtr,     //1
        Base_Plate,      //2
        Press_Btm,       //3
        Sweeper,         //4
        Water_Pmp,       //5
        Triac2,          //6
        Adam7_Un,        //7
        Roast_Btm,       //8
        Flour_Mtr,       //9
        Side_Wall,       //10
        Roast_Top,       //11
        VT,              //12
        Press_Top,       //13
        Press_Mtr,       //14
        MainBoard,       //15
    }

    /// <summary>
    /// These values differ from ThermocoupleChanels for the same names, for example Press_Btm is 0
    /// here but 3 there. Casting between the two enums does not preserve the channel.
    /// </summary>
    public enum iTorTempChannels
    {
        Press_Btm           = 0,
        Press_Top           = 1,
        Roast_Btm           = 2,
        Roast_Top           = 3,
        MainBoard           = 4
    }

    /// <summary>
    /// RECIPE_PIZZA takes 2 implicitly; the last two members are set explicitly, so the range 3 to
    /// 127 is unused.
    /// </summary>
    public enum eGlobalRecipeID
    {
        RECIPE_RESERVED,        // 0
        RECIPE_ROTI,            //1
        RECIPE_PIZZA,
        RECIPE_PURI = 128,
        RECIPE_DOUGHBALL = 192
    }

    /// <summary>
    /// MODE_INVALID is 0, so a zero-initialised value reads as invalid.
    /// </summary>
    public enum tMode
    {
        MODE_INVALID = 0,
        MODE_PRODUCTION,
        MODE_DEVELOPMENT,
        MODE_USER,
        MODE_AMBIENT,
    }

    /// <summary>
    /// FREQUENCY_MAX_NUM is 3, one past the last real setting.
    /// </summary>
    public enum eFrequency
    {
        FREQUENCY_NOT_VALID,        // 0 
        FREQUENCY_50HZ,         //1
        FREQUENCY_60HZ,         //2
        FREQUENCY_MAX_NUM       //3
    }

    /// <summary>
    /// VOLTAGE_UNKNOWN (3) is a real member, distinct from VOLTAGE_NOT_VALID (0); VOLTAGE_MAX_NUM
    /// is 4.
    /// </summary>
    public enum eVoltage
    {
        VOLTAGE_NOT_VALID,      //0
        VOLTAGE_220V,           //1
        VOLTAGE_110V,           //2
        VOLTAGE_UNKNOWN,        //3
        VOLTAGE_MAX_NUM         //4
    }

    /// <summary>
    /// UI_IDLE = 0 through UI_PWR_CFG = 6.
    /// </summary>
    public enum eUIViewID
    {
        UI_IDLE,
        UI_SPLASH,
        UI_MAIN,
        UI_NOTIFICATION,
        UI_WIFI,
        UI_NOTIFY,
        UI_PWR_CFG

    }

    /// <summary>
    /// The first byte of an EChangeDisplay command.
    /// </summary>
    public enum eViewAttributes
    {
        /// <summary>
        /// eVA_Notify is 0 and eVA_Hide is 1.
        /// </summary>
        eVA_Notify,
        eVA_Hide
    }

    /// <summary>
    /// Byte positions in a notification's EChangeDisplay data: attribute, view, a spare byte and a
    /// 4-byte timeout come first, then the 2-byte type, then the text.
    /// </summary>
    public enum eUIViewDataByteIndex
    {
        /// <summary>
        /// Attribute, view, spare byte and timeout fill offsets 0 to 6, so the type starts at 7.
        /// </summary>
        NOTIFY_TYPE = 7,
        /// <summary>
        /// Two type bytes at 7 and 8 put the text at offset 9.
        /// </summary>
        NOTIFY_TEXT_START = 9
    }

    /// <summary>
    /// FLOUR_RESERVED = 0, then 1 to 11 in declaration order.
    /// </summary>
    public enum eGlobalFlourID
    {
        FLOUR_RESERVED=0,
        FLOUR_AASHIRVAAD,
        FLOUR_PILLSBURY_SUJATA,
        FLOUR_PILLSBURY_SUJATA_MULTIG,
        FLOUR_PILLSBURY_SUJATA_GOLD,
        FLOUR_AASHIRVAAD_MULTIG,
        FLOUR_AASHIRVAAD_SELECT,
        FLOUR_ELEPHANT_GOLD_CHAKKI,
        FLOUR_GREWAL_CHAKKI,
        FLOUR_ALBAKER_CHAPATTI,
        FLOUR_ALBAKER_GOLD,
        FLOUR_ALBAKER_FRESH

    }

    /// <summary>
    /// NOTIF_ERROR = 0, NOTIF_CONFIRMATION = 1, NOTIF_DEBUG = 2.
    /// </summary>
    public enum eNotificationType
    {
        NOTIF_ERROR,
        NOTIF_CONFIRMATION,
        NOTIF_DEBUG,
    }

    public enum eNotifyTextItems
    {
        NOTIFY_DoughStuck,          //0
        NOTIFY_RotiStuck,
        /// <summary>
        /// Keeps position 2 occupied so every later item keeps its value.
        /// </summary>
        NOTIFY_Unused,
        NOTIFY_Suspend,
        NOTIFY_Cooling,             //4
        NOTIFY_NoWater,
        NOTIFY_RotiDoorClosed,
        NOTIFY_KneaderDoorOpen,
        NOTIFY_DoughMakingFail,
        NOTIFY_KickRecovFail,       //9
        NOTIFY_LiquidReverseEmpty,
        NOTIFY_NoFlour,
        NOTIFY_FlourJam,
        NOTIFY_NoKneaderContainer,
        NOTIFY_NoKickerPad,         //14
        NOTIFY_NoRollerFound,
        NOTIFY_KNCntNotPropMount,
        NOTIFY_PoweringDown,
        NOTIFY_CleaningMode,
        NOTIFY_StartupFailed,       //19
        NOTIFY_DoughDetected,
        NOTIFY_Completed,
        NOTIFY_VTCannotReachHome,
        NOTIFY_KickerCannotReachHome,
        NOTIFY_PressCannotReachHome,//24
        NOTIFY_SweeperCalFailure,
        NOTIFY_VTrayCalFailure,
        NOTIFY_KickerCalFailure,
        NOTIFY_PressCalFailure,
        NOTIFY_FlourTunnelBlockage, //29
        NOTIFY_PleaseWait,
        NOTIFY_RTDFailure,
        NOTIFY_ThermalFuse,
        NOTIFY_HeaterError,
        NOTIFY_PuriOut,             //34
        NOTIFY_SizeFeedback,
        NOTIFY_FirmwareReleaseNote,
        NOTIFY_KickerPossibleStuck, //37
        NOTIFY_PizzaOut,                // 38
        NOTIFY_FirstDispenseCycle,      // 39
        NOTIFY_RecipeFlourSelection,    // 40
        NOTIFY_ThermalWarning, // 41
        NOTIFY_ThermoStatOpen, // 42
        NOTIFY_ThermalFuseImminent, // 43
        NOTIFY_RecipeFlourSelectionFtpo, // 44
        NOTIFY_4inchWarning, //45
        /// <summary>
        /// Last member, value 46.
        /// </summary>
        NOTIFY_NoText // 46
    }
        
    
    /// <summary>
    /// The self tests take 0 to 6 and ETotalNumOfSelfTests is 7. The reliability tests follow from
    /// 8, so the two groups share one numbering.
    /// </summary>
    public enum TTestCase
    {
        EVTSelfTest,
        ESweeperSelfTest,
        EKickerSelfTest,
        EPressSelfTest,
        EHeatersSelfTest,
        EFlourMotorSelfTest,
        EKneaderSelfTest,
        /// <summary>
        /// Counts the seven self tests above; the members after it continue counting from 8.
        /// </summary>
        ETotalNumOfSelfTests,

        //Reliability Test:
        EFlourMotorReliTest,
        EKickerMotorReliTest,
        ESweeperMotorReliTest,
        EVTMotorReliTest,
        EPressReliTest,
        EKneaderReliTest,
        EKneadingCycleReliTest,
        EDryRunTest,
        EWetRunTest,
        EKrVtReliTest,
        EDoughTranferReli,
        EPOST,            //Power On Self Test
        /// <summary>
        /// Value 20, one past EPOST (19); it counts every member above, including
        /// ETotalNumOfSelfTests.
        /// </summary>
        ETotalNumberOfTests
    }

    public enum TTestStep
    {
        /// <summary>
        /// Set to -1 so that ETestStep1 becomes 0, allowing the steps to be used as zero-based
        /// indexes.
        /// </summary>
        ETestNotStarted = -1,
        ETestStep1,
        ETestStep2,
        ETestStep3,
        /// <summary>
        /// Value 3, the number of steps from ETestStep1 to ETestStep3.
        /// </summary>
        EMaxTestSteps
    }


}
