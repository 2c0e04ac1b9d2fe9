/*
 * Declares shared types for the iTor11QALibrary namespace: one delegate signature and a set of
 * enums that name keys, value types, states, opcodes and settings. None of these types contains
 * logic. Enum values follow declaration order starting at zero, except TItorMessageOpCode,
 * TKneaderSpeed and TItorProtocolPacketIndexes, which set some values explicitly. TRmsParam is the
 * only enum backed by byte rather than int. Because most values are implicit, inserting, removing
 * or reordering a member renumbers every member after it.
 */
namespace iTor11QALibrary
{
    /// <summary>
    /// Any method with this exact signature can be bound to it. It returns a bool, and the two ref
    /// parameters let the bound method replace the caller's UserPermissionInfo and hardware
    /// revision string. As C# requires for ref arguments, the caller must assign both variables
    /// before the call.
    /// </summary>
    public delegate bool ParseJsonFile(string permissionFile, ref UserPermissionInfo aUserPerm, string fileNameToSave, bool saveFile, ref string hardwareRevision);

    /// <summary>
    /// Every member gets an implicit value from its position: EValidationStatus is 0 and
    /// EPowerToggle is 120, across 121 members. Members use mixed naming styles, but every member
    /// is numbered the same way, so a new key should be appended at the end so existing values stay
    /// the same.
    /// </summary>
    public enum NKey
    {
        EValidationStatus,
        EAdaptiveStatus,
        EPowerOnStatus,
        EVersionNum,
        ESerialNum,
        ERotiMeter,
        ELoadCellSensitivty,
        EAdaptiveCalCoff,
        EAdaptiveEnables,
        ESizeOffset,
        EIdealSetting,
        EMachineName,
        EFlrLevelStatus,
        EWtrLevelStatus,
        MachineInfoKey,
        TemperatureInfoKey,
        /// <summary>
        /// NullKey is an ordinary member with value 16. Unlike a null reference, the compiler gives
        /// it no special meaning.
        /// </summary>
        NullKey,
        ETempSetPoint,
        ETemperatureControlStatus,
        ETempPressTop,
        ETempPressBtm,
        ETempRoastTop,
        ETempRoastBtm,
        ETempOnBoard,
        ESetTempPressTop,
        ESetTempPressBtm,
        ESetTempRoastTop,
        ESetTempRoastBtm,
        EIsPressTopHeaterOn,
        EIsPressBtmHeaterOn,
        EIsRoastTopHeaterOn,
        EIsRoastBtmHeaterOn,
        PositionInfoKey,
        EPressPosition,
        EKickerPosition,
        EVtPosition,
        ESweeperPosition,
        RpmInfoKey,
        EKneaderRpm,
        EVtRpm,
        EKickerRpm,
        ESweeperRpm,
        EPressRpm,
        EKneaderDir,
        EVtDir,
        EKickerDir,
        ESweeperDir,
        EPressDir,
        EFanCtrl,
        motorMoveKey,
        MotorID,
        MotorMotionState,
        MotorKnSpeed,
        gblSettingUpdate,
        recipeSettingUpdate,
        motorStopKey,
        motPosMov,
        StopReason,
        ESetSerialAndNameSts,
        calibrateMotorKey,
        CalibrateMotorResult,
        gblSettingReadKey,
        gblSettingKey,
        gblSettingVal,
        EDoorStatus,
        ESwitchStatus,
        ETouchButtonStatus,
        sysStatusKey,
        AcPowerStatus,
        UsbQueCount,
        FlourLevelMv,
        motorlogctrl,
        motordata,
        motorctrldata,
        cleanTubeStatusKey,
        cleanTubeStatus,
        rms,
        server,
        wifi,
        serverip,
        serverport,
        ssid,
        ssidpwd,
        rmsssid,
        rmsssidpwd,
        rmsflag,
        rmsmac,
        mac,
        rmsfwversion,
        rmsfwversion1,
        flag,
        rssi,
        rmsrssi,
        checksum,
        kneaderadaptivekey,
        knadaptiveakey,
        knadaptiveskip1,
        knadaptiverpm,
        knadaptiveskip2,
        knadaptiveloadcell,
        knadaptiveloadcellma,
        knadaptiveskip3,
        flourfull,
        flourempty,
        waterempty,
        frontdooropen,
        sidedooropen,
        limitswitchstatus,
        flourcalibrationlevellimits,
        ESensorStatus,
        heater,
        warmingupstatus,
        recipeGroup,
        recipeSettingKey,
        recipeSettingVal,
        assignHwId,
        itorsystemstate,
        rmsawsconnect,
        rmsawsconnected,
        machinestate,
        /// <summary>
        /// EPowerToggle is the last member and has value 120. Keys appended after it take 121 and
        /// up without shifting anything.
        /// </summary>
        EPowerToggle
    }

