namespace MixConfigurator.Settings
{
    // Object instance numbers of a VAV14 controller's BACnet objects, by object type.
    // The device stand-in (stubs/DeviceStandIn) serves the same numbers.

    /// <summary>
    /// Analog value objects (and the damper's analog output).
    /// </summary>
    public enum SANAnalogValueBacnetRegisters : uint
    {
        DAMPER = 0,
        MEASURED_FLOW = 1,
        ACTUAL_FLOW = 2,
        FLOW_SETPOINT = 3,
        POSITION_SETPOINT = 4,
        K_FACTOR = 5,
        MAX_FLOW_SETPOINT = 6,
        MIN_FLOW_SETPOINT = 7,
        MAX_FLOW_SETPOINT_HEAT = 8,
        MIN_FLOW_SETPOINT_HEAT = 9,
        MIN_FLOW_SETPOINT_STANDBY = 10,
        MIN_FLOW_SETPOINT_UNOCCUPIED = 11,
        FAN_START_PROC = 12,
        SETPOINT_OFFSET_RANGE = 13,
        CO2_RANGE = 14,
        ASV = 15
    }

    /// <summary>
    /// Binary value objects.
    /// </summary>
    public enum SANBinaryValueBacnetRegisters : uint
    {
        ZEROING = 0,
        CONFIG_DAMPER_DIR = 1,
        CONFIG_AIR_FLOW = 2,
        CONFIG_DUAL_HEATING = 3,
        CONFIG_INCLUDE_HEATER = 4,
        CONFIG_INFO_SOURCE = 5,
        OCCUPANCY_CONTACT_TYPE = 6,
        WINDOW_CONTACT_TYPE = 7
    }

    /// <summary>
    /// Binary output objects.
    /// </summary>
    public enum SANBinaryOutputBacnetRegisters : uint
    {
        UNIT_SETUP = 0
    }

    /// <summary>
    /// Multi-state value objects.
    /// </summary>
    public enum SANMultiStateValueBacnetRegisters : uint
    {
        DAMPER_COMMAND = 0,
        CONFIG_REHEATER_TYPE = 1,
        CONFIG_PERIMETER_TYPE = 2,
        CONFIG_FAN_TYPE = 3,
        CONFIG_SPACE_TEMP = 4,
        CONFIG_DISCHARGE_TEMP = 5,
        SETPOINT_OFFSET_SOURCE = 6,
        CO2_SOURCE = 7,
        CONFIG_HEATER_PRIORITY = 8,
        SPACE_TEMPERATURE_SOURCE = 9
    }
}
