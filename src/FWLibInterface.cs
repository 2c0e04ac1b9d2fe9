/*
 * Declares the enumerations the QA library shares for motor direction, motion and PWM states, stop
 * reasons, measurement types, motors and correction types. Members take implicit sequential values
 * unless one is set, so their order is part of their meaning wherever they are cast to or from
 * integers.
 */
namespace iTor11QALibrary
{
    public enum EMotionDirection
    {
        /// <summary>
        /// Starting at -1 makes eTowardsHome 0, eTowardsEnd 1 and eAny 2.
        /// </summary>
        eDirInvalid = -1
        , eTowardsHome
        , eTowardsEnd
        , eAny
    };

    public enum EMotionState
    {
        eIdle
        , eStarting
        , eRunning
        , eBraking
        , eStopping
        , eStopped
    };

    public enum EStopReason
    {
        eInvalid = 0
        , eTimeStop           
        , ePositionStop
        , eLimitSwitchStop
        , eEncoderHomeStop
        , eCurrentLimitStop              // V2+, Not supported in V1.
        , eObstacleDetectStop
        , eDoughNotDetected
        , eUserStop
        , eMaxDutyCycleExceeded
        , eObstacleNotDetectStop
        , eKickerDectectStop
        , eSweeperDetectStop
        , eEncoderErrorStop
        , eEmergencyStop
        , eMaxEncCntExceeded
    };

    /// <summary>
    /// TestManager casts column 0 of each actual-values row to this type, so inserting or
    /// reordering members changes the name a logged row gets. ItorTotalMesurementTypes equals the
    /// number of members above it.
    /// </summary>
    public enum ItorMesurementType
    {
        ItorTolerance
        , ItorVTrayMotionUp
        , ItorFlourDispense
        , ItorWaterDispense
        , ItorOilDispense
        , ItorKneaderStage1
        , ItorKneaderStage2
        , ItorKneaderStage3
        , ItorKneaderStage4
        , ItorVTrayHome
        , ItorVTrayMotionDown
        , ItorKneadingCycleTime
        , ItorKickerDoughForward
        , ItorSweeperTap1
        , ItorSweeperTapBack1
        , ItorSweeperTap2
        , ItorSweeperTapBack2
        , ItorSweeperTap3
        , ItorSweeperTapBack3
        , ItorPressTap1
        , ItorPressTapBack1
        , ItorSweeperMotionForward
        , ItorSweeperMotionBack
        , ItorKickerDoughBack
        , ItorSweepingCycleTime
        , ItorPressFlatDown
        , ItorPressStage1
        , ItorPressUp
        , ItorPressCycleTime
        , ItorKickerRoastForward
        , ItorKickerRoastBack
        , ItorRoastTrasferCycleTime

        , ItorRoastDown
        , ItorRoastStage1
        , ItorRoastStage2
        , ItorRoastUp
        , ITorRoastCycleTime

        , ItorKickerRotiOut
        , ItorKickerRotiBack
        , ItorRotiOutCycleTime
        , ItorTotalTimeTaken

        , ItorPressTopPanTemperature
        , ItorPressBottomPanTemperature
        , ItorRoastTopPanTemperature
        , ItorRoastBottomPanTemperature
        , ItorFlourDispenseTest
        , ItorSweeperTest1
        , ItorSweeperTest2

        , ItorTotalMesurementTypes
    };

    public enum ItorMotor
    {
        /// <summary>
        /// Counting from 0, ENumberOf12vMotors is 7 and ETotalNumberOfItorMotors is 10; each equals
        /// the number of entries above it.
        /// </summary>
        EFlDispenserMotor = 0
        , EWaterDispenserMotor
        , EOilDispenserMotor
        , ERollerMotor
        , EVTMotor
        , ESweeperMotor
        , EKickerMotor
        , ENumberOf12vMotors
        , EPressMotorHVDC
        , EKneaderUniversalMotor

        , ETotalNumberOfItorMotors
    };

    public enum EAdpCorrectionType
    {
        /// <summary>
        /// Values are pinned explicitly from 0 to 3, so they hold even if the members are
        /// reordered.
        /// </summary>
        CORRECTION_TYPE_NORMAL_CORRECTION                       = 0,
        CORRECTION_TYPE_TRACTION_LOST                          = 1,
        CORRECTION_TYPE_TRACTION_CONTROL                   = 2,
        CORRECTION_TYPE_HARDNESS_CONTROL = 3,
    };

    public enum EDirectionSupport
    { 
        eUniDirectional
        , eBiDirectional
    };

    public enum ERunningState
    {
          ePWM_Idle
        , ePWM_WaitingPhaseToStart
        , ePWM_On1
        , ePWM_Off1
        , ePWM_On2
        , ePWM_Off2
        , ePWM_FULL
    };
}