    /// <summary>
    /// NType has 38 implicitly numbered members, from EBYTE = 0 to sensorStatus = 37. Since
    /// default(NType) is EBYTE, an unassigned NType field reads as EBYTE and not as "no type".
    /// </summary>
    public enum NType
    {
        EBYTE,
        EINT,
        EUINT,
        EBOOL,
        EFLOAT,
        ECHRARR,
        ECHAR14,
        ECHAR13,
        ECHAR12,
        EMOTORDATA,
        EINTARR,
        MachineInfo,
        TempInfo,
        EINT16,
        EUINT16,
        PositionInfo,
        RpmInfo,
        motorMoveInfo,
        motorStopInfo,
        motPosMovInfo,
        calibrateMotorInfo,
        gblSettingReadInfo,
        sysStatusInfo,
        cleanTubeStatusInfo,
        rmsinfo,
        wifiinfo,
        serverinfo,
        macinfo,
        rmsfwinfo,
        flaginfo,
        ssidinfo,
        ssidpwdinfo,
        rssiinfo,
        ipaddr,
        macaddr,
        kneaderadaptiveinfo,
        flourcalibrationlevellimitsInfo,
        /// <summary>
        /// sensorStatus is the last member and has value 37.
        /// </summary>
        sensorStatus
    }

    /// <summary>
    /// OBJECT_TYPE lists 17 object kinds, numbered 0 to 16, followed by a terminating member.
    /// </summary>
    public enum OBJECT_TYPE
    {
        OBJECT_TYPE_PCBA,
        OBJECT_TYPE_RMS,
        OBJECT_TYPE_CAPTOUCH,
        OBJECT_TYPE_FLOUR_SENSOR,
        OBJECT_TYPE_KN_PLATE_ASSY,
        OBJECT_TYPE_VT_ASSY,
        OBJECT_TYPE_PRESS_ASSY,
        OBJECT_TYPE_PANS_PRESS_BTM_ASSY,
        OBJECT_TYPE_PANS_PRESS_TOP_ASSY,
        OBJECT_TYPE_PANS_ROAST_BTM_ASSY,
        OBJECT_TYPE_PANS_ROAST_TOP_ASSY,
        OBJECT_TYPE_SWEEPER_ASSY,
        OBJECT_TYPE_DOCK_ASSY,
        OBJECT_TYPE_KICKER_ASSY,
        OBJECT_TYPE_COUNTRY_CODE,
        OBJECT_TYPE_COVER_VT,
        OBJECT_TYPE_THERMAL_PROTECTION,
        /// <summary>
        /// OBJECT_TYPE_MAX_NUM has value 17, which equals the number of members before it. It can
        /// therefore size a per-type array or bound a loop. It stays correct only if new kinds are
        /// inserted before it.
        /// </summary>
        OBJECT_TYPE_MAX_NUM
    }

    /// <summary>
    /// TAdaptiveSystemKey has 16 members, numbered 0 (EAdpKneadingStart) to 15 (EAdpPressData).
    /// </summary>
    public enum TAdaptiveSystemKey
    {
        EAdpKneadingStart,
        EAdpRpm,
        EAdpRpmMA,
        EAdpIngredientInputs,
        EAdpCorrectionValues,
        EAdpIngredientAdjustments,
        EAdpDeviation,
        EAdpData1,
        EAdpData2,
        EAdpData3,
        EAdpKneadingEnd,
        EAdpStrainValue,
        EAdpStrainRawValue,
        EAdpCalibrationData,
        EAdpRotiData,
        EAdpPressData
    }

