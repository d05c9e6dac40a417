/*
 * Copies cached device register values into the form controls of one settings page, chosen by
 * pageId, so the page shows what the device last reported. Each register is read from the shared
 * registers dictionary, and each control is looked up by name across the whole control tree of
 * GetControls(). BACnet modules fill only a small counter page and leave early; other modules go
 * through a switch with one case per page. Most settings are shown only when the register has a
 * value and its status is Unblocked, while live readings and counters need only a value. Bit
 * fields are split into combo box indexes, and scaled integers are divided into decimal text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MixConfigurator.Classes;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;
using System.Globalization;

namespace MixConfigurator.Modules
{
	public partial class ModuleLP : Module
	{
		/// <summary>
		/// Runs once per refresh of the page given by pageId. Page numbers 0 to 10 have a case; any
		/// other pageId changes no control but still toggles silentUpdate. Controls are found by
		/// name with a recursive search, and the first match is used, so each name used here has to
		/// exist somewhere under GetControls().
		/// </summary>
		protected override void updateControls(int pageId)
		{
			// silentUpdate stays true for the whole refresh and is cleared at both exits, the
			// BACnet return and the end of the method; any new early return must clear it too.
			silentUpdate = true;
			// The unit switch state is read once here and used only on the CP-VAV page, for the
			// unit selection and the K factor.
			bool imperial = onlineSwitch.Checked;

			Control.ControlCollection controls = GetControls().Controls;			

			// det_VAV makes this check run only on the first refresh; later calls skip it even if
			// the registers change.
			if (!det_VAV)
			{
				// The flag is set before the test, so the check runs once whether or not the tab
				// is removed.
				det_VAV = true;
				// The high byte of MODULE_TYPE_VERSION is the same number page 0 shows as the
				// firmware version. For example 0x1805 has high byte 0x18 = 24, shown as "2.4",
				// which is below 25, so a USB CP-VAV module with it loses the VAV tab. 0x1900
				// gives 25 and keeps it.
				if(isUSBModule && GetLpNameFromRegister() == "CP-VAV" &&
				registers["MODULE_TYPE_VERSION"].value != null && (((ushort)registers["MODULE_TYPE_VERSION"].value & 0xFF00) >> 8) < 25){
					tc.TabPages.Remove(tpVAV);
				}
			}

			// BACnet modules have only the counter page; for any other pageId this branch still
			// returns without touching the controls.
			if (isBacnetModule)
			{
				if (pageId == 0)
				{
					// The frame counters and baud rate are shown as raw register text, with no
					// status check, since they are readings rather than settings.
					if (registers["VALID_FRAMES"].value != null)
						((TextBox)controls.Find("RECEIVED_FRAMES_COUNTER", true)[0]).Text = registers["VALID_FRAMES"].value.ToString();

					if (registers["ERROR_FRAMES"].value != null)
						((TextBox)controls.Find("ERROR_FRAMES_COUNTER", true)[0]).Text = registers["ERROR_FRAMES"].value.ToString();

					if (registers["TRANSMITTED_FRAMES"].value != null)
						((TextBox)controls.Find("TRANSMITTED_FRAME_COUNTER", true)[0]).Text = registers["TRANSMITTED_FRAMES"].value.ToString();

					if (registers["BAUDRATE"].value != null)
						((TextBox)controls.Find("baudrateBacnet", true)[0]).Text = registers["BAUDRATE"].value.ToString();

					// The firmware label is written only inside this UP-TIME block, so it is
					// refreshed together with the uptime.
					if (registers["UP-TIME"].value != null)
					{
						// UP-TIME is a count of seconds: 3725 becomes a TimeSpan of 1 hour, 2
						// minutes and 5 seconds before CustomTimeSpan formats it.
						TimeSpan ts = TimeSpan.FromSeconds(Convert.ToDouble(registers["UP-TIME"].value));
						((TextBox)controls.Find("LIVE_TIME", true)[0]).Text = ts.CustomTimeSpan();
						// The device sends the version string with extra characters,
						// so only the numeric part is kept
						((Label)controls.Find("FirmwareVersion", true)[0]).Text = new Regex(@"[0-9]+\.[0-9]+").Matches(registers["FIRMWARE-VERSION"].value.ToString())[0].Value;
					}
				}

				// Cleared here as well because this path returns before the end of the method.
				silentUpdate = false;
				return;
			}

			
			


				// Each case fills the controls of one tab; cases 4 and 5 also enable or disable
				// their controls depending on whether the sensor is present.
				switch (pageId)
				{
					case 0:
						// Each flag in DEVICE_CONFIGURATION maps to index 1 when set and 0 when
						// clear: bit 0 beeper, bit 1 time format, bit 2 temperature unit, bit 3
						// LCD light, bit 4 keypad light, bit 11 panel mode. For example 0x0805
						// gives BEEPER 1, TIME_FORMAT 0, TEMPERATURE_UNIT 1, PANEL_MODE 1 and the
						// rest 0.
						if (registers["DEVICE_CONFIGURATION"].value != null && registers["DEVICE_CONFIGURATION"].status == RegisterStatus.Unblocked)
						{
							uint value = Convert.ToUInt32( registers["DEVICE_CONFIGURATION"].value);
							((ComboBox)controls.Find("BEEPER", true)[0]).SelectedIndex = ((value & 0x0001) == 0x0001) ? 1 : 0;
							((ComboBox)controls.Find("TIME_FORMAT", true)[0]).SelectedIndex = ((value & 0x0002) == 0x0002) ? 1 : 0;
							((ComboBox)controls.Find("TEMPERATURE_UNIT", true)[0]).SelectedIndex = ((value & 0x0004) == 0x0004) ? 1 : 0;
							((ComboBox)controls.Find("LCD_ILLUMINATION", true)[0]).SelectedIndex = ((value & 0x0008) == 0x0008) ? 1 : 0;
							((ComboBox)controls.Find("KEYPAD_ILLUMINATION", true)[0]).SelectedIndex = ((value & 0x0010) == 0x0010) ? 1 : 0;
							((ComboBox)controls.Find("PANEL_MODE", true)[0]).SelectedIndex = ((value & 0x0800) == 0x0800) ? 1 : 0;
						}

						if (registers["PANEL_PASSWORD"].value != null && registers["PANEL_PASSWORD"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("PANEL_PASSWORD", true)[0]).Text = registers["PANEL_PASSWORD"].value.ToString();

						if (registers["ENTER_MENU_TIME"].value != null && registers["ENTER_MENU_TIME"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("ENTER_MENU_TIME", true)[0]).Text = registers["ENTER_MENU_TIME"].value.ToString();

						if (registers["EXIT_EDIT_TIME"].value != null && registers["EXIT_EDIT_TIME"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("EXIT_EDIT_TIME", true)[0]).Text = registers["EXIT_EDIT_TIME"].value.ToString();

						if (registers["EXIT_MENU_TIME"].value != null && registers["EXIT_MENU_TIME"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("EXIT_MENU_TIME", true)[0]).Text = registers["EXIT_MENU_TIME"].value.ToString();

						if (registers["REFRESH_TIME"].value != null && registers["REFRESH_TIME"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("REFRESH_TIME", true)[0]).Text = registers["REFRESH_TIME"].value.ToString();

						// The model name is built from the LP name plus a suffix taken from the
						// SENSORS count.
						string cpName = GetLpNameFromRegister();

						if (registers["SENSORS"].value != null)
						{
							uint sensors = Convert.ToUInt32(registers["SENSORS"].value);

							// In these values bit 0 adds "-H" and bit 1 adds "-C" on top of the
							// base value 4, so 7 (4+1+2) gives "-HC". Values other than 4 to 7
							// leave MODEL_NAME as it was.
							switch (sensors)
							{
							case 4: //without humidity and co2 sensors
								((TextBox)controls.Find("MODEL_NAME", true)[0]).Text = cpName;
								break;

							case 5:
								((TextBox)controls.Find("MODEL_NAME", true)[0]).Text = cpName + "-H";
								break;

							case 6:
								((TextBox)controls.Find("MODEL_NAME", true)[0]).Text = cpName + "-C";
								break;

							case 7:
								((TextBox)controls.Find("MODEL_NAME", true)[0]).Text = cpName + "-HC";
								break;

							default:
								break;
							}
						}

					// The high byte holds the version as one number of tenths. For 0x1900 it is
					// 25, printed as 25/10 "." 25%10 = "2.5". The unbox cast needs the value to be
					// stored as a ushort.
					if (registers["MODULE_TYPE_VERSION"].value != null)
						{
							int firmwarever = ((((ushort)registers["MODULE_TYPE_VERSION"].value) & 0xFF00) >> 8);
							((Label)controls.Find("FirmwareVersion", true)[0]).Text = String.Format("{0}.{1}", (firmwarever / 10), (firmwarever % 10));
						}

						// LIVE_TIME is unboxed directly as uint, so this register's value must be
						// stored as exactly that type. It is shown as seconds formatted like the
						// BACnet uptime.
						if (registers["LIVE_TIME"].value != null)
						{
							TimeSpan ts = TimeSpan.FromSeconds((uint)registers["LIVE_TIME"].value);
							((TextBox)controls.Find("LIVE_TIME", true)[0]).Text = ts.CustomTimeSpan();
						}
						break;

					case 1:
						// The LCD light mapping is the reverse of page 0: bit 0x0008 set gives
						// index 0 here, but index 1 on page 0.
						if (registers["LCD_ADDITIONAL"].value != null && registers["LCD_ADDITIONAL"].status == RegisterStatus.Unblocked)
						{
							uint value = Convert.ToUInt32( registers["LCD_ADDITIONAL"].value);
							((ComboBox)controls.Find("LCD_ILLUMINATION", true)[0]).SelectedIndex = ((value & 0x0008) == 0x0008) ? 0 : 1;
						}

						if (registers["LCD_TIME_TO_IDLE"].value != null && registers["LCD_TIME_TO_IDLE"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("LCD_TIME_TO_IDLE", true)[0]).Text = registers["LCD_TIME_TO_IDLE"].value.ToString();

						if (registers["LCD_TIME_TO_STANDBY"].value != null && registers["LCD_TIME_TO_STANDBY"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("LCD_TIME_TO_STANDBY", true)[0]).Text = registers["LCD_TIME_TO_STANDBY"].value.ToString();

						// The current light level is a live reading, so it needs only a value and
						// no Unblocked status.
						if (registers["LCD_ILLUMINATION_CURRENT_VALUE"].value != null)
							((TextBox)controls.Find("LCD_ILLUMINATION_CURRENT_VALUE", true)[0]).Text = registers["LCD_ILLUMINATION_CURRENT_VALUE"].value.ToString();

						if (registers["LCD_ILLUMINATION_FOR_ACTIVE_MODE"].value != null && registers["LCD_ILLUMINATION_FOR_ACTIVE_MODE"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("LCD_ILLUMINATION_FOR_ACTIVE_MODE", true)[0]).Text = registers["LCD_ILLUMINATION_FOR_ACTIVE_MODE"].value.ToString();

						if (registers["LCD_ILLUMINATION_FOR_IDLE_MODE"].value != null && registers["LCD_ILLUMINATION_FOR_IDLE_MODE"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("LCD_ILLUMINATION_FOR_IDLE_MODE", true)[0]).Text = registers["LCD_ILLUMINATION_FOR_IDLE_MODE"].value.ToString();

						if (registers["LCD_ILLUMINATION_FOR_STANDBY_MODE"].value != null && registers["LCD_ILLUMINATION_FOR_STANDBY_MODE"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("LCD_ILLUMINATION_FOR_STANDBY_MODE", true)[0]).Text = registers["LCD_ILLUMINATION_FOR_STANDBY_MODE"].value.ToString();
						break;

					case 2:
						// Bit 0x1000 selects KEYPAD_MODE index 1. The keypad light bit 0x0010 is
						// reversed like the LCD one on page 1: set gives index 0.
						if (registers["KEYPAD_ADDITIONAL"].value != null && registers["KEYPAD_ADDITIONAL"].status == RegisterStatus.Unblocked)
						{
							uint value = Convert.ToUInt32( registers["KEYPAD_ADDITIONAL"].value);
							((ComboBox)controls.Find("KEYPAD_MODE", true)[0]).SelectedIndex = ((value & 0x1000) == 0x1000) ? 1 : 0;
							((ComboBox)controls.Find("KEYPAD_ILLUMINATION", true)[0]).SelectedIndex = ((value & 0x0010) == 0x0010) ? 0 : 1;
						}

						if (registers["KEYPAD_TIME_TO_IDLE"].value != null && registers["KEYPAD_TIME_TO_IDLE"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("KEYPAD_TIME_TO_IDLE", true)[0]).Text = registers["KEYPAD_TIME_TO_IDLE"].value.ToString();

						if (registers["KEYPAD_TIME_TO_STANDBY"].value != null && registers["KEYPAD_TIME_TO_STANDBY"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("KEYPAD_TIME_TO_STANDBY", true)[0]).Text = registers["KEYPAD_TIME_TO_STANDBY"].value.ToString();

						if (registers["KEYPAD_ILLUMINATION_CURRENT_VALUE"].value != null)
							((TextBox)controls.Find("KEYPAD_ILLUMINATION_CURRENT_VALUE", true)[0]).Text = registers["KEYPAD_ILLUMINATION_CURRENT_VALUE"].value.ToString();

						if (registers["KEYPAD_ILLUMINATION_FOR_ACTIVE_MODE"].value != null && registers["KEYPAD_ILLUMINATION_FOR_ACTIVE_MODE"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("KEYPAD_ILLUMINATION_FOR_ACTIVE_MODE", true)[0]).Text = registers["KEYPAD_ILLUMINATION_FOR_ACTIVE_MODE"].value.ToString();

						if (registers["KEYPAD_ILLUMINATION_FOR_IDLE_MODE"].value != null && registers["KEYPAD_ILLUMINATION_FOR_IDLE_MODE"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("KEYPAD_ILLUMINATION_FOR_IDLE_MODE", true)[0]).Text = registers["KEYPAD_ILLUMINATION_FOR_IDLE_MODE"].value.ToString();

						if (registers["KEYPAD_ILLUMINATION_FOR_STANDBY_MODE"].value != null && registers["KEYPAD_ILLUMINATION_FOR_STANDBY_MODE"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("KEYPAD_ILLUMINATION_FOR_STANDBY_MODE", true)[0]).Text = registers["KEYPAD_ILLUMINATION_FOR_STANDBY_MODE"].value.ToString();
						break;

					case 3:
						// ACTIVE is reversed: bit 0 clear gives index 1, set gives 0. The
						// third-point flag at 0x0010 maps straight through.
						if (registers["TEMPERATURE_CONFIGURATION"].value != null && registers["TEMPERATURE_CONFIGURATION"].status == RegisterStatus.Unblocked)
						{
							uint value = Convert.ToUInt32(registers["TEMPERATURE_CONFIGURATION"].value);
							((ComboBox)controls.Find("ACTIVE", true)[0]).SelectedIndex = ((value & 0x0001) == 0) ? 1 : 0;
							((ComboBox)controls.Find("THIRD_POINT_ACTIVE", true)[0]).SelectedIndex = ((value & 0x0010) == 0x0010) ? 1 : 0;
						}

						// The temperature register holds tenths of a degree: 235 becomes 23.5 and
						// shows as "23.5". The "0.0" format uses the current culture, so the
						// decimal separator follows the system locale.
						float temperature = Convert.ToSingle(registers["TEMPERATURE_SENSOR"].value) / 10;
						((TextBox)controls.Find("TEMPERATURE_SENSOR", true)[0]).Text = temperature.ToString("0.0");

						if (registers["TEMPERATURE_FILTER"].value != null && registers["TEMPERATURE_FILTER"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("TEMPERATURE_FILTER", true)[0]).Text = registers["TEMPERATURE_FILTER"].value.ToString();

						// The offset is also in tenths, so -15 is shown as "-1.5".
						if (registers["TEMPERATURE_OFFSET"].value != null && registers["TEMPERATURE_OFFSET"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("TEMPERATURE_OFFSET", true)[0]).Text = (Convert.ToSingle(registers["TEMPERATURE_OFFSET"].value) / 10).ToString("0.0");

						UpdateStringTextBox("TEMPERATURE_NAME", false);
						break;

					case 4:
						// Presence is bit 0 of HUMIDITY_SENSOR_PRESENT. A null value counts as
						// absent, so the controls get disabled and filled with placeholder text.
						bool humidityPresent = registers["HUMIDITY_SENSOR_PRESENT"].value != null;
						if (humidityPresent)
							humidityPresent = (Convert.ToUInt32(registers["HUMIDITY_SENSOR_PRESENT"].value) & 0b_0000_0001) == 0b_0000_0001;
						if (humidityPresent)
						{ //humidity_sensor_present                        
							((ComboBox)controls.Find("HUMIDITY_ACTIVE", true)[0]).Enabled = true;
							((ComboBox)controls.Find("HUMIDITY_THIRD_POINT_ACTIVE", true)[0]).Enabled = true;
							((TextBox)controls.Find("HUMIDITY_SENSOR", true)[0]).Enabled = true;
							((TextBox)controls.Find("HUMIDITY_FILTER", true)[0]).Enabled = true;
							((TextBox)controls.Find("HUMIDITY_OFFSET", true)[0]).Enabled = true;
							((TextBox)controls.Find("HUMIDITY_NAME", true)[0]).Enabled = true;

							if (registers["HUMIDITY_CONFIGURATION"].value != null && registers["HUMIDITY_CONFIGURATION"].status == RegisterStatus.Unblocked)
							{
								uint value = Convert.ToUInt32(registers["HUMIDITY_CONFIGURATION"].value);
								((ComboBox)controls.Find("HUMIDITY_ACTIVE", true)[0]).SelectedIndex = ((value & 0x0001) == 0) ? 1 : 0;
								((ComboBox)controls.Find("HUMIDITY_THIRD_POINT_ACTIVE", true)[0]).SelectedIndex = ((value & 0x0010) == 0x0010) ? 1 : 0;
							}

							if (registers["HUMIDITY_SENSOR"].value != null)
							{
								// Humidity is in tenths like temperature: 456 shows as "45.6".
								float humidity = Convert.ToSingle(registers["HUMIDITY_SENSOR"].value) / 10;
								((TextBox)controls.Find("HUMIDITY_SENSOR", true)[0]).Text = humidity.ToString("0.0");
							}

							if (registers["HUMIDITY_FILTER"].value != null && registers["HUMIDITY_FILTER"].status == RegisterStatus.Unblocked)
								((TextBox)controls.Find("HUMIDITY_FILTER", true)[0]).Text = registers["HUMIDITY_FILTER"].value.ToString();

							// Unlike the other scaled fields, the humidity offset has no "0.0"
							// format, so 10 shows as "1" and 5 as "0.5".
							if (registers["HUMIDITY_OFFSET"].value != null && registers["HUMIDITY_OFFSET"].status == RegisterStatus.Unblocked)
								((TextBox)controls.Find("HUMIDITY_OFFSET", true)[0]).Text = (Convert.ToSingle(registers["HUMIDITY_OFFSET"].value) / 10).ToString();

							UpdateStringTextBox("HUMIDITY_NAME", false);
						}
						else
						{
							((ComboBox)controls.Find("HUMIDITY_ACTIVE", true)[0]).Enabled = false;
							((ComboBox)controls.Find("HUMIDITY_THIRD_POINT_ACTIVE", true)[0]).Enabled = false;
							((TextBox)controls.Find("HUMIDITY_SENSOR", true)[0]).Enabled = false;
							((TextBox)controls.Find("HUMIDITY_FILTER", true)[0]).Enabled = false;
							((TextBox)controls.Find("HUMIDITY_OFFSET", true)[0]).Enabled = false;
							((TextBox)controls.Find("HUMIDITY_NAME", true)[0]).Enabled = false;

							((ComboBox)controls.Find("HUMIDITY_ACTIVE", true)[0]).Text = "Sensor not present";
							((ComboBox)controls.Find("HUMIDITY_THIRD_POINT_ACTIVE", true)[0]).Text = "Sensor not present";
							((TextBox)controls.Find("HUMIDITY_SENSOR", true)[0]).Text = "Sensor not present";
							((TextBox)controls.Find("HUMIDITY_FILTER", true)[0]).Text = "Sensor not present";
							((TextBox)controls.Find("HUMIDITY_OFFSET", true)[0]).Text = "Sensor not present";
							((TextBox)controls.Find("HUMIDITY_NAME", true)[0]).Text = "Sensor not present";
						}
						break;

					case 5:
						// CO2 presence is bit 1 (0x02) of its register, while humidity uses bit 0,
						// so a value of 3 marks both sensors present.
						bool co2Present = registers["CO2_SENSOR_PRESENT"].value != null;
						if (co2Present)
							co2Present = (Convert.ToUInt32(registers["CO2_SENSOR_PRESENT"].value) & 0b_0000_0010) == 0b_0000_0010;
						if (co2Present)
						{ // co2_sensor_present                        
							((TextBox)controls.Find("CO2_STATE", true)[0]).Enabled = true;
							((ComboBox)controls.Find("CO2_ACTIVE", true)[0]).Enabled = true;
							((ComboBox)controls.Find("IN_ALARM_LCD_FLASHING", true)[0]).Enabled = true;
							((ComboBox)controls.Find("IN_ALARM_BUZZER", true)[0]).Enabled = true;
							((ComboBox)controls.Find("IN_ALARM_SHOW_HIGH", true)[0]).Enabled = true;
							((ComboBox)controls.Find("CO2_ALARM_CONFIRM_ENABLE", true)[0]).Enabled = true;

							((TextBox)controls.Find("CO2_SENSOR", true)[0]).Enabled = true;
							((TextBox)controls.Find("CO2_FILTER", true)[0]).Enabled = true;
							((TextBox)controls.Find("CO2_OFFSET", true)[0]).Enabled = true;
							((TextBox)controls.Find("CO2_SETPOINT", true)[0]).Enabled = true;
							((TextBox)controls.Find("CO2_HYSTERESIS", true)[0]).Enabled = true;
							((TextBox)controls.Find("CO2_NAME", true)[0]).Enabled = true;

							// The absent branch below writes "Sensor not present" into these combo
							// boxes. When the sensor shows up again, that text is cleared here so
							// it does not stay next to the real selection.
							if (((ComboBox)controls.Find("CO2_ACTIVE", true)[0]).Text == "Sensor not present")
							{
								((ComboBox)controls.Find("CO2_ACTIVE", true)[0]).Text = null;
							}

							if (((ComboBox)controls.Find("IN_ALARM_BUZZER", true)[0]).Text == "Sensor not present")
							{
								((ComboBox)controls.Find("IN_ALARM_BUZZER", true)[0]).Text = null;
							}

							if (((ComboBox)controls.Find("IN_ALARM_SHOW_HIGH", true)[0]).Text == "Sensor not present")
							{
								((ComboBox)controls.Find("IN_ALARM_SHOW_HIGH", true)[0]).Text = null;
							}

							if (((ComboBox)controls.Find("IN_ALARM_LCD_FLASHING", true)[0]).Text == "Sensor not present")
							{
								((ComboBox)controls.Find("IN_ALARM_LCD_FLASHING", true)[0]).Text = null;
							}

							if (((ComboBox)controls.Find("CO2_ALARM_CONFIRM_ENABLE", true)[0]).Text == "Sensor not present")
							{
								((ComboBox)controls.Find("CO2_ALARM_CONFIRM_ENABLE", true)[0]).Text = null;
							}

							// CO2_ACTIVE is reversed to its bit: bit 0 set gives index 0, clear
							// gives index 1.
							if (registers["CO2_CONFIGURATION"].value != null && registers["CO2_CONFIGURATION"].status == RegisterStatus.Unblocked)
							{
								uint value = Convert.ToUInt32(registers["CO2_CONFIGURATION"].value);
								((ComboBox)controls.Find("CO2_ACTIVE", true)[0]).SelectedIndex = ((value & 0x0001) == 0x0001) ? 0 : 1;
							}

							// Bits 0x0020, 0x0040, 0x0080 and 0x0100 of CO2_ADDITIONAL drive the
							// four alarm-behaviour combo boxes, with set giving index 1.
							if (registers["CO2_ADDITIONAL"].value != null && registers["CO2_ADDITIONAL"].status == RegisterStatus.Unblocked)
							{
								uint value = Convert.ToUInt32(registers["CO2_ADDITIONAL"].value);
								((ComboBox)controls.Find("IN_ALARM_LCD_FLASHING", true)[0]).SelectedIndex = ((value & 0x0020) == 0x0020) ? 1 : 0;
								((ComboBox)controls.Find("IN_ALARM_BUZZER", true)[0]).SelectedIndex = ((value & 0x0040) == 0x0040) ? 1 : 0;
								((ComboBox)controls.Find("IN_ALARM_SHOW_HIGH", true)[0]).SelectedIndex = ((value & 0x0080) == 0x0080) ? 1 : 0;
								((ComboBox)controls.Find("CO2_ALARM_CONFIRM_ENABLE", true)[0]).SelectedIndex = ((value & 0x0100) == 0x0100) ? 1 : 0;
							}

							// For Alarm 
							if (registers["CO2_ALARM_STATUS"].value != null)
							{

								// The status is parsed from its text, so any boxed integer type
								// works. Values other than 0, 1 and 3 change neither the button
								// nor the state text.
								var status = int.Parse(registers["CO2_ALARM_STATUS"].value.ToString());
								switch (status)
								{
									// With no alarm, the confirm button is always disabled. The
									// confirmed flag and the "NO ALARM" text are reset only once
									// the CO2 reading differs from the value stored in
									// confirmedCO2AlarmValue; while it is still equal, CO2_STATE
									// keeps its old text.
									case 0:
										((Button)controls.Find("CONFIRM_ALARM", true)[0]).Enabled = false;
										if (confirmedCO2AlarmValue != Convert.ToUInt32(registers["CO2_SENSOR"].value))
										{
											confirmedCO2Alarm = false;
											((TextBox)controls.Find("CO2_STATE", true)[0]).Text = "NO ALARM";
										}
										break;
									// Statuses 1 and 3 both count as an alarm. The confirm button
									// is enabled only while confirmedCO2Alarm is false, so an
									// alarm that was already confirmed does not offer the button
									// again.
									case 1:
									case 3:
										((TextBox)controls.Find("CO2_STATE", true)[0]).Text = "ALARM";
										if (!confirmedCO2Alarm)
										{
											((Button)controls.Find("CONFIRM_ALARM", true)[0]).Enabled = true;
										}
										break;
								}
							}

							// The reading and the whole group of CO2 settings below are shown only
							// when both the sensor and setpoint registers have values. The CO2
							// values are shown unscaled.
							if (registers["CO2_SENSOR"].value != null && registers["CO2_SETPOINT"].value != null)
							{
								uint value = Convert.ToUInt32(registers["CO2_SENSOR"].value);
								uint v = Convert.ToUInt32(registers["CO2_SETPOINT"].value);

								((TextBox)controls.Find("CO2_SENSOR", true)[0]).Text = value.ToString();

								if (registers["CO2_FILTER"].value != null && registers["CO2_FILTER"].status == RegisterStatus.Unblocked)
									((TextBox)controls.Find("CO2_FILTER", true)[0]).Text = registers["CO2_FILTER"].value.ToString();

								if (registers["CO2_OFFSET"].value != null && registers["CO2_OFFSET"].status == RegisterStatus.Unblocked)
									((TextBox)controls.Find("CO2_OFFSET", true)[0]).Text = registers["CO2_OFFSET"].value.ToString();

								if (registers["CO2_SETPOINT"].value != null && registers["CO2_SETPOINT"].status == RegisterStatus.Unblocked)
									((TextBox)controls.Find("CO2_SETPOINT", true)[0]).Text = v.ToString();

								if (registers["CO2_HYSTERESIS"].value != null && registers["CO2_HYSTERESIS"].status == RegisterStatus.Unblocked)
									((TextBox)controls.Find("CO2_HYSTERESIS", true)[0]).Text = registers["CO2_HYSTERESIS"].value.ToString();
							}

							UpdateStringTextBox("CO2_NAME", false);
						}
						else
						{
							((TextBox)controls.Find("CO2_STATE", true)[0]).Enabled = false;
							((ComboBox)controls.Find("CO2_ACTIVE", true)[0]).Enabled = false;
							((ComboBox)controls.Find("IN_ALARM_LCD_FLASHING", true)[0]).Enabled = false;
							((ComboBox)controls.Find("IN_ALARM_BUZZER", true)[0]).Enabled = false;
							((ComboBox)controls.Find("IN_ALARM_SHOW_HIGH", true)[0]).Enabled = false;
							((ComboBox)controls.Find("CO2_ALARM_CONFIRM_ENABLE", true)[0]).Enabled = false;
							((TextBox)controls.Find("CO2_SENSOR", true)[0]).Enabled = false;
							((TextBox)controls.Find("CO2_FILTER", true)[0]).Enabled = false;
							((TextBox)controls.Find("CO2_OFFSET", true)[0]).Enabled = false;
							((TextBox)controls.Find("CO2_SETPOINT", true)[0]).Enabled = false;
							((TextBox)controls.Find("CO2_HYSTERESIS", true)[0]).Enabled = false;
							((TextBox)controls.Find("CO2_NAME", true)[0]).Enabled = false;

							((Button)controls.Find("CONFIRM_ALARM", true)[0]).Enabled = false;

							((TextBox)controls.Find("CO2_STATE", true)[0]).Text = "Sensor not present";
							((ComboBox)controls.Find("CO2_ACTIVE", true)[0]).Text = "Sensor not present";
							((ComboBox)controls.Find("IN_ALARM_LCD_FLASHING", true)[0]).Text = "Sensor not present";
							((ComboBox)controls.Find("IN_ALARM_BUZZER", true)[0]).Text = "Sensor not present";
							((ComboBox)controls.Find("IN_ALARM_SHOW_HIGH", true)[0]).Text = "Sensor not present";
							((ComboBox)controls.Find("CO2_ALARM_CONFIRM_ENABLE", true)[0]).Text = "Sensor not present";
							((TextBox)controls.Find("CO2_SENSOR", true)[0]).Text = "Sensor not present";
							((TextBox)controls.Find("CO2_FILTER", true)[0]).Text = "Sensor not present";
							((TextBox)controls.Find("CO2_OFFSET", true)[0]).Text = "Sensor not present";
							((TextBox)controls.Find("CO2_SETPOINT", true)[0]).Text = "Sensor not present";
							((TextBox)controls.Find("CO2_HYSTERESIS", true)[0]).Text = "Sensor not present";
							((TextBox)controls.Find("CO2_NAME", true)[0]).Text = "Sensor not present";
						}
						break;

					case 6:
						// Bit 0 is reversed (clear gives SETPOINT_ACTIVE index 1). Bits 0x0002
						// through 0x0020 give index 1 when set, one per combo box.
						if (registers["SETPOINT_CONFIGURATION"].value != null && registers["SETPOINT_CONFIGURATION"].status == RegisterStatus.Unblocked)
						{
							uint value = Convert.ToUInt32(registers["SETPOINT_CONFIGURATION"].value);
							((ComboBox)controls.Find("SETPOINT_ACTIVE", true)[0]).SelectedIndex = ((value & 0x0001) == 0) ? 1 : 0;
							((ComboBox)controls.Find("SETPOINT_EDITABLE", true)[0]).SelectedIndex = ((value & 0x0002) == 0x0002) ? 1 : 0;
							((ComboBox)controls.Find("SETPOINT_OPERATING_MODE", true)[0]).SelectedIndex = ((value & 0x0004) == 0x0004) ? 1 : 0;
							((ComboBox)controls.Find("SETPOINT_DISPLAY", true)[0]).SelectedIndex = ((value & 0x0008) == 0x0008) ? 1 : 0;
							((ComboBox)controls.Find("SETPOINT_THIRD_POINT_ACTIVE", true)[0]).SelectedIndex = ((value & 0x0010) == 0x0010) ? 1 : 0;
							((ComboBox)controls.Find("SETPOINT_FAST_EDIT_MODE", true)[0]).SelectedIndex = ((value & 0x0020) == 0x0020) ? 1 : 0;
						}

						// All setpoint values are in tenths: 215 shows as "21.5".
						if (registers["ACTUAL_SETPOINT"].value != null && registers["ACTUAL_SETPOINT"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("ACTUAL_SETPOINT", true)[0]).Text = (Convert.ToSingle(registers["ACTUAL_SETPOINT"].value) / 10).ToString("0.0");

						// The effective setpoint is a computed reading, so it is shown whenever it
						// has a value, with no status check.
						if (registers["EFFECTIVE_SETPOINT"].value != null)
							((TextBox)controls.Find("EFFECTIVE_SETPOINT", true)[0]).Text = (Convert.ToSingle(registers["EFFECTIVE_SETPOINT"].value) / 10).ToString("0.0");

						if (registers["OFFSET_SETPOINT"].value != null && registers["OFFSET_SETPOINT"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("OFFSET_SETPOINT", true)[0]).Text = (Convert.ToSingle(registers["OFFSET_SETPOINT"].value) / 10).ToString("0.0");

						if (registers["SETPOINT_DEFAULT"].value != null && registers["SETPOINT_DEFAULT"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("SETPOINT_DEFAULT", true)[0]).Text = (Convert.ToSingle(registers["SETPOINT_DEFAULT"].value) / 10).ToString("0.0");

						if (registers["SETPOINT_LOW_LIMIT"].value != null && registers["SETPOINT_LOW_LIMIT"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("SETPOINT_LOW_LIMIT", true)[0]).Text = (Convert.ToSingle(registers["SETPOINT_LOW_LIMIT"].value) / 10).ToString("0.0");

						if (registers["SETPOINT_HIGH_LIMIT"].value != null && registers["SETPOINT_HIGH_LIMIT"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("SETPOINT_HIGH_LIMIT", true)[0]).Text = (Convert.ToSingle(registers["SETPOINT_HIGH_LIMIT"].value) / 10).ToString("0.0");

						if (registers["SETPOINT_OFFSET_RANGE"].value != null && registers["SETPOINT_OFFSET_RANGE"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("SETPOINT_OFFSET_RANGE", true)[0]).Text = (Convert.ToSingle(registers["SETPOINT_OFFSET_RANGE"].value) / 10).ToString("0.0");

						// The step is in hundredths rather than tenths: 50 becomes 0.5 and shows
						// as "0.5".
						if (registers["SETPOINT_STEP"].value != null && registers["SETPOINT_STEP"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("SETPOINT_STEP", true)[0]).Text = (Convert.ToSingle(registers["SETPOINT_STEP"].value) / 100).ToString("0.0");

						UpdateStringTextBox("SETPOINT_NAME", false);
						break;

					case 7:
						// FAN_CONFIGURATION bits 0x0001, 0x0002, 0x0004, 0x0020 and 0x0040 each
						// set one combo box to index 1. Bits 0x0008 and 0x0010 are not read here.
						if (registers["FAN_CONFIGURATION"].value != null && registers["FAN_CONFIGURATION"].status == RegisterStatus.Unblocked)
						{
							uint value = Convert.ToUInt32( registers["FAN_CONFIGURATION"].value);
							((ComboBox)controls.Find("VISIBLE_FAN_CURRENT_SPEED", true)[0]).SelectedIndex = ((value & 0x0001) == 0x0001) ? 1 : 0;
							((ComboBox)controls.Find("FAN_EDITABLE", true)[0]).SelectedIndex = ((value & 0x0002) == 0x0002) ? 1 : 0;
							((ComboBox)controls.Find("FAN_PART_EDITABLE", true)[0]).SelectedIndex = ((value & 0x0004) == 0x0004) ? 1 : 0;
							((ComboBox)controls.Find("FAN_FAST_EDIT_MODE", true)[0]).SelectedIndex = ((value & 0x0020) == 0x0020) ? 1 : 0;
							((ComboBox)controls.Find("FAN_LOCAL_MODE", true)[0]).SelectedIndex = ((value & 0x0040) == 0x0040) ? 1 : 0;
						}

						if (registers["FAN_ICON_FLASHING_TIME"].value != null && registers["FAN_ICON_FLASHING_TIME"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("FAN_ICON_FLASHING_TIME", true)[0]).Text = registers["FAN_ICON_FLASHING_TIME"].value.ToString();

						// A value outside the list falls back to index 0 rather than going past
						// the combo box items: speed 9 gives 0, speed 3 gives 3. The limits are 7
						// for speed and type and 6 for mode.
						if (registers["FAN_CURRENT_SPEED"].value != null && registers["FAN_CURRENT_SPEED"].status == RegisterStatus.Unblocked)
						{
							((ComboBox)controls.Find("FAN_CURRENT_SPEED", true)[0]).SelectedIndex = Convert.ToUInt16(registers["FAN_CURRENT_SPEED"].value) >= 7 ? 0 : Convert.ToUInt16(registers["FAN_CURRENT_SPEED"].value);
						}
						if (registers["FAN_MODE"].value != null && registers["FAN_MODE"].status == RegisterStatus.Unblocked)
						{
							((ComboBox)controls.Find("FAN_MODE", true)[0]).SelectedIndex = Convert.ToUInt16(registers["FAN_MODE"].value) >= 6 ? 0 : Convert.ToUInt16(registers["FAN_MODE"].value);
						}
						if (registers["FAN_TYPE"].value != null && registers["FAN_TYPE"].status == RegisterStatus.Unblocked)
						{
						((ComboBox)controls.Find("FAN_TYPE", true)[0]).SelectedIndex = Convert.ToUInt16(registers["FAN_TYPE"].value) >= 7 ? 0 : Convert.ToUInt16(registers["FAN_TYPE"].value);
                                    }

						// Refreshes the five mode name fields FAN_MODE_0_NAME to FAN_MODE_4_NAME.
						for (int i = 0; i < 5; ++i)
						{
							string lid = String.Format("FAN_MODE_{0}_NAME", i);
							UpdateStringTextBox(lid, false);
						}
						break;

					case 8:
						// Uses the same bit layout as the fan flags, minus the bit 0x0004: 0x0001,
						// 0x0002, 0x0020 and 0x0040.
						if (registers["OCCUPANCY_CONFIGURATION"].value != null && registers["OCCUPANCY_CONFIGURATION"].status == RegisterStatus.Unblocked)
						{
							uint value =Convert.ToUInt32( registers["OCCUPANCY_CONFIGURATION"].value);
							((ComboBox)controls.Find("VISIBLE_OCCUPIED_STATUS", true)[0]).SelectedIndex = ((value & 0x0001) == 0x0001) ? 1 : 0;
							((ComboBox)controls.Find("OCCUPANCY_EDITABLE", true)[0]).SelectedIndex = ((value & 0x0002) == 0x0002) ? 1 : 0;
							((ComboBox)controls.Find("OCCUPANCY_FAST_EDIT_MODE", true)[0]).SelectedIndex = ((value & 0x0020) == 0x0020) ? 1 : 0;
							((ComboBox)controls.Find("OCCUPANCY_LOCAL_MODE", true)[0]).SelectedIndex = ((value & 0x0040) == 0x0040) ? 1 : 0;
						}

						// Status values of 4 or more and mode values of 2 or more fall back to
						// index 0.
						if (registers["OCCUPANCY_CURRENT_STATUS"].value != null && registers["OCCUPANCY_CURRENT_STATUS"].status == RegisterStatus.Unblocked)
                        ((ComboBox)controls.Find("OCCUPANCY_CURRENT_STATUS", true)[0]).SelectedIndex = Convert.ToUInt16(registers["OCCUPANCY_CURRENT_STATUS"].value) >= 4 ? 0 : Convert.ToUInt16(registers["OCCUPANCY_CURRENT_STATUS"].value);

                    if (registers["OCCUPANCY_MODE"].value != null && registers["OCCUPANCY_MODE"].status == RegisterStatus.Unblocked)
                        ((ComboBox)controls.Find("OCCUPANCY_MODE", true)[0]).SelectedIndex = Convert.ToUInt16(registers["OCCUPANCY_MODE"].value) >= 2 ? 0 : Convert.ToUInt16(registers["OCCUPANCY_MODE"].value);               

                        UpdateStringTextBox("LCD_DISPLAY_FOR_OCC_MODE", false);
						UpdateStringTextBox("LCD_DISPLAY_FOR_UNOC_MODE", false);
						break;

					case 9:
						// The register holds the baud rate divided by ten: 960 shows here as "9600
						// baud", while the editable baudrate box further down shows the raw 960.
						if (registers["BOUD_RATE"].value != null)
							((TextBox)controls.Find("actualBaudrate", true)[0]).Text = ((ushort)registers["BOUD_RATE"].value * 10).ToString() + " baud";

					if (registers["SUBTYPE"].value != null && registers["CFG_DIP_SWITCH"].value != null)
					{

						var subtype = (ushort)registers["SUBTYPE"].value;
						var cfgDipSwitch = (ushort)registers["CFG_DIP_SWITCH"].value;

						// Subtype 0 offers all three protocols. Any other subtype offers only
						// BACnet when DIP switch bit 0 is set, and otherwise only the two Modbus
						// protocols. The item list is cleared and rebuilt on every refresh, so
						// SelectedIndex is set again each time.
						if (subtype == 0)
						{
							((ComboBox)controls.Find($"ProtocolType", true)[0]).Items.Clear();
							((ComboBox)controls.Find($"ProtocolType", true)[0]).Items.Add("Modbus RTU");
							((ComboBox)controls.Find($"ProtocolType", true)[0]).Items.Add("Modbus ASCII");
							((ComboBox)controls.Find($"ProtocolType", true)[0]).Items.Add("BACnet");

							if (registers["PROTOCOL_TYPE"].value != null && registers["PROTOCOL_TYPE"].status == RegisterStatus.Unblocked)
							{
								int y = 0;
								// PROTOCOL_TYPE 0, 1 and 2 map to the same index; any other value
								// falls back to 0 (Modbus RTU).
								int x = (ushort)registers["PROTOCOL_TYPE"].value;
								switch (x)
								{
									case 0:
										y = 0;
										break;
									case 1:
										y = 1;
										break;

									case 2:
										y = 2;
										break;
									default: y = 0; break;
								}
								((ComboBox)controls.Find($"ProtocolType", true)[0]).SelectedIndex = y;
							}
						}
						else if ((cfgDipSwitch & 0x01) == 0x01)
						{
							((ComboBox)controls.Find($"ProtocolType", true)[0]).Items.Clear();
							((ComboBox)controls.Find($"ProtocolType", true)[0]).Items.Add("BACnet");
							((ComboBox)controls.Find($"ProtocolType", true)[0]).SelectedIndex = 0;
						}
						else
						{
							((ComboBox)controls.Find($"ProtocolType", true)[0]).Items.Clear();
							((ComboBox)controls.Find($"ProtocolType", true)[0]).Items.Add("Modbus RTU");
							((ComboBox)controls.Find($"ProtocolType", true)[0]).Items.Add("Modbus ASCII");

							// Only two items exist in this branch, so PROTOCOL_TYPE 2 or higher
							// falls back to index 0 here.
							int y = 0;
							int x = (ushort)registers["PROTOCOL_TYPE"].value;
							switch (x)
							{
								case 0:
									y = 0;
									break;
								case 1:
									y = 1;
									break;
								default: y = 0; break;
							}
							((ComboBox)controls.Find($"ProtocolType", true)[0]).SelectedIndex = y;
						}
					}

					if (registers["BACNET_DEVICE_ID_HI"].value != null && registers["BACNET_DEVICE_ID_HI"].status == RegisterStatus.Unblocked &&
						registers["BACNET_DEVICE_ID_LO"].value != null && registers["BACNET_DEVICE_ID_LO"].status == RegisterStatus.Unblocked)
						{
							// The 32-bit device ID is split across two 16-bit registers: HI 0x000C
							// and LO 0x9F10 give 0x000C9F10 = 827152.
							uint temp = ((uint)(ushort)registers["BACNET_DEVICE_ID_HI"].value << 16) + (ushort)registers["BACNET_DEVICE_ID_LO"].value;

							// All bits set (both halves 0xFFFF) is treated as no stored ID, and a
							// derived ID is shown from the Modbus address instead. With address 5
							// that is 826133 on a BACnet slave that is not an IP module, and
							// 826005 otherwise. It is left unchanged if the address has no value.
							if (temp == 0xFFFFFFFF)
							{
								if (isBacNetSlave && !isIpModule)
								{
									if (registers["MODBUS_ADDRESS"].value != null)
										((TextBox)controls.Find("BacnetId", true)[0]).Text = (826128 + (ushort)registers["MODBUS_ADDRESS"].value).ToString();
								}
								else
								{
									if (registers["MODBUS_ADDRESS"].value != null)
										((TextBox)controls.Find("BacnetId", true)[0]).Text = (826000 + (ushort)registers["MODBUS_ADDRESS"].value).ToString();
								}
							}
							else
							{
								((TextBox)controls.Find("BacnetId", true)[0]).Text = temp.ToString();
							}
						}

					if (registers["MODBUS_ADDRESS"].value != null && registers["MODBUS_ADDRESS"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("MODBUS_ADDRESS", true)[0]).Text = registers["MODBUS_ADDRESS"].value.ToString();

						if (registers["BOUD_RATE"].value != null && registers["BOUD_RATE"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("baudrate", true)[0]).Text = ((ushort)registers["BOUD_RATE"].value).ToString();

						// The register stores the actual count: 1 stop bit gives index 0 and 2
						// gives index 1. The data bits are offset by 7 the same way (8 gives index
						// 1), while parity is used directly as the index.
						if (registers["STOP_BITS"].value != null && registers["STOP_BITS"].status == RegisterStatus.Unblocked)
							((ComboBox)controls.Find("stopbits", true)[0]).SelectedIndex = (ushort)registers["STOP_BITS"].value - 1;

						if (registers["DATA_BITS"].value != null && registers["DATA_BITS"].status == RegisterStatus.Unblocked)
							((ComboBox)controls.Find("databits", true)[0]).SelectedIndex = (ushort)registers["DATA_BITS"].value - 7;

						if (registers["PARITY_BITS"].value != null && registers["PARITY_BITS"].status == RegisterStatus.Unblocked)
							((ComboBox)controls.Find("parity", true)[0]).SelectedIndex = (ushort)registers["PARITY_BITS"].value;

						if (registers["REPLY_DELAY"].value != null && registers["REPLY_DELAY"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("response", true)[0]).Text = ((ushort)registers["REPLY_DELAY"].value).ToString();

						// The message counters are readings and need only a value, not an
						// Unblocked status.
						if (registers["RECEIVED_MESSAGES"].value != null)
							((TextBox)controls.Find("RECEIVED_MESSAGES", true)[0]).Text = registers["RECEIVED_MESSAGES"].value.ToString();

						if (registers["ERROR_MESSAGES"].value != null)
							((TextBox)controls.Find("ERROR_MESSAGES", true)[0]).Text = registers["ERROR_MESSAGES"].value.ToString();

						if (registers["SENT_MESSAGES"].value != null)
							((TextBox)controls.Find("SENT_MESSAGES", true)[0]).Text = registers["SENT_MESSAGES"].value.ToString();
						break;

					// This page applies only to modules whose LP name is CP-VAV; for any other
					// module the break leaves it untouched.
					case 10:
						// CP-VAV Configuration Registers
						// CP-VAV

						if (GetLpNameFromRegister() != "CP-VAV")
							break;

						// The register only gates this line: the index comes from
						// unitIsImperial(imperial), so it follows the unit switch rather than the
						// stored value.
						if (registers["VAV_CONFIGURATION_UNITS"].value != null & registers["VAV_CONFIGURATION_UNITS"].status == RegisterStatus.Unblocked)
							((ComboBox)controls.Find("VAV_CONFIGURATION_UNITS", true)[0]).SelectedIndex = unitIsImperial(imperial) ? 1 : 0;

						// Device type, dual heat, occupancy, window and damper direction use the
						// register value directly as the index. The source and priority combo
						// boxes below subtract 1, so register value 1 selects the first item.
						if (registers["VAV_CONFIGURATION_DEVICE_TYPE"].value != null & registers["VAV_CONFIGURATION_DEVICE_TYPE"].status == RegisterStatus.Unblocked)
						{
							((ComboBox)controls.Find("VAV_CONFIGURATION_DEVICE_TYPE", true)[0]).SelectedIndex = (int)Int16.Parse(registers["VAV_CONFIGURATION_DEVICE_TYPE"].value.ToString());
						}
						if (registers["VAV_CONFIGURATION_REHEATER"].value != null & registers["VAV_CONFIGURATION_REHEATER"].status == RegisterStatus.Unblocked)
							((ComboBox)controls.Find("VAV_CONFIGURATION_REHEATER", true)[0]).SelectedIndex = Int16.Parse(registers["VAV_CONFIGURATION_REHEATER"].value.ToString()) - 1;

						if (registers["VAV_CONFIGURATION_PERIMETER"].value != null & registers["VAV_CONFIGURATION_PERIMETER"].status == RegisterStatus.Unblocked)
							((ComboBox)controls.Find("VAV_CONFIGURATION_PERIMETER", true)[0]).SelectedIndex = Int16.Parse(registers["VAV_CONFIGURATION_PERIMETER"].value.ToString()) - 1;

						if (registers["VAV_CONFIGURATION_FAN"].value != null & registers["VAV_CONFIGURATION_FAN"].status == RegisterStatus.Unblocked)
							((ComboBox)controls.Find("VAV_CONFIGURATION_FAN", true)[0]).SelectedIndex = Int16.Parse(registers["VAV_CONFIGURATION_FAN"].value.ToString()) - 1;

						if (registers["VAV_CONFIGURATION_DISCARGE"].value != null & registers["VAV_CONFIGURATION_DISCARGE"].status == RegisterStatus.Unblocked)
							((ComboBox)controls.Find("VAV_CONFIGURATION_DISCARGE", true)[0]).SelectedIndex = Int16.Parse(registers["VAV_CONFIGURATION_DISCARGE"].value.ToString()) - 1;

						if (registers["VAV_CONFIGURATION_ROOM"].value != null & registers["VAV_CONFIGURATION_ROOM"].status == RegisterStatus.Unblocked)
							((ComboBox)controls.Find("VAV_CONFIGURATION_ROOM", true)[0]).SelectedIndex = Int16.Parse(registers["VAV_CONFIGURATION_ROOM"].value.ToString()) - 1;

						// The VAV setpoint is in tenths but is formatted with the invariant
						// culture, so 215 always shows as "21.5" with a dot whatever the locale;
						// earlier pages use the current culture.
						if (registers["VAV_CONFIGURATION_SETPOINT"].value != null & registers["VAV_CONFIGURATION_SETPOINT"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("VAV_CONFIGURATION_SETPOINT", true)[0]).Text = (Convert.ToSingle(registers["VAV_CONFIGURATION_SETPOINT"].value) / 10).ToString("0.0", CultureInfo.InvariantCulture);

						if (registers["VAV_CONFIGURATION_CO2"].value != null & registers["VAV_CONFIGURATION_CO2"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("VAV_CONFIGURATION_CO2", true)[0]).Text = registers["VAV_CONFIGURATION_CO2"].value.ToString();

						if (registers["VAV_CONFIGURATION_HEATER_PRIORITY"].value != null & registers["VAV_CONFIGURATION_HEATER_PRIORITY"].status == RegisterStatus.Unblocked)
							((ComboBox)controls.Find("VAV_CONFIGURATION_HEATER_PRIORITY", true)[0]).SelectedIndex = Int16.Parse(registers["VAV_CONFIGURATION_HEATER_PRIORITY"].value.ToString()) - 1;

						if (registers["VAV_CONFIGURATION_DUAL_HEAT"].value != null & registers["VAV_CONFIGURATION_DUAL_HEAT"].status == RegisterStatus.Unblocked)
							((ComboBox)controls.Find("VAV_CONFIGURATION_DUAL_HEAT", true)[0]).SelectedIndex = (int)Int16.Parse(registers["VAV_CONFIGURATION_DUAL_HEAT"].value.ToString());

						if (registers["VAV_CONFIGURATION_OCCUPANCY"].value != null & registers["VAV_CONFIGURATION_OCCUPANCY"].status == RegisterStatus.Unblocked)
							((ComboBox)controls.Find("VAV_CONFIGURATION_OCCUPANCY", true)[0]).SelectedIndex = (int)Int16.Parse(registers["VAV_CONFIGURATION_OCCUPANCY"].value.ToString());

						if (registers["VAV_CONFIGURATION_WINDOW"].value != null & registers["VAV_CONFIGURATION_WINDOW"].status == RegisterStatus.Unblocked)
							((ComboBox)controls.Find("VAV_CONFIGURATION_WINDOW", true)[0]).SelectedIndex = (int)Int16.Parse(registers["VAV_CONFIGURATION_WINDOW"].value.ToString());

						if (registers["VAV_CONFIGURATION_DAMP_DIR"].value != null & registers["VAV_CONFIGURATION_DAMP_DIR"].status == RegisterStatus.Unblocked)
							((ComboBox)controls.Find("VAV_CONFIGURATION_DAMP_DIR", true)[0]).SelectedIndex = (int)Int16.Parse(registers["VAV_CONFIGURATION_DAMP_DIR"].value.ToString());

						if (registers["VAV_CONFIGURATION_CO2_SOURCE"].value != null & registers["VAV_CONFIGURATION_CO2_SOURCE"].status == RegisterStatus.Unblocked)
							((ComboBox)controls.Find("VAV_CONFIGURATION_CO2_SOURCE", true)[0]).SelectedIndex = Int16.Parse(registers["VAV_CONFIGURATION_CO2_SOURCE"].value.ToString()) - 1;

						if (registers["VAV_CONFIGURATION_SPACE_SOURCE"].value != null & registers["VAV_CONFIGURATION_SPACE_SOURCE"].status == RegisterStatus.Unblocked)
							((ComboBox)controls.Find("VAV_CONFIGURATION_SPACE_SOURCE", true)[0]).SelectedIndex = Int16.Parse(registers["VAV_CONFIGURATION_SPACE_SOURCE"].value.ToString()) - 1;

						if (registers["VAV_CONFIGURATION_SETPOINT_SOURCE"].value != null & registers["VAV_CONFIGURATION_SETPOINT_SOURCE"].status == RegisterStatus.Unblocked)
							((ComboBox)controls.Find("VAV_CONFIGURATION_SETPOINT_SOURCE", true)[0]).SelectedIndex = Int16.Parse(registers["VAV_CONFIGURATION_SETPOINT_SOURCE"].value.ToString()) - 1;




						// The VAV settings are shown based on status alone and are displayed as
						// raw register text.
						if (registers["VAV_SETTINGS_MIN_HEATING"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("VAV_SETTINGS_MIN_HEATING", true)[0]).Text = registers["VAV_SETTINGS_MIN_HEATING"].value.ToString();

						if (registers["VAV_SETTINGS_MAX_HEATING"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("VAV_SETTINGS_MAX_HEATING", true)[0]).Text = registers["VAV_SETTINGS_MAX_HEATING"].value.ToString();

						if (registers["VAV_SETTINGS_MIN_COOLING"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("VAV_SETTINGS_MIN_COOLING", true)[0]).Text = registers["VAV_SETTINGS_MIN_COOLING"].value.ToString();

						if (registers["VAV_SETTINGS_MAX_COOLING"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("VAV_SETTINGS_MAX_COOLING", true)[0]).Text = registers["VAV_SETTINGS_MAX_COOLING"].value.ToString();

						if (registers["VAV_SETTINGS_MIN_STANDBY"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("VAV_SETTINGS_MIN_STANDBY", true)[0]).Text = registers["VAV_SETTINGS_MIN_STANDBY"].value.ToString();

						if (registers["VAV_SETTINGS_MIN_UNOCCUPIED"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("VAV_SETTINGS_MIN_UNOCCUPIED", true)[0]).Text = registers["VAV_SETTINGS_MIN_UNOCCUPIED"].value.ToString();

						if (registers["VAV_SETTINGS_FAN_START"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("VAV_SETTINGS_FAN_START", true)[0]).Text = registers["VAV_SETTINGS_FAN_START"].value.ToString();

						// The register value only gates the display; the shown number comes from
						// getKfactor(imperial), so it is given in whichever unit system the switch
						// selects.
						if (registers["VAV_SETTINGS_K_FACTOR_VALUE"].value != null && registers["VAV_SETTINGS_K_FACTOR_VALUE"].status == RegisterStatus.Unblocked)
							((TextBox)controls.Find("VAV_SETTINGS_K_FACTOR_VALUE", true)[0]).Text = getKfactor(imperial).ToString("0.0", CultureInfo.InvariantCulture);



						// The flow calibration window, when open, receives the calculated flow and
						// damper position. Both are parsed from their text as a float and an int.
						if (flowCalibration != null)
						{
							// If this refresh runs on a thread other than the one that owns the
							// window, the call is passed to the owner thread through Invoke, which
							// waits until the update has run.
							if (flowCalibration.InvokeRequired)
							{
								flowCalibration.Invoke(new MethodInvoker(delegate
								{
									flowCalibration.Update_Parameters(float.Parse(registers["VAV_CALCULATED_FLOW"].value.ToString()), int.Parse(registers["VAV_DAMPER_CALCLATED_POSITION"].value.ToString()));
								}));
							}
							else
								flowCalibration.Update_Parameters(float.Parse(registers["VAV_CALCULATED_FLOW"].value.ToString()), int.Parse(registers["VAV_DAMPER_CALCLATED_POSITION"].value.ToString()));
						}
						break;

				}

			// Cleared at the end of every non-BACnet path, including pages with no case and the
			// CP-VAV page when it breaks early.
			silentUpdate = false;
		}
	}
}
