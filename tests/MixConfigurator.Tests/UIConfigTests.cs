/*
 * Checks that the sensor-type dialog turns Modbus register codes and BACnet indices into combo box
 * selections and back. It also checks how a temperature unit is chosen from a sensor code or a
 * BACnet unit number.
 */
using System;
using Xunit;
using SensorTypes = MixConfigurator.UIConfig.SensorTypes;

namespace MixConfigurator.Tests
{
    public class UIConfigTests
    {
        [Fact]
        public void SensorCodesConvertBothWaysThroughTheDialog()
        {
            Version fw = new Version("5.0");
            // The item count comes from a dialog opened with code 0, and it must equal the number
            // of Modbus sensor entries.
            int count = new UIConfig(false, 0, fw).comboBox1.Items.Count;
            Assert.Equal(SensorTypes.ModbusSensorsRegisterValuesAndNames.Count, count);
            for (int i = 0; i < count; i++)
            {
                ushort code = SensorTypes.GetModbusRegisterValueFromComboBoxSelectedIndex(i);
                // Bit 7 (value 128) is ORed into the code, yet index i must still be selected and
                // checkBox1 ticked. BACnet values are passed 1-based, as i + 1.
                using (UIConfig modbus = new UIConfig(false, (ushort)(code | 128), fw))
                using (UIConfig bacnet = new UIConfig(true, (ushort)(i + 1), fw))
                {
                    Assert.Equal(i, modbus.comboBox1.SelectedIndex);
                    Assert.True(modbus.checkBox1.Checked);
                    Assert.Equal(SensorTypes.ModbusSensorsRegisterValuesAndNames[code], modbus.comboBox1.SelectedItem);
                    Assert.Equal(SensorTypes.BacnetSensorsRegisterValuesAndNames[i + 1], bacnet.comboBox1.SelectedItem);
                }
            }
            // Worked case: combo index 11 maps to register code 16, which is named PT1000.
            Assert.Equal(16, SensorTypes.GetModbusRegisterValueFromComboBoxSelectedIndex(11));
            Assert.Equal("PT1000", SensorTypes.ModbusSensorsRegisterValuesAndNames[16]);
        }

        [Fact]
        public void TemperatureUnitFollowsSensorAndBacnetUnits()
        {
            // A PT1000 code with bit 7 set gives °C even when °F is passed in. Code 126 hands back
            // the unit it was given.
            Assert.Equal("°C", SensorTypes.GetTemperatureUnitForModbus(16 | 128, "°F"));
            Assert.Equal("Ω", SensorTypes.GetTemperatureUnitForModbus(126, "Ω"));
            Assert.Equal("°F", SensorTypes.GetTemperatureUnitForBacnetFromRegisterValue(12, "°F"));
            // 62 and 64 are the BACnet engineering-unit values for degrees Celsius and degrees
            // Fahrenheit.
            Assert.Equal("°C", SensorTypes.GetTemperatureUnitForBacnetFromUnits(62));
            Assert.Equal("°F", SensorTypes.GetTemperatureUnitForBacnetFromUnits(64));
        }
    }
}