    /// <summary>
    /// TBVTTestCases has 43 implicitly numbered members. The idle entry comes first and a count
    /// entry comes last.
    /// </summary>
    public enum TBVTTestCases
    {
        /// <summary>
        /// EVBT_Idle is 0, so it is also the default value of an unassigned TBVTTestCases variable.
        /// </summary>
        EVBT_Idle,
        EBVT_EFanOne,
        EBVT_FanTwo,
        EBVT_FlourMotor,
        EBVT_EKneaderMotor,
        EBVT_VTMotorEnd,
        EBVT_VTMotorHome,
        EBVT_KickerMotorEnd,
        EBVT_KickerMotorHome,
        EBVT_SweeperMotorEnd,
        EBVT_SweeperMotorHome,
        EBVT_RollerMotor,
        EBVT_WaterMotorEnd,
        EBVT_WaterMotorHome,
        EBVT_OilMotorEnd,
        EBVT_OilMotorHome,
        EBVT_PressEnd,
        EBVT_PressHome,
        EBVT_PressTop,
        EBVT_PressBottom,
        EBVT_RoastTop,
        EBVT_RoastBottom,
        EBVT_FlourEnc,
        EBVT_KneaderEnc,
        EBVT_SweeperEnc,
        EBVT_VTEnc,
        EBVT_VTLS,
        EBVT_KickerEnc,
        EBVT_KickerLS,
        EBVT_PressEnc,
        EBVT_PressLS,
        EBVT_WaterLevelSen,
        EBVT_RotiDoorSen,
        EBVT_KneaderDoorSen,
        EBVT_Temp_PressTop,
        EBVT_Temp_PressBottom,
        EBVT_Temp_RoastTop,
        EBVT_Temp_RoastBottom,
        EBVT_Temp_Room,
        EBVT_PhaseDetect,
        EBVT_LCDCapTouch,
        /// <summary>
        /// EBVT_AllTestPass has value 41.
        /// </summary>
        EBVT_AllTestPass,
        /// <summary>
        /// EBVT_TotalNumberOfTests has value 42, which counts every member before it, including
        /// EVBT_Idle and EBVT_AllTestPass. Any new case must go before this member to keep that
        /// count true.
        /// </summary>
        EBVT_TotalNumberOfTests
    }

    /// <summary>
    /// EFirmware is 0 and EEeprom is 1. EFirmware is also the default value.
    /// </summary>
    public enum TCheckSum
    {
        EFirmware,
        EEeprom
    }

    /// <summary>
    /// TDispense has four members numbered 0 to 3 in the order shown: water, flour, oid, oil.
    /// </summary>
    public enum TDispense
    {
        water,
        flour,
        oid,
        oil
    }

    /// <summary>
    /// TDoughCenterState has five states, numbered 0 to 4. default(TDoughCenterState) is idle.
    /// </summary>
    public enum TDoughCenterState
    {
        idle,
        readingDoughPosition,
        movingToHome,
        movingToDoughPosition,
        movingBackToHome
    }

