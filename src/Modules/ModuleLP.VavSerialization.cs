/*
 * Reads the VAV configuration and settings controls from this module's form and packs their
 * current values into a VAVSeralizableParams object that holds two ordered lists of name/value
 * items. Each control is looked up by name with a recursive Find over GetControls().Controls, and
 * the first match is used. Combo boxes become either a flag (index not zero) or a one-based code.
 * Text boxes are parsed as float or int and stored as null when parsing fails, so each item name
 * is added exactly once whatever the user typed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using MixConfigurator.Properties;
using MixConfigurator.Classes;
using MixConfigurator;

namespace MixConfigurator.Modules
{
    public partial class ModuleLP : Module
    {       
        /// <summary>
        /// Builds a fresh parameter object on every call and shares no state between calls. Every
        /// control named below must exist somewhere under GetControls(), because element 0 of each
        /// Find result is read without a length check and the cast result is dereferenced directly.
        /// </summary>
        private VAVSeralizableParams prepareSerialization()
        {
            // Both lists are created here so the Add calls below never see a null list;
            // configuration receives the device options and settings receives the numeric flow
            // values.
            VAVSeralizableParams parameters = new VAVSeralizableParams
            {
                configuration = new List<Item>(),
                settings = new List<Item>()
            };
            // Find is called with searchAllChildren set to true, so controls nested inside panels
            // or tab pages are found as well as direct children.
            var parent = GetControls().Controls;
            // Two-state options are stored as booleans: index 0 gives false and any other index
            // gives true, so an index of -1 (nothing selected) also gives true.
            parameters.configuration.Add(new Item
            {
                name = "deviceType",
                value = (parent.Find("VAV_CONFIGURATION_DEVICE_TYPE", true)[0] as ComboBox).SelectedIndex != 0
            });
            parameters.configuration.Add(new Item
            {
                name = "damperDirection",
                value = (parent.Find("VAV_CONFIGURATION_DAMP_DIR", true)[0] as ComboBox).SelectedIndex != 0
            });
            // Multi-choice options are stored as one-based codes: index 0 becomes 1 and index 2
            // becomes 3; with nothing selected the index is -1 and the code is 0.
            parameters.configuration.Add(new Item
            {
                name = "reheaterType",
                value = (parent.Find("VAV_CONFIGURATION_REHEATER", true)[0] as ComboBox).SelectedIndex + 1
            });
            parameters.configuration.Add(new Item
            {
                name = "perimeterType",
                value = (parent.Find("VAV_CONFIGURATION_PERIMETER", true)[0] as ComboBox).SelectedIndex + 1
            });
            parameters.configuration.Add(new Item
            {
                name = "fanType",
                value = (parent.Find("VAV_CONFIGURATION_FAN", true)[0] as ComboBox).SelectedIndex + 1
            });
            parameters.configuration.Add(new Item
            {
                name = "spaceTemperatureSource",
                value = (parent.Find("VAV_CONFIGURATION_SPACE_SOURCE", true)[0] as ComboBox).SelectedIndex + 1
            });
            parameters.configuration.Add(new Item
            {
                name = "u2spaceTemperatureType",
                value = (parent.Find("VAV_CONFIGURATION_ROOM", true)[0] as ComboBox).SelectedIndex + 1
            });
            parameters.configuration.Add(new Item
            {
                name = "u1dischargeTemperatureType",
                value = (parent.Find("VAV_CONFIGURATION_DISCARGE", true)[0] as ComboBox).SelectedIndex + 1
            });
            parameters.configuration.Add(new Item
            {
                name = "setpointOffsetSource",
                value = (parent.Find("VAV_CONFIGURATION_SETPOINT_SOURCE", true)[0] as ComboBox).SelectedIndex + 1,
            });
            float offs;
            // Commas are turned into dots before an invariant-culture parse, so both "2,5" and
            // "2.5" give 2.5; because of this, thousands separators make the text unparsable, e.g.
            // "1,000.5" becomes "1.000.5" and fails.
            if (float.TryParse((parent.Find("VAV_CONFIGURATION_SETPOINT", true)[0] as TextBox).Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out offs))
            {
                parameters.configuration.Add(new Item
                {
                    name = "setpointOffsetRange",
                    value = offs,
                });
            }
            else
            {
                // Unparsable or empty text still adds the item, with a null value, so the item
                // stays present in the list.
                parameters.configuration.Add(new Item
                {
                    name = "setpointOffsetRange",
                    value = null,
                });
            }

            // CO2 source uses the same one-based code rule as the other multi-choice options.
            parameters.configuration.Add(new Item
            {
                name = "co2Source",
                value = (parent.Find("VAV_CONFIGURATION_CO2_SOURCE", true)[0] as ComboBox).SelectedIndex + 1,
            });
            int co2;           
            // Whole numbers are parsed with the current culture and the default integer style, so
            // a value such as "400.5" or an empty box fails and yields null rather than being
            // rounded.
            if (int.TryParse((parent.Find("VAV_CONFIGURATION_CO2", true)[0] as TextBox).Text.ToString(), out co2))
            {
                parameters.configuration.Add(new Item
                {
                    name = "co2Range",
                    value = co2,
                });
            }
            else
            {
                parameters.configuration.Add(new Item
                {
                    name = "co2Range",
                    value = null,
                });
            }
            parameters.configuration.Add(new Item
            {
                name = "heaterPriority",
                value = (parent.Find("VAV_CONFIGURATION_HEATER_PRIORITY", true)[0] as ComboBox).SelectedIndex + 1,
            });
            parameters.configuration.Add(new Item
            {
                name = "dualHeat",
                value = (parent.Find("VAV_CONFIGURATION_DUAL_HEAT", true)[0] as ComboBox).SelectedIndex != 0,
            });
            parameters.configuration.Add(new Item
            {
                name = "occupancyContactType",
                value = (parent.Find("VAV_CONFIGURATION_OCCUPANCY", true)[0] as ComboBox).SelectedIndex != 0,
            });
            parameters.configuration.Add(new Item
            {
                name = "windowContactType",
                value = (parent.Find("VAV_CONFIGURATION_WINDOW", true)[0] as ComboBox).SelectedIndex != 0,
            });
            // Units follows the same flag rule: index 0 maps to false, any other index to true.
            parameters.configuration.Add(new Item
            {
                name = "units",
                value = (parent.Find("VAV_CONFIGURATION_UNITS", true)[0] as ComboBox).SelectedIndex != 0,
            });
            float k;
            // The K factor goes into the settings list and uses the same comma-to-dot float parse
            // as the setpoint offset range.
            if (float.TryParse((parent.Find("VAV_SETTINGS_K_FACTOR_value", true)[0] as TextBox).Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out k))
            {
                parameters.settings.Add(new Item
                {
                    name = "kFactor",
                    value = k,
                });
            }
            else
            {
                parameters.settings.Add(new Item
                {
                    name = "kFactor",
                    value =null,
                });
            }
            int maxCool;
            // Each flow limit below is parsed on its own with the same integer rule as co2Range,
            // and parsed values are stored as typed, with no range comparison between minimum and
            // maximum.
            if (int.TryParse((parent.Find("VAV_SETTINGS_MAX_COOLING", true)[0] as TextBox).Text.ToString(), out maxCool))
            {
                parameters.settings.Add(new Item
                {
                    name = "maxFlowCool",
                    value = maxCool,
                });
            }
            else
            {
                parameters.settings.Add(new Item
                {
                    name = "maxFlowCool",
                    value = null,
                });
            }
            int minCool;
            if (int.TryParse((parent.Find("VAV_SETTINGS_MIN_COOLING", true)[0] as TextBox).Text.ToString(), out minCool))
            {
                parameters.settings.Add(new Item
                {
                    name = "minFlowCool",
                    value = minCool,
                });
            }
            else
            {
                parameters.settings.Add(new Item
                {
                    name = "minFlowCool",
                    value = null,
                });
            }
            int maxHeat;
            if (int.TryParse((parent.Find("VAV_SETTINGS_MAX_HEATING", true)[0] as TextBox).Text.ToString(), out maxHeat))
            {
                parameters.settings.Add(new Item
                {
                    name = "maxFlowHeat",
                    value = maxHeat,
                });
            }
            else
            {
                parameters.settings.Add(new Item
                {
                    name = "maxFlowHeat",
                    value = null,
                });
            }
            int minHeat;
            if (int.TryParse((parent.Find("VAV_SETTINGS_MIN_HEATING", true)[0] as TextBox).Text.ToString(), out minHeat))
            {
                parameters.settings.Add(new Item
                {
                    name = "minFlowHeat",
                    value = minHeat,
                });
            }
            else
            {
                parameters.settings.Add(new Item
                {
                    name = "minFlowHeat",
                    value = null,
                });
            }
            int minStandby;
            if (int.TryParse((parent.Find("VAV_SETTINGS_MIN_STANDBY", true)[0] as TextBox).Text.ToString(), out minStandby))
            {
                parameters.settings.Add(new Item
                {
                    name = "minFlowStandby",
                    value = minStandby,
                });
            }
            else
            {
                parameters.settings.Add(new Item
                {
                    name = "minFlowStandby",
                    value = null,
                });
            }
            int minUnoccupied;
            if (int.TryParse((parent.Find("VAV_SETTINGS_MIN_UNOCCUPIED", true)[0] as TextBox).Text.ToString(), out minUnoccupied))
            {
                parameters.settings.Add(new Item
                {
                    name = "minFlowUnoccupied",
                    value = minUnoccupied,
                });
            }
            else
            {
                parameters.settings.Add(new Item
                {
                    name = "minFlowUnoccupied",
                    value = null,
                });
            }
            // fanStart is the last settings item; like the others it falls back to null on
            // unparsable text.
            int fanStart;
            if (int.TryParse((parent.Find("VAV_SETTINGS_FAN_START", true)[0] as TextBox).Text.ToString(), out fanStart))
            {
                parameters.settings.Add(new Item
                {
                    name = "fanStart",
                    value = fanStart,
                });
            }
            else
            {
                parameters.settings.Add(new Item
                {
                    name = "fanStart",
                    value = null,
                });
            }

            // The returned object holds 17 configuration items and 8 settings items, in the order
            // they were added above.
            return parameters;
        }
    }
}
