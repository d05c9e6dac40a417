namespace MixConfigurator.Settings
{
    /// <summary>
    /// Setting parameters of a VAV14 controller (ModuleVAV14.Get/SetSettingParameter).
    /// </summary>
    public enum SettingsParameters
    {
        KFactor,
        MaxFlowCool,
        MinFlowCool,
        MaxFlowHeat,
        MinFlowHeat,
        MinFlowStandby,
        MinFlowUnoccupied,
        FanStart,
        ActualFlow,
        SetFlow,
        SetPosition
    }
}