    /// <summary>
    /// TGlobalSettingKey has 161 members, all numbered by position. EPSK_RecipeFlourSelection is 0
    /// and the terminating EMaxSettingKeys is 160. The prefixes EPSK_, EGSK_ and ERSK_ are mixed
    /// together, and none of them changes the numbering.
    /// </summary>
    public enum TGlobalSettingKey
    {
        EPSK_RecipeFlourSelection,
        EPSK_PowerDownReason,
        EGSK_FanDelayOffAfterTransfer,
        EGSK_FanDelayOnAfterTurnOff,
        EGSK_RateRoastStage3,
        EPSK_StandbySelection,
        EPSK_WaterPipeFillTime,
        EGSK_PressObstacleCurrentThreshold,
        EGSK_SweeperObstacleCurrentRatio,
        EPSK_WifiConfigureStatus,
        EGSK_KickerObstacleCurrentRatio,
        EGSK_VtObstacleCurrentThres,
        EPSK_TemperatureThesholds,
        EPSK_OilPipeFillTime,
        EGSK_PressRotiPressingRate,
        EGSK_SysKneaderRate1,
        EGSK_KneaderSizeEstimateRate,
        EGSK_DispensingRate,
        EGSK_SysKneaderRate4,
        EGSK_SysVTCalibrate,
        EGSK_SysSweeperCalibrate,
        EGSK_SysKickerCalibrate,
        EGSK_SysPressCalibrate,
        EPSK_VTDispensingPositionOffsetFromEnd,
        EGSK_KickerFastEjectSpeed,
        ERSK_MinStabilityTime,
        ERSK_HardnessThresholdForRollerRun,
        /// <summary>
        /// EGSK_UnusedKey2 still takes value 27, the same as any other member. Removing it, or any
        /// other member, would lower every later key by one.
        /// </summary>
        EGSK_UnusedKey2,
        EGSK_VTUppercountLimit,
        EPSK_VTDoughPickupOffsetFromEnd,
        EPSK_VTKneadingPosOffsetFromEnd,
        EPSK_VTBallFormationStepSize,
        EGSK_SweeperConsoleRate,
        EGSK_KneaderRate,
        EGSK_SweeperUppercountLimit,
        EPSK_EnableDetectionFlags,
        EGSK_SweeperDoughTapPosBack1,
        EGSK_SweeperDoughTappingPosition2,
        EGSK_SweeperDoughTapPosBack2,
        EGSK_SweeperDoughTappingPosition3,
        EGSK_SweeperDoughTapBack3Speed,
        EPSK_SweeperDoughPositionOffsetFromEnd,
        EGSK_RollerDutyCycle,
        EPSK_RollerFastDutyCycle21,
        EPSK_RollerFastDutyCycle24,
        EPSK_RollerFastDutyCycle30,
        EPSK_RollerFastDutyCycle32,
        EPSK_RollerFastDutyCycle40,
        EGSK_RollerSlowDownDutyCycle,
        EGSK_RollerSlowDownSweeperPositionTap3,
        EGSK_RollerStopSweeperPositionTap3,
        ERSK_RollerDutyCycleTapBack3,
        EGSK_RollerStartSweeperPositionTapBack3,
        EGSK_RollerStopSweeperPositionTapBack3,
        EGSK_SweeperTapBackDelay,
        EGSK_WaitTimeAfterKneading,
        EGSK_UnusedKey3,
        EGSK_UnusedKey4,
        EGSK_KickerUppercountLimit,
        EGSK_KickerSweepTapPosition,
        EGSK_KickerNudgPosition1,
        EGSK_KickerNudgPosition2,
        EPSK_KickerRoastPostion,
        EGSK_KickerRotiOutPostion,
        EGSK_PressHoldTimeAdjustOnSmallRoti,
        EPSK_SizeFeedback,
        EPSK_AdjustSizeOnFeedback,
        EGSK_SizeOffsetAdjustOnBigRoti,
        EGSK_HardnessOffsetAdjustOnSmallRoti,
        ERSK_PressDoughTappingPosition,
        EGSK_PressStage1Position,
        EGSK_PressStage2Position,
        EGSK_PressConsoleDutyCycle,
        EGSK_OilAdjustOnSmallRoti,
        EGSK_PressLowerCountLimit,
        EPSK_PressKickerTopLevelOffsetFromEnd,
        EGSK_UnusedKey0,
        EGSK_UnusedKey5,
        EGSK_UnusedKey6,
        EGSK_SweeperNudgeRate,
        EGSK_AdaptiveRegressionThresholdLow,
        EGSK_UnusedKey7,
        EGSK_UnusedKey8,
        EPSK_GlobalLogSetting,
        ERSK_RecipeCalFactor,
        ERSK_IdealHardnessBandCenter,
        EGSK_DistanceToBandEdgeForHistoric,
        ERSK_RollerStopSweeperPositionCenter,
        ERSK_RollerDutyCycleCenter,
        EPSK_EnableRateControlLogging,
        EGSK_MeasuringTimeForSizeDetection,
        ERSK_TargetDoughBallWeight,
        EGSK_BandForDoughBallWeight,
        ERSK_RoastStage1Position,
        ERSK_RoastStage1HoldTime,
        ERSK_RoastStage2Position,
        ERSK_RoastStage2HoldTime,
        ERSK_RoastStage3Position,
        ERSK_RoastStage3HoldTime,
        ERSK_HardnessRejectBandHigh,
        ERSK_HardnessRejectBandLowOne,
        ERSK_SizeRejectBandHigh,
        ERSK_SizeRejectBandLowOne,
        EGSK_SizeFeedbackScreenTimeout,
        EGSK_HeatStabilizationTime,
        EGSK_DoughDetectionThreshold,
        EGSK_StirrerDetectionThreshold,
        EGSK_HardnessAveragingTime,
        ERSK_PressStage1HoldTimeOverride,
        EGSK_OffsetMeasurementTime,
        EGSK_StirrerDetectionTime,
        EGSK_PressRecalibrationThreshold,
        EPSK_FlourDispensingTimeThreshold,
        ERSK_PressHoldTimeThickLvl1,
        ERSK_PressHoldTimeThickLvl2,
        ERSK_PressHoldTimeThickLvl3,
        ERSK_PressHoldTimeThickLvl4,
        ERSK_PressHoldTimeThickLvl5,
        ERSK_PressHoldTimeThickLvl6,
        ERSK_PressHoldTimeThickLvl7,
        ERSK_PressHoldTimeThickLvl8,
        ERSK_PressOverTravelThickLvl1,
        ERSK_PressOverTravelDelta,
        ERSK_PressOverTravelMin,
        ERSK_PressStage1HoldTimeThickLvl1,
        ERSK_PressStage1HoldTimeDelta,
        ERSK_PressStage1HoldTimeMax,
        ERSK_DelayToStopKneader,
        EPSK_PressTopTemp,
        EPSK_PressBottomTemp,
        EPSK_RoastTopTemp,
        EPSK_RoastBottomTemp,
        EPSK_FlourCompartments,
        EPSK_WaterDispenseTime,
        ERSK_ExtraRoastTimeConstStage3,
        ERSK_RecipeOilAdditionOnLevel,
        ERSK_RecipeOilConstantMs,
        EPSK_RecipeRoastLevel,
        EPSK_RecipeThicknessLevel,
        EPSK_RecipeOilLevel,
        ERSK_RollerToSweeperBackDelay,
        ERSK_CalFactorAdjust,
        ERSK_SizeOffsetAdjust,
        ERSK_HardnessOffsetAdjust,
        ERSK_MinTractionTime,
        ERSK_MaxTractionTime,
        ERSK_MaxAllowedHardness,
        ERSK_TractionThreshold,
        ERSK_ExtraRoastTimeConstStage2,
        EPSK_RecipeRotiCount,
        ERSK_HardnessRejectBandLowTwo,
        ERSK_SizeRejectBandLowTwo,
        EPSK_BigRotiAdjustValue,
        EPSK_FactoryRotiCount,
        ERSK_RoastBottomTempDelta,
        ERSK_PressBottomTempDelta,
        ERSK_WaterDispenseTimeDelta,
        ERSK_PressTopTempDelta,
        ERSK_MinRollerDutyCycle,
        ERSK_RoastTopTempDelta,
        /// <summary>
        /// EMaxSettingKeys is 160, the number of setting keys declared before it. New keys belong
        /// above it so that it still equals the count.
        /// </summary>
        EMaxSettingKeys
    }

