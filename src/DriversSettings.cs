/*
 * Holds serializable tuning data for AI drivers. DriversSettings groups values, mostly as Min/Max
 * float pairs with defaults. AICarsDrivers ties one driver's car, name, number, grid slot and
 * colour to its own DriversSettings. Neither type has methods, and both are marked Serializable so
 * Unity can store them as nested data.
 */
using UnityEngine;

/**
 *  <summary>
 *      This class stores the behaviour ranges for AI drivers.
 *  </summary>
 */
[System.Serializable]
public class DriversSettings
{
    /// <summary>
    /// This pair has no initializer, so a new instance starts with both ends at 0.
    /// </summary>
    public float humanErrorMin;
    public float humanErrorMax;
    public IRDSNavigateTWaypoints.SubTrackChooseModes subTrackChoosedMode = IRDSNavigateTWaypoints.SubTrackChooseModes.Fastest;
    public float AggressivenessOnBrakeMin = 1f;
    public float AggressivenessOnBrakeMax = 1.2f;
    public float speedSteeringFactorMin = 2f;
    public float speedSteeringFactorMax = 3.5f;
    /// <summary>
    /// Several pairs default both ends to the same number, so each holds one value until edited.
    /// Examples are the look-ahead, side-avoiding, collision-side, overtake, shift-up, off-track
    /// and jump pairs.
    /// </summary>
    public float LOOKAHEAD_FACTORMin = 1f;
    public float LOOKAHEAD_FACTORMax = 1f;
    /// <summary>
    /// LookAheadConst is a single value, unlike the Min/Max pairs around it.
    /// </summary>
    public float LookAheadConst = 10f;
    public float CorneringSpeedFactorMin = 1.5f;
    public float CorneringSpeedFactorMax = 1.6f;
    public float maxDriftAngleMin = 0.8f;
    public float maxDriftAngleMax = 5f;
    public float driftingThrotleFactorMin = 0.3f;
    public float driftingThrotleFactorMax = 0.5f;
    public float steeringDriftFactorMin = 0.1f;
    public float steeringDriftFactorMax = 0.35f;
    public float sideAvoidingFactorMin = 1f;
    public float sideAvoidingFactorMax = 1f;
    public float collisionSideFactorMin = 1f;
    public float collisionSideFactorMax = 1f;
    public float overtakeFactorMin = 1f;
    public float overtakeFactorMax = 1f;
    /// <summary>
    /// This range spans zero by default, from -3 to 1, so it includes negative values.
    /// </summary>
    public float overtakeSpeedDiferenceMin = -3f;
    public float overtakeSpeedDiferenceMax = 1f;
    /// <summary>
    /// These four fields form two ranges: the IncrementMin pair (0.015 to 0.03) and the
    /// IncrementMax pair (0.03 to 0.035). By default the first range ends where the second begins.
    /// </summary>
    public float overtakeOffsetIncrementMinMin = 0.015f;
    public float overtakeOffsetIncrementMinMax = 0.03f;
    public float overtakeOffsetIncrementMaxMin = 0.03f;
    public float overtakeOffsetIncrementMaxMax = 0.035f;
    public float backToLineIncrementMin = 0.01f;
    public float backToLineIncrementMax = 0.012f;
    public float shifFactorMin = 0.35f;
    public float shifFactorMax = 0.55f;
    public float shiftUpFactorMin = 0.95f;
    public float shiftUpFactorMax = 0.95f;
    public float tyrechangePorcentageMin = 0.1f;
    public float tyrechangePorcentageMax = 0.25f;
    public float fuelloadPorcentageMin = 0.1f;
    public float fuelloadPorcentageMax = 0.25f;
    public float FullAccelMaringMin = 1f;
    public float FullAccelMaringMax = 2f;
    public float frontCollDistMin = 50f;
    public float frontCollDistMax = 100f;
    public float backCollDistMin = 25f;
    public float backCollDistMax = 50f;
    public float sideMarginMin = 0.2f;
    public float sideMarginMax = 0.3f;
    public float heightMarginMin = 5f;
    public float heightMarginMax = 10f;
    public float LENGTH_MARGINMin = 0.5f;
    public float LENGTH_MARGINMax = 1f;
    public float SIDE_MARGINMin = 0.2f;
    public float SIDE_MARGINMax = 0.25f;
    public float offTrackThrottleMulpilierMin = 1f;
    public float offTrackThrottleMulpilierMax = 1f;
    public float jumpThrottleMulpilierMin = 1f;
    public float jumpThrottleMulpilierMax = 1f;
    public float jumpThrottleTimeMin = 0.5f;
    public float jumpThrottleTimeMax = 0.5f;
    public float trgtDistFromPlayerMin = -25f;
    public float trgtDistFromPlayerMax = 25f;
    public float trgtDistPlayerThresholdMin = 25f;
    public float trgtDistPlayerThresholdMax = 50f;
    /// <summary>
    /// The fields ending in DAC give a range for both a minimum and a maximum of brake
    /// aggressiveness and cornering speed factor. For example, minimum aggressiveness runs 0.5 to
    /// 0.8 and maximum aggressiveness runs 1 to 2.
    /// </summary>
    public float minAgressOnBrkDACMin = 0.5f;
    public float minAgressOnBrkDACMax = 0.8f;
    public float maxAgressOnBrkDACMin = 1f;
    public float maxAgressOnBrkDACMax = 2f;
    public float minCornerSpdFctrDACMin = 0.8f;
    public float minCornerSpdFctrDACMax = 1.1f;
    public float maxCornerSpdFctrDACMin = 1.5f;
    public float maxCornerSpdFctrDACMax = 2f;
}

/**
 *  <summary>
 *      This class stores the car and settings assigned to a single AI driver.
 *  </summary>
 */
[System.Serializable]
public class AICarsDrivers
{
    public string car;
    public string driverName;
    public string carNumber;
    public bool randomCarNumber;
    public int gridPosNumber;
    public bool useOwnSettings;
    public bool showSettings;
    public Color carColor = Color.white;
    /// <summary>
    /// Each AICarsDrivers starts with its own DriversSettings instance, so a new driver holds the
    /// default ranges above rather than a null reference.
    /// </summary>
    public DriversSettings driverSettings = new DriversSettings();
}
