/*
 * Lists the configuration parameters a VAV14 controller accepts. The values are implicit, running
 * from 0 for DeviceType to 20 for MaxFlowSetpoint.
 */
namespace MixConfigurator.Settings
{
    /// <summary>
    /// Configuration parameters of a VAV14 controller (ModuleVAV14.Get/SetConfigPrameter).
    /// </summary>
    public enum ConfigParameters
    {
        /// <summary>
        /// VavListWindow casts a combo box position to this enum, so inserting or reordering
        /// members changes which parameter a selection writes.
        /// </summary>
        DeviceType,
        DamperDirection,
        ReheaterType,
        PerimeterType,
        FanType,
        SpaceTemperatureSource,
        U2SpaceTemperatureType,
        U1DischargeTemperatureType,
        SetpointOffsetSource,
        SetpointOffsetRange,
        CO2Source,
        CO2Range,
        HeaterPriority,
        DualHeat,
        OccupancyContactType,
        WindowContactType,
        Units,
        Airflow,
        DeviceConfigurationSource,
        MinFlowSetpoint,
        MaxFlowSetpoint
    }
}