    /// <summary>
    /// TImageHeader's three header members (0 to 2) come before the three image members (3 to 5),
    /// in the same MCU, pristine, update order. So adding 3 to a header value gives the matching
    /// image value: for example, INVALIDATE_MCU_HEADER 0 maps to INVALIDATE_MCU_IMG 3.
    /// </summary>
    public enum TImageHeader
    {
        INVALIDATE_MCU_HEADER,
        INVALIDATE_PRISTINE_HEADER,
        INVALIDATE_UPDATE_HEADER,
        INVALIDATE_MCU_IMG,
        INVALIDATE_PRISTINE_IMG,
        INVALIDATE_UPDATE_IMG
    }

    /// <summary>
    /// TItorMessageOpCode numbers from 1 up to 113 without gaps, then jumps to a second block at
    /// 240 to 243. Every value fits in one byte.
    /// </summary>
    public enum TItorMessageOpCode
    {
        /// <summary>
        /// Because numbering starts at 1, the value 0 has no name. default(TItorMessageOpCode) is
        /// therefore 0, and it matches no opcode.
        /// </summary>
        EConnectHandshakeInit = 1,
        EConnectHandshakeComplete,
        ESystemInitPacketWithVersionAndSerial,
        ESystemImmediateStop,
        /// <summary>
        /// EUnused00 takes value 5 and holds its place like the later EUnusedNN members. Removing
        /// any of them would shift every opcode after it.
        /// </summary>
        EUnused00,
        EmotorMove,
        EMotorStop,
        EMotorMoveToPosition,
        EPressMotorMoveToPosition,
        EPressCalibrate,
        EKneaderCalibrate,
        EMotorStatus,
        ESensorStatus,
        EUnused01,
        ETemperatureControl,
        ETemperatureStatus,
        EKneaderMove,
        EKneaderStop,
        EKneaderSpeedStatus,
        EPressMove,
        EPressStop,
        EGlobalSettingRead,
        EGlobalSettingUpdate,
        ERecipeFlourSelect,
        EUnused03,
        ECycleFlourDispense,
        ECycleWaterDispense,
        ECycleOilDispense,
        ECycleKneading,
        ECycleTransferDough,
        ECyclePress,
        ECycleRoast,
        ECycleRotiTransferOut,
        ECycleRotiRoastTransfer,
        ECyclePressAndRoastComplete,
        EFanControl,
        ELogCommand,
        EAdvancedPINStatus,
        EAdvancedPINSet,
        ESettingsResetToDefault,
        EWaterOilPWMRun,
        ELogExecutionProfileData,
        ELogTestStepExecutionData,
        ELogAdaptiveKneadingData,
        EExecuteSelfTest,
        EStopSelfTest,
        ETestExecutionOneCycleComplete,
        EDcMotorCaibrate,
        EReadExpectedMeasurementDataset,
        ESelfTestVTEncoder,
        ECompleteCycleTransferDough,
        EExecuteDryRunTest,
        EOneClickRoti,
        EUnused04,
        EUnused05,
        EFirmwareSystemInfo,
        EWriteSerialNumber,
        EUnused06,
        EUnused07,
        EUnused08,
        EUnused09,
        EUnused0A,
        EItorSystemStates,
        ERotimakingRunningFromMachine,
        EKnCurrentCapture,
        ESaveLoadCellSensitivity,
        EEnableAdaptive,
        ETouchButtonsStatus,
        ESimulateSystemHang,
        EDcMotorEncoderRead,
        EDcMotorRpmRead,
        ESimulateExepction,
        ERateControlData,
        ELoggingEnDisCom,
        EPIDGainsCom,
        EGetSettingsHistory,
        EGetAdaptiveHistory,
        EGetRotiStats,
        EGetBatchInfo,
        EUpdateBatchInfo,
        ENewBatchStarted,
        EMotorCtrlData,
        ESaveAdaptiveCalFactor,
        EEstimateSize,
        ESaveFlourLevelLimits,
        ESaveHardnessOffset,
        EResetPressCalibration,
        EResetVtCalibration,
        EResetStableCurrent,
        EEepromRead,
        EEepromWrite,
        ERmsGetParam,
        ERmsSetParam,
        ESaveSizeOffset,
        EFrontPanelCtrl,
        EAdcData,
        EFlashRead,
        ESettingsDump,
        EWarmingUpStatus,
        EBootLoaderTestCmd,
        EResetRevInfo,
        EGetRevInfo,
        ESetRevInfo,
        ESubSysMinLogSevLevRead,
        ESubSysMinLogSevLevUpdate,
        ESetDispensingSlopes,
        EGetDispensingSlopes,
        EChangeDisplay,
        EModeRead,
        EModeUpdate,
        ERmsAWSConnect,
        EDoughAndRotiMakeControl,
        ERestartAdaptive,
        /// <summary>
        /// The explicit 240 restarts the count. ERestartAdaptive above is 113, so values 114 to 239
        /// have no name, and EGetTempInfo, ECleanTube and ECheckSum become 241, 242 and 243.
        /// </summary>
        ESetTemp = 240,
        EGetTempInfo,
        ECleanTube,
        /// <summary>
        /// ECheckSum has value 243. Any member added after it would take 244.
        /// </summary>
        ECheckSum
    }

