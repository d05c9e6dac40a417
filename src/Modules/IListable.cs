/*
 * Declares what the VAV list asks of each device row. Each row supplies text getters for its
 * identity, version, status and mode, and nullable damper and setting readings. It keeps two
 * separate check flags (IsChecked and IsBalChecked) and has setters for damper mode, measured
 * flow, setting and config parameters, and zeroing.
 */
using MixConfigurator.Settings;

namespace MixConfigurator.Modules
{
    /// <summary>
    /// A device that is shown as one row of the VAV list (air balancing of VAV14 controllers).
    /// </summary>
    public interface IListable
    {
        string GetName();
        int GetPosition();
        string GetMacAddress();
        string GetVendor();
        string GetModel();
        string GetSWVersion();
        string ReadStatus();
        string GetMode();
        float? GetDamper();
        float GetMeasuredFlow();
        bool IsChecked();
        void SetChecked(bool check);
        bool IsBalChecked();
        void SetBalChecked(bool check);
        void SetMode(Module.DamperCommand command, float? value);
        /// <summary>
        /// Like the two parameter setters, this returns a bool result to the caller, while SetMode
        /// and SetZeroing return nothing.
        /// </summary>
        bool SetMeasuredFlow(float flow);
        bool SetSettingParameter(SettingsParameters parameter, float value);
        float? GetSettingParameter(SettingsParameters parameter);
        bool SetConfigPrameter(ConfigParameters parameter, float value);
        int GetConfigPrameter(ConfigParameters parameter);
        void SetZeroing();
    }
}