    /// <summary>
    /// Byte positions in a received measurement-dataset report: the packet index, the packet
    /// count, then the measurement type, with the values after it.
    /// </summary>
    public enum TItorProtocolPacketIndexes
    {
        /// <summary>
        /// All three values are explicit, so reordering these members does not move the positions.
        /// Positions 0 and 1 have no member here.
        /// </summary>
        PACKETINDEX = 2,
        PACKETCOUNT = 3,
        TESTCASEID = 4
    }

    /// <summary>
    /// TItorSystemState has 22 states, numbered 0 (EItorStarting) to 21 (EItorCooling).
    /// default(TItorSystemState) is EItorStarting.
    /// </summary>
    public enum TItorSystemState
    {
        EItorStarting,
        EItorPOSTMode,
        EItorWaitPowerOn,
        EItorInitMode,
        EItorCalibrateMode,
        EItorKickerDetectMode,
        EItorCleaningMode,
        EItorIdle,
        EItorRotiMakingMode,
        EItorPaused,
        EItorSuspendedMode,
        EItorSleepMode,
        /// <summary>
        /// EItorUSBDisconnected has value 12.
        /// </summary>
        EItorUSBDisconnected,
        EItorNotValid,
        EItorMachineError,
        EItorFirmwareUpdate,
        EItorStartingUp,
        EItorPowerSaver,
        EItorStandby,
        EItorWaitPowerOn2,
        EItorInitializing,
        EItorCooling
    }

    /// <summary>
    /// TKickerState has 19 states, numbered 0 (EKickerReady) to 18 (EKickerPuriOutBack).
    /// </summary>
    public enum TKickerState
    {
        EKickerReady,
        EKickerPass1,
        EKickerPass1Home,
        EKickerPass2,
        EKickerPass2Home,
        EKickerPassStickZoneDetect3,
        EkickerPass4,
        EKickerSendDataRostPositioning,
        EKickerSendDataOutPositioning,
        EKickerRotiOut,
        EKickerRotiOutBack,
        EKickerStuckError,
        EKickerWaitForPress,
        EKickerSweepingPosition,
        EKickerSweepingPositionHome,
        EKickerPuriOut1,
        EKickerPuriOut2,
        EKickerPuriOut3,
        EKickerPuriOutBack
    }

    /// <summary>
    /// TKneaderPWMState has 13 states, numbered 0 (EKneaderIdle) to 12 (EKneaderStopped).
    /// </summary>
    public enum TKneaderPWMState
    {
        EKneaderIdle,
        EKneaderPWMWaitingForPhaseToStart,
        EKneaderPWMWaitingForPhaseToStop,
        EKneaderPWMWaitingForPhaseToStartPWM,
        EKneaderPWMWaitingForTimerToStartPWM,
        EKneaderPWMWaitingForTimerToStop,
        EKneaderRunning100Percent,
        EKneaderPWMInOffState1,
        EKneaderPWMInOffState2,
        EKneaderPWMInOnState1,
        EKneaderPWMInOnState2,
        EKneaderWaitingEncToStop,
        EKneaderStopped
    }

    /// <summary>
    /// Speeds start at 1, so EKnSpeedN equals N, from 1 to 5. default(TKneaderSpeed) is 0, which is
    /// not a named speed, so an unset field must be assigned before use.
    /// </summary>
    public enum TKneaderSpeed
    {
        EKnSpeed1 = 1,
        EKnSpeed2,
        EKnSpeed3,
        EKnSpeed4,
        EKnSpeed5
    }

    /// <summary>
    /// TKneaderState has six states: EReady is 0 and EKneadingAborted is 5.
    /// </summary>
    public enum TKneaderState
    {
        EReady,
        EKneadingFlrDispense,
        EKneadingDoughPickStage,
        EAdaptiveConsistencyCheck,
        EKneadingBallFormationStage,
        EKneadingAborted
    }

    /// <summary>
    /// TKneadingSystemState has 31 states, numbered 0 (EKneadingSubSystemIdle) to 30
    /// (EKneadingSuspended).
    /// </summary>
    public enum TKneadingSystemState
    {
        EKneadingSubSystemIdle,
        EKneadingSubSystemReady,
        EMeasureLoadCellOffset,
        EEstimateBaseline,
        ECheckSweeper,
        EPositionedVt,
        EPositionedSw,
        EVTPositionedForDoughDetect,
        EDoughDetect,
        EStirrerDetect,
        EStirrerDetectFallback,
        EFlourDispensed,
        ELiquidPipesFiled,
        EDispensingOil,
        EKneadingDone,
        EVTPositionedForSweeping,
        EVTPositionedForAbort,
        EKneadingSubSystemReadyToTransfer,
        EDoughTransferDone,
        ETransferringToTappingPosDone,
        ETransferringDone,
        EKneadingSubSystemError,
        EDoughStuckErrorRecovery,
        EFlourWaterDoorDone,
        EDoughPrepared,
        EDoughFailedRecovery,
        ESwpKrDetect,
        ESwpKrDetectHome,
        ESwpKrDetecFailed,
        EKNContainerDone,
        EKneadingSuspended
    }

    /// <summary>
    /// EWaterTube is 0 and EOilTube is 1.
    /// </summary>
    public enum TLiquidTube
    {
        EWaterTube,
        EOilTube
    }

    /// <summary>
    /// TLogDataType has four members, numbered 0 to 3.
    /// </summary>
    public enum TLogDataType
    {
        ELogDataTypeInt,
        ELogDataTypeFloat,
        ELogDataTypeStr,
        ELogDataTypeFormattedStr
    }

    /// <summary>
    /// TLogLevel has five levels (0 to 4), while TLogSeverity has four (0 to 3). Casting one
    /// straight to the other pairs ELogLevelDebug with SEV_WARNING, and ELogLevelFatal (4) with no
    /// named severity.
    /// </summary>
    public enum TLogLevel
    {
        ELogLevelInfo,
        ELogLevelDebug,
        ELogLevelWarning,
        ELogLevelError,
        ELogLevelFatal
    }

    /// <summary>
    /// TLogSeverity runs from SEV_NORMAL 0 to SEV_FATAL 3.
    /// </summary>
    public enum TLogSeverity
    {
        SEV_NORMAL,
        SEV_WARNING,
        SEV_ERROR,
        SEV_FATAL
    }

    /// <summary>
    /// TMotionState has six states, numbered 0 to 5. default(TMotionState) is ENotRunning.
    /// </summary>
    public enum TMotionState
    {
        ENotRunning,
        EWaitingToStart,
        EWaitingToStop,
        EInMotion,
        ENormallyStopped,
        EForcedStopped
    }

    /// <summary>
    /// ETowardsHome is 0 and ETowardsEnd is 1. An unassigned direction therefore reads as
    /// ETowardsHome.
    /// </summary>
    public enum TMotorDirection
    {
        ETowardsHome,
        ETowardsEnd
    }

    /// <summary>
    /// TPermanentSettings has 11 members, numbered 0 (BoardSerialNum) to 10 (ParamRevision).
    /// </summary>
    public enum TPermanentSettings
    {
        BoardSerialNum,
        SolberexName,
        FirmwareVersion,
        LoadCellSensitivity,
        AdpCalibrationCoeff,
        ADAPTIVE_MOMENT_ARM,
        BOARD_VALIDATION_FLAGS,
        ADAPTIVE_ENABLE_STATE,
        FlourSensorLevelLimitFull,
        FlourSensorLevelLimitEmpty,
        ParamRevision
    }

    /// <summary>
    /// TPressPWMState has ten states, numbered 0 (EPressIdle) to 9 (EPressStopped).
    /// </summary>
    public enum TPressPWMState
    {
        EPressIdle,
        EPressMomentumState,
        EPressSetDirectionToStart,
        EPressPWMWaitingForPhaseToStartPWM,
        EPressRunning100Percent,
        EPressPWMInOffState,
        EPressPWMInOnState,
        EPressScheduledForStop,
        EPressWaitingEncToStop,
        EPressStopped
    }

    /// <summary>
    /// TPressRoastSystemState has 14 states, numbered 0 to 13.
    /// </summary>
    public enum TPressRoastSystemState
    {
        EPressRoastSubSystemIdle,
        ETappingDoughball,
        EPositioningKicker,
        EPressingDough,
        ETransferringToRoast,
        EKickerPositionedAtDoughPos,
        EKickerPositionedAtHomePos,
        ERoasting,
        ETransferringRotiOut,
        EPressRoastSubSystemError,
        EPRSSDoughTranfer,
        EPRSSErrorRecovery,
        EPRSSKickerPadDetect,
        EPRSSKickerPadDetectHome
    }

    /// <summary>
    /// TPressRotiStuckState has five states: ERotiNormal is 0 and ERotiStuckKickerHome is 4.
    /// </summary>
    public enum TPressRotiStuckState
    {
        ERotiNormal,
        ERotiStcukCook,
        ERotiStuckHome,
        ERotiStuckKickerOut,
        ERotiStuckKickerHome
    }

    /// <summary>
    /// With EPressReady at 0, each EPressStageN equals N, from 1 to 5.
    /// </summary>
    public enum TPressState
    {
        EPressReady,
        EPressStage1,
        EPressStage2,
        EPressStage3,
        EPressStage4,
        EPressStage5
    }

    /// <summary>
    /// TRateControkSystemKey has four members, numbered 0 to 3.
    /// </summary>
    public enum TRateControkSystemKey
    {
        ERateControlStart,
        ERateConrolData1,
        ERateConrolData2,
        ERateConrolData3
    }

    /// <summary>
    /// TRmsParam is backed by byte. Its nine members are 0 to 8, so a value converts to a byte
    /// without widening. A byte above 8 can still be cast to TRmsParam, but it matches no named
    /// member.
    /// </summary>
    public enum TRmsParam : byte
    {
        ERmsParamServer,
        ERmsParamSSID,
        ERmsParamPassword,
        ERmsParamCflags,
        ERmsParamMAC,
        ERmsParamRssi,
        ERmsParamFWVersion,
        ERmsParamRtc,
        ERmsParamAWSConnect
    }

    /// <summary>
    /// With ERoastReady at 0, each ERoastStageN equals N, from 1 to 7.
    /// </summary>
    public enum TRoastState
    {
        ERoastReady,
        ERoastStage1,
        ERoastStage2,
        ERoastStage3,
        ERoastStage4,
        ERoastStage5,
        ERoastStage6,
        ERoastStage7
    }

    /// <summary>
    /// The operation byte of an EWriteSerialNumber command.
    /// </summary>
    public enum TSerialNumberActionType
    {
        /// <summary>
        /// EWriteSerialNumAndMfgName is 0 and ERenameSelectedEntrySerialNum is 1.
        /// </summary>
        EWriteSerialNumAndMfgName,
        ERenameSelectedEntrySerialNum
    }
}
