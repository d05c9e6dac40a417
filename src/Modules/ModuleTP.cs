/*
 * Builds and drives a tabbed Windows Forms editor for a TP device, copying values between a named
 * register table inherited from Module and the controls on ten tabs. The BACnet constructor fills
 * the table with object and property entries and sets isBacnetModule; the Modbus, USB and TCP
 * constructors fill it with numbered registers, several of them bit-packed configuration words.
 * Every constructor then runs BuildUI, InitTemplater and BindUI in that order: the templater scans
 * labels the UI has created, and BuildUI and BindUI both branch on isBacnetModule, so that flag
 * must be set first. Edits travel through control event handlers into the registers. UpdatePage,
 * called with a tab index, copies register values back into that tab, and the tab order, every
 * register's pageId and UpdatePage's case numbers all share the numbering 0 to 9.
 */
using System;
using System.Linq;
namespace MixConfigurator.Modules
{
	/// <summary>
	/// Shares the base class's registers dictionary, currentPage, onlineSwitch and readWriteWorker.
	/// The BACnet and non-BACnet paths use different register names for several switches, and the
	/// Bind*Tab and Update*Tab methods must choose the same register and bit for each control. If
	/// they differ, a control writes one place and reads another.
	/// </summary>
	public class ModuleTP : Module
	{
		#region Additional constants
		/// <summary>
		/// GetTPSubmodule casts the high byte of DEVICE_TYPE to this enum, so the member order
		/// fixes the numbers: BASIC 0, LIGHT_2 1, LIGHT_4 2, LIGHT_6 3, VAV 4, NS 5. A byte above 5
		/// gives an unnamed value that matches neither VAV nor NS, so every tab stays enabled for
		/// it, just as for BASIC.
		/// </summary>
		private enum TPSubmodules
		{
			BASIC,
			LIGHT_2,
			LIGHT_4,
			LIGHT_6,
			VAV,
			NS
		}
		/// <summary>
		/// Shown under the reload button only while an RS485 setting is highlighted.
		/// HighlightReloadSettingsControls makes it visible and NormalizeReloadSettingsControls
		/// hides it again.
		/// </summary>
		private const string reloadSettingsLabelText = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
		private const string reloadSettingsButtonText = "Reload Settings";
		private const string resyncBACnetIDButtonText = "Resync BACnetID";
		private const string changeBACnetIDButtonText = "Change BACnetID";
		/// <summary>
		/// Swapped in for reloadSettingsButtonText by HighlightReloadSettingsControls when an RS485
		/// edit is pending. NormalizeReloadSettingsControls swaps the plain text back after a
		/// reload.
		/// </summary>
		private const string reloadSettingsButtonTextHighlighted = "! Reload Settings !";
		/// <summary>
		/// Items for the temperature unit combo. BuildDeviceTab fixes that combo at index 0 and
		/// disables it, and nothing binds it to a register. The unit text shown in labels comes
		/// from the tempUnit template value instead.
		/// </summary>
		readonly string[] TEMP_UNITS =
{
			"°C",
			"°F",
		};
		/// <summary>
		/// The combo index becomes one bit through ComboBoxChangedBinaryHandler: index 0 clears the
		/// bit and any higher index sets it. Only two entries are meaningful, and their order
		/// decides which one means a set bit.
		/// </summary>
		readonly string[] SETPOINT_OPERATING_MODES =
		{
			"Offset Value",
			"Setpoint Value",
		};
		/// <summary>
		/// Same bit mapping as the operating modes: "Offset Value" clears the display bit and
		/// "Effective Setpoint Value" sets it.
		/// </summary>
		readonly string[] SETPOINT_DISPLAY_MODES =
		{
			"Offset Value",
			"Effective Setpoint Value",
		};
		/// <summary>
		/// ComboBoxChangedHandler writes the selected index unchanged into FAN_CURRENT_SPEED, and
		/// UpdateComboBox reads it back the same way. The position of each entry is therefore the
		/// value the register carries, for example "Speed 2 Auto" at index 5.
		/// </summary>
		readonly string[] FAN_SPEED =
		{
			"Off",
			"Speed 1 Manual",
			"Speed 2 Manual",
			"Speed 3 Manual",
			"Speed 1 Auto",
			"Speed 2 Auto",
			"Speed 3 Auto",
		};
		/// <summary>
		/// Index written directly to FAN_MODE, so "Off" is 0 and "Auto" is 4. Reordering these
		/// entries changes the value sent to the device.
		/// </summary>
		readonly string[] FAN_MODE =
		{
			"Off",
			"I",
			"II",
			"III",
			"Auto",
		};
		/// <summary>
		/// Mapped to one bit, FAN_CONFIGURATION bit 6 or FAN_CONFIG_LOCAL_MODE bit 0. "Local Mode"
		/// sets the bit and "BMS Mode" clears it.
		/// </summary>
		readonly string[] FAN_CONTROL =
		{
			"BMS Mode",
			"Local Mode",
		};
		/// <summary>
		/// Index written directly to FAN_TYPE, so "0-10V" is 0 and "3-Speed Fan(No Auto)" is 6.
		/// </summary>
		readonly string[] FAN_TYPE =
		{
			"0-10V",
			"1-Speed Fan",
			"2-Speed Fan",
			"3-Speed Fan",
			"1-Speed Fan(No Auto)",
			"2-Speed Fan(No Auto)",
			"3-Speed Fan(No Auto)",
		};
		/// <summary>
		/// Index written directly to OCCUPANCY_CURRENT_STATUS, from 0 for "Unoccupied" to 3 for
		/// "Forced Occupied".
		/// </summary>
		readonly string[] OCCUPANCY_STATUS =
		{
			"Unoccupied",
			"Occupied",
			"Standby",
			"Forced Occupied"
		};
		readonly string[] OCCUPANCY_MODE =
		{
			"Unoccupied",
			"Occupied"
		};
		/// <summary>
		/// Mapped to one bit, OCCUPANCY_CONFIGURATION bit 6 or OCCUPANCY_CONFIG_LOCAL_MODE bit 0.
		/// "Local Mode" sets it.
		/// </summary>
		readonly string[] OCCUPANCY_CONTROL_MODE =
		{
			"BMS Mode",
			"Local Mode",
		};
		/// <summary>
		/// Index written directly to PROTOCOL_TYPE on the non-BACnet path, so "Modbus RTU" is 0 and
		/// "Modbus ASCII" is 1.
		/// </summary>
		readonly string[] RS485_MODBUS_PROTOCOLS =
		{
			"Modbus RTU",
			"Modbus ASCII",
		};
		/// <summary>
		/// One entry only. UpdateRS485Tab forces the BACnet protocol combo to index 0 on each
		/// BACnet refresh, and no handler writes it back to a register.
		/// </summary>
		readonly string[] RS485_BACNET_PROTOCOLS =
		{
			"BACnet MSTP"
		};
		/// <summary>
		/// BindRS485Tab binds the stop bits combo with offset 1, so index 0 writes 1 and index 1
		/// writes 2. UpdateRS485Tab reads it back with offset -1.
		/// </summary>
		readonly string[] RS485_STOP_BITS =
		{
			"1",
			"2",
		};
		/// <summary>
		/// Bound with offset 7, so "7" at index 0 writes 7 and "8" at index 1 writes 8.
		/// readControls applies the same +7 when it writes DATA_BITS.
		/// </summary>
		readonly string[] RS485_DATA_BITS =
		{
			"7",
			"8",
		};
		/// <summary>
		/// Index written directly to PARITY_BITS: None 0, Odd 1, Even 2.
		/// </summary>
		readonly string[] RS485_PARITY_BITS =
		{
			"None",
			"Odd",
			"Even",
		};
		/// <summary>
		/// Index written directly to DEVICE_NAVIGATIONAL_LED_MODE. The five entries cover the
		/// values 0 to 4.
		/// </summary>
		readonly string[] NAVIGATIONAL_LED_MODE =
		{
			"Navigational LED off",
			"Navigational LED always on",
			"Navigational LED active in Idle and Standby modes",
			"Navigational LED active in Idle mode",
			"Navigational LED active in Standby mode",
		};
		#endregion

		#region Controls
		/// <summary>
		/// Kept as a field, unlike the other tab layouts, because RS485RemoveHighlights walks its
		/// Controls collection to turn every red highlight back to black.
		/// </summary>
		private System.Windows.Forms.TableLayoutPanel rsLayout;

		/// <summary>
		/// Controls are created by field initializers, so they already exist when BuildUI lays them
		/// out and when BindUI attaches handlers to them. readonly keeps each field pointing at the
		/// same control those handlers were attached to.
		/// </summary>
		private readonly Widgets.ToggleSwitch devicePanelModeSwitch = new Widgets.ToggleSwitch();
		private readonly Widgets.ToggleSwitch deviceBuzzerSwitch = new Widgets.ToggleSwitch();
		private readonly System.Windows.Forms.ComboBox deviceTempUnitListComboBox = new System.Windows.Forms.ComboBox();
		private readonly System.Windows.Forms.TextBox deviceExitEditTimeTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox deviceRefreshTimeTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.Label deviceModelLabel = new System.Windows.Forms.Label();
		private readonly System.Windows.Forms.Label deviceUptimeLabel = new System.Windows.Forms.Label();
		private readonly System.Windows.Forms.Label deviceFirmwareVersionLabel = new System.Windows.Forms.Label();
		private readonly System.Windows.Forms.Label deviceHardwareVersionLabel = new System.Windows.Forms.Label();
		private readonly System.Windows.Forms.ComboBox deviceNavigationalLEDModeComboBox = new System.Windows.Forms.ComboBox();
		private readonly System.Windows.Forms.TextBox deviceNavigationalLEDBrightnessTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox deviceNavigationalLEDRedTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox deviceNavigationalLEDGreenTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox deviceNavigationalLEDBlueTextBox = new System.Windows.Forms.TextBox();

		private readonly System.Windows.Forms.TextBox lightSwitchDimmingTimeTextBox = new System.Windows.Forms.TextBox();
		/// <summary>
		/// Building the array with Select gives each of the six slots its own new instance; new
		/// T[6] alone would hold only nulls. Index i belongs to circuit i + 1.
		/// </summary>
		private readonly Widgets.ToggleSwitch[] lightSwitchOnOffCircuitToggleSwitch = new Widgets.ToggleSwitch[6].Select(h => new Widgets.ToggleSwitch()).ToArray();
		private readonly System.Windows.Forms.TextBox[] lightSwitchDimmingTextBox = new System.Windows.Forms.TextBox[6].Select(h => new System.Windows.Forms.TextBox()).ToArray();
		private readonly System.Windows.Forms.TextBox[] lightSwitchDimmingMinTextBox = new System.Windows.Forms.TextBox[6].Select(h => new System.Windows.Forms.TextBox()).ToArray();
		private readonly System.Windows.Forms.TextBox[] lightSwitchDimmingMaxTextBox = new System.Windows.Forms.TextBox[6].Select(h => new System.Windows.Forms.TextBox()).ToArray();

		private readonly System.Windows.Forms.TextBox lcdCurrentValueTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox lcdActiveValueTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox lcdIdleValueTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox lcdStandbyValueTextBox = new System.Windows.Forms.TextBox();
		private readonly Widgets.ToggleSwitch lcdIlluminationSwitch = new Widgets.ToggleSwitch();
		private readonly System.Windows.Forms.TextBox lcdTimeToIdleTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox lcdTimeToStendbyTextBox = new System.Windows.Forms.TextBox();

		private readonly System.Windows.Forms.TextBox keypadCurrentValueTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox keypadActiveValueTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox keypadIdleValueTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox keypadStandbyValueTextBox = new System.Windows.Forms.TextBox();
		private readonly Widgets.ToggleSwitch keypadModeSwitch = new Widgets.ToggleSwitch();
		private readonly Widgets.ToggleSwitch keypadIlluminationSwitch = new Widgets.ToggleSwitch();
		private readonly System.Windows.Forms.TextBox keypadTimeToIdleTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox keypadTimeToStendbyTextBox = new System.Windows.Forms.TextBox();

		private readonly System.Windows.Forms.TextBox tempCurrentTextBox = new System.Windows.Forms.TextBox();
		private readonly Widgets.ToggleSwitch tempActiveSwitch = new Widgets.ToggleSwitch();
		private readonly Widgets.ToggleSwitch tempThirdPointSwitch = new Widgets.ToggleSwitch();
		private readonly System.Windows.Forms.TextBox tempFilterTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox tempOffsetTextBox = new System.Windows.Forms.TextBox();

		private readonly System.Windows.Forms.TextBox humidCurrentTextBox = new System.Windows.Forms.TextBox();
		private readonly Widgets.ToggleSwitch humidActiveSwitch = new Widgets.ToggleSwitch();
		private readonly Widgets.ToggleSwitch humidThirdPointSwitch = new Widgets.ToggleSwitch();
		private readonly System.Windows.Forms.TextBox humidFilterTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox humidOffsetTextBox = new System.Windows.Forms.TextBox();

		private readonly System.Windows.Forms.TextBox co2CurrentTextBox = new System.Windows.Forms.TextBox();
		private readonly Widgets.ToggleSwitch co2ActiveSwitch = new Widgets.ToggleSwitch();
		private readonly System.Windows.Forms.TextBox co2FilterTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox co2OffsetTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox co2AlarmStatusTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox co2AlarmSetpointTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox co2AlarmDiffTextBox = new System.Windows.Forms.TextBox();
		private readonly Widgets.ToggleSwitch co2AlarmLCDSwitch = new Widgets.ToggleSwitch();
		private readonly Widgets.ToggleSwitch co2AlarmBuzzerSwitch = new Widgets.ToggleSwitch();

		private readonly System.Windows.Forms.TextBox vocCurrentTextBox = new System.Windows.Forms.TextBox();
		private readonly Widgets.ToggleSwitch vocActiveSwitch = new Widgets.ToggleSwitch();
		private readonly System.Windows.Forms.TextBox vocFilterTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox vocOffsetTextBox = new System.Windows.Forms.TextBox();

		private readonly Widgets.ToggleSwitch setpointActiveSwitch = new Widgets.ToggleSwitch();
		private readonly Widgets.ToggleSwitch setpointEditableSwitch = new Widgets.ToggleSwitch();
		private readonly System.Windows.Forms.TextBox setpointCurrentTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox setpointEffectiveTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox setpointOffsetTexBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.ComboBox setpointOperatingModeComboBox = new System.Windows.Forms.ComboBox();
		private readonly System.Windows.Forms.ComboBox setpointDisplayModeComboBox = new System.Windows.Forms.ComboBox();
		private readonly Widgets.ToggleSwitch setpointThirdPointSwitch = new Widgets.ToggleSwitch();
		private readonly System.Windows.Forms.TextBox setpointDefaultTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox setpointLowLimitTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox setpointHighLimitTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox setpointOffsetRangeTextbox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox setpointStepTextBox = new System.Windows.Forms.TextBox();

		private readonly System.Windows.Forms.ComboBox fanCurrentSpeedComboBox = new System.Windows.Forms.ComboBox();
		private readonly System.Windows.Forms.ComboBox fanModeComboBox = new System.Windows.Forms.ComboBox();
		private readonly Widgets.ToggleSwitch fanEditableSwitch = new Widgets.ToggleSwitch();
		private readonly Widgets.ToggleSwitch fanPartEditableSwitch = new Widgets.ToggleSwitch();
		private readonly System.Windows.Forms.ComboBox fanControlModeComboBox = new System.Windows.Forms.ComboBox();
		private readonly System.Windows.Forms.ComboBox fanTypeComboBox = new System.Windows.Forms.ComboBox();

		private readonly System.Windows.Forms.ComboBox occupancyStatusComboBox = new System.Windows.Forms.ComboBox();
		private readonly System.Windows.Forms.ComboBox occupancyModeComboBox = new System.Windows.Forms.ComboBox();
		private readonly System.Windows.Forms.ComboBox occupancyControlModeComboBox = new System.Windows.Forms.ComboBox();
		private readonly Widgets.ToggleSwitch occupancyEditableSwitch = new Widgets.ToggleSwitch();

		private readonly System.Windows.Forms.Label rs485ModbusRotarySwitchAddressLabel = new System.Windows.Forms.Label();
		private readonly System.Windows.Forms.TextBox rs485ModbusUserAddressTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.ComboBox rs485ModbusProtocolComboBox = new System.Windows.Forms.ComboBox();
		private readonly System.Windows.Forms.ComboBox rs485BACnetProtocolComboBox = new System.Windows.Forms.ComboBox();
		/// <summary>
		/// A TPTextBox rather than a plain TextBox: it raises LeaveWithChangedText only when the
		/// text changed while the box had focus. Overload resolution still binds it through the
		/// plain TextBox overload of BindBacnetIdTextBox.
		/// </summary>
		private readonly TPTextBox rs485BACnetIdTextBox = new TPTextBox();
		private readonly System.Windows.Forms.TextBox rs485ActualBaudrateTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.TextBox rs485UserBaudrateTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.ComboBox rs485StopBitsComboBox = new System.Windows.Forms.ComboBox();
		private readonly System.Windows.Forms.ComboBox rs485DataBitsComboBox = new System.Windows.Forms.ComboBox();
		private readonly System.Windows.Forms.ComboBox rs485ParityBitsComboBox = new System.Windows.Forms.ComboBox();
		private readonly System.Windows.Forms.TextBox rs485ResponseDelayTextBox = new System.Windows.Forms.TextBox();
		private readonly System.Windows.Forms.Label rs485ReceivedMessagesLabel = new System.Windows.Forms.Label();
		private readonly System.Windows.Forms.Label rs485ErrorMessagesLabel = new System.Windows.Forms.Label();
		private readonly System.Windows.Forms.Label rs485SentMessagesLabel = new System.Windows.Forms.Label();
		private readonly System.Windows.Forms.Button rs485ReloadSettingsButton = new System.Windows.Forms.Button();
		private readonly System.Windows.Forms.Button rs485ResyncBACnetIDButton = new System.Windows.Forms.Button();
		private readonly System.Windows.Forms.Button rs485ChangeBACnetIDButton = new System.Windows.Forms.Button();
		private readonly System.Windows.Forms.Label rs485ReloadSettingsLabel = new System.Windows.Forms.Label();

		/// <summary>
		/// Maps each label whose text holds a {name} placeholder to its original template text.
		/// UpdateTemplates rebuilds the label from this template every time, so the placeholder is
		/// never lost once it has been replaced.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<System.Windows.Forms.Label, string> labelTemplates = new System.Collections.Generic.Dictionary<System.Windows.Forms.Label, string>();
		/// <summary>
		/// Replacement text for each placeholder name. UpdateDeviceTab sets the "tempUnit" entry on
		/// every device refresh.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<string, string> templateValues = new System.Collections.Generic.Dictionary<string, string>();
		/// <summary>
		/// The lazy pattern takes the shortest brace-enclosed run. "Low limit [{tempUnit}]" matches
		/// "{tempUnit}", and two placeholders on one line stay separate matches. "{}" does not
		/// match, because at least one character must sit between the braces.
		/// </summary>
		private readonly System.Text.RegularExpressions.Regex templateRegex = new System.Text.RegularExpressions.Regex("{.+?}");
		#endregion

		#region Bacnet specific
		protected bool isBacNetSlave;
		protected bool isIpModule;
		/// <summary>
		/// Decides which register layout, which bindings and which RS485 layout are used throughout
		/// the class. It is false unless the BACnet constructor set it, so the Modbus, USB and TCP
		/// paths take every non-BACnet branch.
		/// </summary>
		protected bool isBacnetModule;
		/// <summary>
		/// Instance number for every OBJECT_DEVICE entry the BACnet register builders create, so it
		/// must be set before createBacnetObjects runs.
		/// </summary>
		protected uint bacnetId;
		/// <summary>
		/// First byte of the node's address. resyncBACnetIDWorker_DoWorkBACnet adds it to 826000 to
		/// form the identifier it requests.
		/// </summary>
		protected byte bacnetAddr;

		
		/// <summary>
		/// Assigns the BACnet fields before building anything. createBacnetObjects needs bacnetId
		/// for the device-object entries, and BuildUI and BindUI read isBacnetModule. Unlike the
		/// other constructors it ends with updateControls(0), which refreshes only the device tab
		/// and respects blocked registers.
		/// </summary>
		public ModuleTP(BacNode type, System.IO.BACnet.BacnetClient comm, bool ipModule = false) : base(type, comm)
		{
			this.isIpModule = ipModule;
			this.isBacnetModule = true;
			this.bacnetId = type.device_id;
			// Takes only the first byte of the node address as bacnetAddr.
			this.bacnetAddr = type.adr.adr[0];
			createBacnetObjects();
			BuildUI();
			InitTemplater();
			BindUI();
			updateControls(0);
		}
		
		/// <summary>
		/// Gives each tab's objects the page numbers 0 to 9, in the same order as BuildUI adds tabs
		/// and UpdatePage numbers its cases. The post-increments leave i at 9 for the RS485 call,
		/// so the method returns 9, the last page index, not the number of pages.
		/// </summary>
		int createBacnetObjects()
		{
			int i = 0;

			this.AddDeviceObjects(i++);
			this.AddLCDObjects(i++);
			this.AddKeypadObjects(i++);
			this.AddTemperatureObjects(i++);
			this.AddHumidityObjects(i++);
			this.AddCO2Objects(i++);
			this.AddSetpointObjects(i++);
			this.AddFanObjects(i++);
			this.AddOccupancyObjects(i++);
			this.AddRS485Objects(i);
			
			return i;
		}

		private void AddDeviceObjects(int pageId)
		{
			// Uses a different Reg constructor from every other entry here, with no BACnet object,
			// but the name exists so GetTPSubmodule's lookup of "DEVICE_TYPE" also works on the
			// BACnet path.
			this.registers.Add("DEVICE_TYPE", new Reg(true));
			// Binary output 0 holds the buzzer flag. The buzzer switch binds to it at bit 0, where
			// the non-BACnet path uses bit 0 of DEVICE_CONFIGURATION.
			this.registers.Add("BEEPER_ACTIVE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 0),
			                                            System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			// Binary output 9 holds a panel-off flag. The "Panel Active" switch binds to it with
			// invert true, so a checked switch writes the bit cleared.
			this.registers.Add("PANEL_OFF", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 9),
			                                        System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("DEVICE_EXIT_EDIT_TIME", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 17),
			                                                    System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("DEVICE_REFRESH_TIME", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 13),
			                                                  System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("DEVICE_UPTIME", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 0),
			                                            System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
			// Read from the device object itself with the instance in bacnetId. UpdateFVLabel
			// formats the high byte of this value as the firmware version.
			this.registers.Add("DEVICE_TYPE_VERSION", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_DEVICE, bacnetId),
			                                                  System.IO.BACnet.BacnetPropertyIds.MYPROP_MODBUS_REG_0, RegisterType.RO, RegisterSize.u16));
			this.registers.Add("DEVICE_HW_VERSION", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_DEVICE, bacnetId),
			                                                System.IO.BACnet.BacnetPropertyIds.MYPROP_HARDWARE_VERSION, RegisterType.RO, RegisterSize.u16));
			this.registers.Add("DEVICE_NAVIGATIONAL_LED_MODE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, 5),
			                                                           System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("DEVICE_NAVIGATIONAL_LED_BRIGHTNESS", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 22),
			                                                                 System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("DEVICE_NAVIGATIONAL_LED_RED", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 23),
			                                                                 System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("DEVICE_NAVIGATIONAL_LED_GREEN", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 24),
			                                                                 System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("DEVICE_NAVIGATIONAL_LED_BLUE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 25),
			                                                                 System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			// DEVICE_SENSORS and the TEMPERATURE, HUMIDITY and CO2 *_SENSOR_PRESENT entries all
			// read multi-state input 0. The sensor tabs test different bits of that one value to
			// decide whether to enable themselves.
			this.registers.Add("DEVICE_SENSORS", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_MULTI_STATE_INPUT, 0),
			                                             System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
			this.registers.Add("FIRMWARE-VERSION", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_DEVICE, bacnetId),
			                                               System.IO.BACnet.BacnetPropertyIds.PROP_FIRMWARE_REVISION, RegisterType.RO, RegisterSize.u16));
			// Stored as a string. UpdateDeviceTab shows it directly as the model on BACnet,
			// instead of building a name with getModel.
			this.registers.Add("MODEL_NAME", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_DEVICE, bacnetId),
			                                        System.IO.BACnet.BacnetPropertyIds.PROP_MODEL_NAME, RegisterType.RO, RegisterSize.str));
		}

		private void AddLCDObjects(int pageId)
		{
			// LCD objects share page 1. The backlight flag is binary output 3, and the brightness
			// levels and timeouts are analog outputs 3 to 7.
			this.registers.Add("LCD_BACKLIGHT_ACTIVE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 3),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("LCD_ILLUMINATION_CURRENT_VALUE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 1),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
			this.registers.Add("LCD_ILLUMINATION_FOR_ACTIVE_MODE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 3),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("LCD_ILLUMINATION_FOR_IDLE_MODE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 4),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("LCD_ILLUMINATION_FOR_STANDBY_MODE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 5),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("LCD_TIME_TO_IDLE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 6),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("LCD_TIME_TO_STANDBY", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 7),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
		}

		private void AddKeypadObjects(int pageId)
		{
			// Keypad objects on page 2 mirror the LCD layout, using binary outputs 4 and 10 and
			// analog outputs 8 to 12. KEYPAD_OFF is bound inverted, like PANEL_OFF.
			this.registers.Add("KEYPAD_BACKLIGHT_ACTIVE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 4),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("KEYPAD_OFF", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 10),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("KEYPAD_ILLUMINATION_CURRENT_VALUE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 2),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
			this.registers.Add("KEYPAD_ILLUMINATION_FOR_ACTIVE_MODE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 8),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("KEYPAD_ILLUMINATION_FOR_IDLE_MODE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 9),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("KEYPAD_ILLUMINATION_FOR_STANDBY_MODE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 10),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("KEYPAD_TIME_TO_IDLE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 11),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("KEYPAD_TIME_TO_STANDBY", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 12),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
		}

		private void AddTemperatureObjects(int pageId)
		{
			// Same multi-state input as DEVICE_SENSORS. UpdateTemperatureTab enables the tab only
			// when bit 2 of it is set.
			this.registers.Add("TEMPERATURE_SENSOR_PRESENT", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_MULTI_STATE_INPUT, 0),
			                                                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
			this.registers.Add("TEMPERATURE_SENSOR", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 4),
			                                                 System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.str));
			// The "Active" switch binds to the OUT_OF_SERVICE property of analog input 4.
			// UpdateTemperatureTab refreshes it through the UpdateCheckBox overload that takes no
			// bit index.
			this.registers.Add("TEMPERATURE_SENSOR_ACTIVE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 4),
			                                                         System.IO.BACnet.BacnetPropertyIds.PROP_OUT_OF_SERVICE, RegisterType.RW, RegisterSize.str));
			this.registers.Add("TEMPERATURE_SENSOR_THIRD_POINT_ACTIVE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 4),
			                                                                    System.IO.BACnet.BacnetPropertyIds.MYPROP_DISPLAY_POINT_ACTIVE, RegisterType.RW, RegisterSize.str));
			this.registers.Add("TEMPERATURE_FILTER", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 4),
			                                                 System.IO.BACnet.BacnetPropertyIds.MYPROP_FILTER, RegisterType.RW, RegisterSize.u16));
			// A float on BACnet but a tenths-scaled s16 on the other path. BindTemperatureTab and
			// UpdateTemperatureTab therefore use factor 1 here and 10 or 0.1 there.
			this.registers.Add("TEMPERATURE_OFFSET", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 4),
			                                                 System.IO.BACnet.BacnetPropertyIds.MYPROP_OFFSET, RegisterType.RW, RegisterSize.flt));
		}

		private void AddHumidityObjects(int pageId)
		{
			this.registers.Add("HUMIDITY_SENSOR_PRESENT", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_MULTI_STATE_INPUT, 0),
			                                                      System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
			this.registers.Add("HUMIDITY_SENSOR", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 5),
			                                              System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.str));
			this.registers.Add("HUMIDITY_SENSOR_ACTIVE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 5),
			                                                      System.IO.BACnet.BacnetPropertyIds.PROP_OUT_OF_SERVICE, RegisterType.RW, RegisterSize.str));
			this.registers.Add("HUMIDITY_SENSOR_THIRD_POINT_ACTIVE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 5),
			                                                                 System.IO.BACnet.BacnetPropertyIds.MYPROP_DISPLAY_POINT_ACTIVE, RegisterType.RW, RegisterSize.str));
			this.registers.Add("HUMIDITY_FILTER", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 5),
			                                              System.IO.BACnet.BacnetPropertyIds.MYPROP_FILTER, RegisterType.RW, RegisterSize.u16));
			// An s16 here, while the temperature offset is a float, yet both use factor 1 on
			// BACnet.
			this.registers.Add("HUMIDITY_OFFSET", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 5),
			                                              System.IO.BACnet.BacnetPropertyIds.MYPROP_OFFSET, RegisterType.RW, RegisterSize.s16));
		}

		private void AddCO2Objects(int pageId)
		{
			this.registers.Add("CO2_SENSOR_PRESENT", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_MULTI_STATE_INPUT, 0),
			                                                 System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
			// Unlike temperature and humidity, the CO2 reading is shown without the 0.1 factor on
			// either path.
			this.registers.Add("CO2_SENSOR", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 6),
			                                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
			this.registers.Add("CO2_SENSOR_ACTIVE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 6),
			                                                System.IO.BACnet.BacnetPropertyIds.PROP_OUT_OF_SERVICE, RegisterType.RW, RegisterSize.str));
			this.registers.Add("CO2_FILTER", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 6),
			                                         System.IO.BACnet.BacnetPropertyIds.MYPROP_FILTER, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("CO2_OFFSET", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 6),
			                                         System.IO.BACnet.BacnetPropertyIds.MYPROP_OFFSET, RegisterType.RW, RegisterSize.s16));
			// The alarm setpoint and hysteresis are analog outputs 19 and 20, stored as strings
			// and edited through plain BindTextBox.
			this.registers.Add("CO2_ALARM_SETPOINT", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 19),
			                                                 System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.str));
			this.registers.Add("CO2_ALARM_HYSTERESIS", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, 20),
			                                                   System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.str));
			// Binary input 0. UpdateCO2Tab shows "Alarm" only when GetUShort returns 1 for it.
			this.registers.Add("CO2_ALARM_STATUS", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_BINARY_INPUT, 0),
			                                               System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.str));
			// Binary outputs 5 and 6 back the LCD-flash and buzzer alarm switches at bit 0. The
			// non-BACnet path uses bits 5 and 6 of DEVICE_CONFIGURATION.
			this.registers.Add("CO2_ALARM_LCD", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 5),
			                                            System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("CO2_ALARM_BUZZER", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 6),
			                                            System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("CO2_ALARM_CONFIRM", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 63),
			                                               System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.str));
			this.registers.Add("CO2_ALARM_CONFIRM1", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 63),
			                                                System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.str));
		}

		private void AddSetpointObjects(int pageId)
		{
			// Analog value 56 carries the current setpoint together with its limits, step,
			// visibility, editability and third-point flag as separate properties. Default, offset
			// and offset range are analog values 57, 58 and 59.
			this.registers.Add("SETPOINT_CURRENT", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_VALUE, 56),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.flt));
			this.registers.Add("SETPOINT_EFFECTIVE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_INPUT, 3),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.flt));
			this.registers.Add("SETPOINT_DEFAULT", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_VALUE, 57),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.flt));
			this.registers.Add("SETPOINT_OFFSET", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_VALUE, 58),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.flt));
			this.registers.Add("SETPOINT_LOW_LIMIT", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_VALUE, 56),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_LOW_LIMIT, RegisterType.RW, RegisterSize.flt));
			this.registers.Add("SETPOINT_HIGH_LIMIT", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_VALUE, 56),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_HIGH_LIMIT, RegisterType.RW, RegisterSize.flt));
			this.registers.Add("SETPOINT_OFFSET_RANGE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_VALUE, 59),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.flt));
			this.registers.Add("SETPOINT_STEP", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_VALUE, 56),
			                         System.IO.BACnet.BacnetPropertyIds.MYPROP_STEP, RegisterType.RW, RegisterSize.flt));
			this.registers.Add("SETPOINT_VISIBLE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_VALUE, 56),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_OUT_OF_SERVICE, RegisterType.RW, RegisterSize.str));
			this.registers.Add("SETPOINT_EDITABLE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_VALUE, 56),
			                         System.IO.BACnet.BacnetPropertyIds.MYPROP_EDITABLE, RegisterType.RW, RegisterSize.str));
			// Operating mode and display mode are binary outputs 55 and 56, each bound as one bit
			// through ComboBoxChangedBinaryHandler with bit 0.
			this.registers.Add("SETPOINT_OPERATING_MODE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 55),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("SETPOINT_DISPLAY", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 56),
			                                               System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("SETPOINT_THIRD_POINT_ACTIVE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_ANALOG_VALUE, 56),
			                         System.IO.BACnet.BacnetPropertyIds.MYPROP_DISPLAY_POINT_ACTIVE, RegisterType.RW, RegisterSize.str));
		}

		private void AddFanObjects(int pageId)
		{
			// Current speed, mode and type are multi-state values 0, 1 and 2, written as plain
			// combo indices. FAN_EDITABLE is a property of multi-state value 1, the mode object.
			this.registers.Add("FAN_CURRENT_SPEED", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, 0),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("FAN_MODE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, 1),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("FAN_TYPE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, 2),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("FAN_EDITABLE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, 1),
			                         System.IO.BACnet.BacnetPropertyIds.MYPROP_EDITABLE, RegisterType.RW, RegisterSize.str));
			// Binary outputs 58 and 60 hold the part-editable and local-mode flags in place of
			// FAN_CONFIGURATION bits 2 and 6.
			this.registers.Add("FAN_PART_EDITABLE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 58),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("FAN_CONFIG_LOCAL_MODE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 60),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
		}

		private void AddOccupancyObjects(int pageId)
		{
			// Status and mode are multi-state values 3 and 4. Editability is a property of value
			// 4, and local mode is binary output 62.
			this.registers.Add("OCCUPANCY_CURRENT_STATUS", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, 3),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("OCCUPANCY_MODE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, 4),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
			this.registers.Add("OCCUPANCY_EDITABLE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, 4),
			                         System.IO.BACnet.BacnetPropertyIds.MYPROP_EDITABLE, RegisterType.RW, RegisterSize.str));
			this.registers.Add("OCCUPANCY_CONFIG_LOCAL_MODE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_BINARY_OUTPUT, 62),
			                         System.IO.BACnet.BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
		}

		private void AddRS485Objects(int pageId)
		{
			// Message counters are 32-bit properties of the device object and feed the three
			// read-only counter labels on page 9.
			this.registers.Add("RECEIVED_MESSAGES", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_DEVICE, this.bacnetId),
			                                                System.IO.BACnet.BacnetPropertyIds.MYPROP_VALID_FRAMES, RegisterType.RO, RegisterSize.u32));
			this.registers.Add("ERROR_MESSAGES", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_DEVICE, this.bacnetId),
			                                             System.IO.BACnet.BacnetPropertyIds.MYPROP_ERROR_FRAMES, RegisterType.RO, RegisterSize.u32));
			this.registers.Add("SENT_MESSAGES", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_DEVICE, this.bacnetId),
			                                            System.IO.BACnet.BacnetPropertyIds.MYPROP_TRANSMITTED_FRAMES, RegisterType.RO, RegisterSize.u32));
			// The user baud rate property. BindRS485Tab writes it through factor 10, and
			// UpdateRS485Tab shows it in the user box at 0.1 and unscaled in the actual box. For
			// example, a stored 115200 appears as 11520 and 115200.
			this.registers.Add("BOUD_RATE", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_DEVICE, this.bacnetId),
			                                                System.IO.BACnet.BacnetPropertyIds.MYPROP_USER_BAUDRATE, RegisterType.RW, RegisterSize.u32));
			// The device object's identifier. UpdateRS485Tab keeps only the text after the last
			// colon of its string form and stores that back as the value.
			this.registers.Add("BACNET_DEVICE_ID", new Reg(pageId, new System.IO.BACnet.BacnetObjectId(System.IO.BACnet.BacnetObjectTypes.OBJECT_DEVICE, this.bacnetId),
			                                               System.IO.BACnet.BacnetPropertyIds.PROP_OBJECT_IDENTIFIER, RegisterType.RW, RegisterSize.u32));
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Modbus path: isBacnetModule stays false, so every non-BACnet register and binding is
		/// used. It ends with UpdateAll, which refreshes every tab and ignores blocked registers.
		/// </summary>
		public ModuleTP(byte addr, Communication.Modbus mb) : base(addr, mb)
		{
			BuildRegister();
			BuildUI();
			InitTemplater();
			BindUI();
			UpdateAll();
		}

		/// <summary>
		/// Same sequence as the Modbus constructor, over a USB connection.
		/// </summary>
		public ModuleTP(Communication.USB usbModule) : base(usbModule)
		{
			BuildRegister();
			BuildUI();
			InitTemplater();
			BindUI();
			UpdateAll();
		}
		/// <summary>
		/// Same sequence again, over TCP with the given address.
		/// </summary>
		public ModuleTP(byte addr, Communication.TCP tcpModule) : base(addr, tcpModule)
		{
			BuildRegister();
			BuildUI();
			InitTemplater();
			BindUI();
			UpdateAll();
		}
		#endregion

		#region BACnet constructor
		/// <summary>
		/// Chains to the main BACnet constructor with ipModule false.
		/// </summary>
		public ModuleTP(BacNode bacNode, System.IO.BACnet.BacnetClient comm) : this(bacNode, comm, false)
		{
		}
		#endregion
		#region Id, name, controls
		public static byte getId()
		{
			return 112;   // TP DEVICE ID
		}

		public static string getStaticString()
		{
			return "TP";
		}

		public override string getName()
		{
			return "TP";
		}

		/// <summary>
		/// Copies RS485 fields into registers, but only on the non-BACnet path; on BACnet the
		/// parses run and nothing is written. A failed TryParse leaves 0, so empty, non-numeric or
		/// out-of-range text, such as 70000, writes 0 to BOUD_RATE or REPLY_DELAY.
		/// </summary>
		protected override void readControls()
		{
			ushort boudRate;
			UInt16.TryParse(rs485UserBaudrateTextBox.Text, out boudRate);
			if (!isBacnetModule) SetUShort("BOUD_RATE", boudRate);
			
			ushort response_delay;
			UInt16.TryParse(rs485ResponseDelayTextBox.Text, out response_delay);
			if (!isBacnetModule) SetUShort("REPLY_DELAY", response_delay);

			if (!isBacnetModule)
			{
				// Converts each combo index back to the register value with the same offsets as
				// BindRS485Tab: stop bits index 1 becomes 2, data bits index 1 becomes 8, and
				// parity is unchanged.
				SetUShort("STOP_BITS", Convert.ToUInt16(rs485StopBitsComboBox.SelectedIndex + 1));
				SetUShort("DATA_BITS", Convert.ToUInt16(rs485DataBitsComboBox.SelectedIndex + 7));
				SetUShort("PARITY_BITS", Convert.ToUInt16(rs485ParityBitsComboBox.SelectedIndex));
			}
		}

		/// <summary>
		/// Refresh for one page that respects blocked registers, so a field the user is editing is
		/// not overwritten.
		/// </summary>
		protected override void updateControls(int pageId)
		{
			UpdatePage(pageId, false);
		}

		/// <summary>
		/// Page refresh that passes ignoreLocked true, so even blocked registers are copied into
		/// their controls.
		/// </summary>
		protected override void updateControlsPageByPage(int page)
		{
			UpdatePage(page, true);
		}

		/// <summary>
		/// Refreshes all ten tabs with ignoreLocked true. The non-BACnet constructors use it for
		/// the first fill.
		/// </summary>
		private void UpdateAll()
		{
			UpdateDeviceTab(true);
			UpdateLCDTab(true);
			UpdateKeypadTab(true);
			UpdateTemperatureTab(true);
			UpdateHumidityTab(true);
			UpdateCO2Tab(true);
			UpdateSetpointTab(true);
			UpdateFanTab(true);
			UpdateOccupancyTab(true);
			UpdateRS485Tab(true);
		}

		protected override void OnCreateModule()
		{
		}
		#endregion

		#region Build register
		/// <summary>
		/// Uses the same page numbering, 0 to 9, as createBacnetObjects and returns 9 for the same
		/// reason. The numbered registers for the non-BACnet path are defined in the Add*Register
		/// methods.
		/// </summary>
		private int BuildRegister()
		{
			int i = 0;

			this.AddDeviceRegister(i++);
			this.AddLCDRegister(i++);
			this.AddKeypadRegister(i++);
			this.AddTemperatureRegister(i++);
			this.AddHumidityRegister(i++);
			this.AddCO2Register(i++);
			this.AddSetpointRegister(i++);
			this.AddFanRegister(i++);
			this.AddOccupancyRegister(i++);
			this.AddRS485Register(i);
			
			return i;
		}
		
		private void AddDeviceRegister(int pageId)
		{
			// A 32-bit flags word shared by several tabs: bit 0 buzzer, 3 LCD illumination, 4
			// keypad illumination, 5 and 6 CO2 alarm LCD and buzzer, 11 panel off and 12 keypad
			// off, the last two bound inverted. The default 0b1001 sets bits 0 and 3, so the
			// buzzer and LCD illumination switches start on.
			registers.Add("DEVICE_CONFIGURATION", new Reg(pageId, 0xCC, RegisterSize.u32, RegisterType.RW, 0b1001));
			registers.Add("DEVICE_EXIT_EDIT_TIME", new Reg(pageId, 0xDF, RegisterSize.u16, RegisterType.RW, 5));
			registers.Add("DEVICE_REFRESH_TIME", new Reg(pageId, 0xD8, RegisterSize.u16, RegisterType.RW, 0x0002));
			// UpdateDeviceTab passes this value to TimeSpan.FromSeconds, so it is counted in
			// seconds.
			registers.Add("DEVICE_UPTIME", new Reg(pageId, 0x0B, RegisterSize.u32, RegisterType.RO));
			// UpdateFVLabel formats the high byte of this register as the firmware version.
			registers.Add("DEVICE_TYPE_VERSION", new Reg(pageId, 0x0000, RegisterSize.u16, RegisterType.RO, (ushort)0));
			// Same address as DEVICE_FLASH_TYPE but read as 16 bits. Its high byte is the
			// submodule that GetTPSubmodule returns.
			registers.Add("DEVICE_TYPE", new Reg(pageId, 0x0514, RegisterSize.u16, RegisterType.RO, (ushort)0));
			registers.Add("DEVICE_HW_VERSION", new Reg(pageId, 0x0516, RegisterSize.u16, RegisterType.RO, (ushort)0));
			registers.Add("DEVICE_NAVIGATIONAL_LED_MODE", new Reg(pageId, 0xe6, RegisterSize.u16, RegisterType.RW, 0));
			registers.Add("DEVICE_NAVIGATIONAL_LED_BRIGHTNESS", new Reg(pageId, 0xe7, RegisterSize.u16, RegisterType.RW, 0));
			registers.Add("DEVICE_NAVIGATIONAL_LED_RED", new Reg(pageId, 0xe8, RegisterSize.u16, RegisterType.RW, 0));
			registers.Add("DEVICE_NAVIGATIONAL_LED_GREEN", new Reg(pageId, 0xe9, RegisterSize.u16, RegisterType.RW, 0));
			registers.Add("DEVICE_NAVIGATIONAL_LED_BLUE", new Reg(pageId, 0xea, RegisterSize.u16, RegisterType.RW, 0));
			registers.Add("DEVICE_SENSORS", new Reg(pageId, 0x1C, RegisterSize.u32, RegisterType.RO));
			// Reads address 0x0514 as 32 bits. getModel tests bit 31 of it to append "-DISP".
			registers.Add("DEVICE_FLASH_TYPE", new Reg(pageId, 0x0514, RegisterSize.u32, RegisterType.RO));
		}

		private void AddLCDRegister(int pageId)
		{
			// LCD_CONFIGURATION, KEYPAD_CONFIGURATION and CO2_ADDITIONAL all use address 0xCC, the
			// same as DEVICE_CONFIGURATION, and are read-only. The LCD, keypad and CO2 switches
			// bind to DEVICE_CONFIGURATION itself.
			registers.Add("LCD_CONFIGURATION", new Reg(pageId, 0xCC, RegisterSize.u32, RegisterType.RO, 0b1001));
			registers.Add("LCD_ILLUMINATION_CURRENT_VALUE", new Reg(pageId, 0xC8, RegisterSize.u16, RegisterType.RO));
			registers.Add("LCD_ILLUMINATION_FOR_ACTIVE_MODE", new Reg(pageId, 0xCE, RegisterSize.u16, RegisterType.RW, 60));
			registers.Add("LCD_ILLUMINATION_FOR_IDLE_MODE", new Reg(pageId, 0xCF, RegisterSize.u16, RegisterType.RW, 40));
			registers.Add("LCD_ILLUMINATION_FOR_STANDBY_MODE", new Reg(pageId, 0xD0, RegisterSize.u16, RegisterType.RW, 0));
			registers.Add("LCD_TIME_TO_IDLE", new Reg(pageId, 0xD1, RegisterSize.u16, RegisterType.RW, 10));
			registers.Add("LCD_TIME_TO_STANDBY", new Reg(pageId, 0xD2, RegisterSize.u16, RegisterType.RW, 5));
		}

		private void AddKeypadRegister(int pageId)
		{
			registers.Add("KEYPAD_CONFIGURATION", new Reg(pageId, 0xCC, RegisterSize.u32, RegisterType.RO, 0b1001));
			registers.Add("KEYPAD_ILLUMINATION_CURRENT_VALUE", new Reg(pageId, 0xC9, RegisterSize.u16, RegisterType.RO));
			registers.Add("KEYPAD_ILLUMINATION_FOR_ACTIVE_MODE", new Reg(pageId, 0xD3, RegisterSize.u16, RegisterType.RW, 10));
			registers.Add("KEYPAD_ILLUMINATION_FOR_IDLE_MODE", new Reg(pageId, 0xD4, RegisterSize.u16, RegisterType.RW, 40));
			registers.Add("KEYPAD_ILLUMINATION_FOR_STANDBY_MODE", new Reg(pageId, 0xD5, RegisterSize.u16, RegisterType.RW, 60));
			registers.Add("KEYPAD_TIME_TO_IDLE", new Reg(pageId, 0xD6, RegisterSize.u16, RegisterType.RW, 10));
			registers.Add("KEYPAD_TIME_TO_STANDBY", new Reg(pageId, 0xD7, RegisterSize.u16, RegisterType.RW, 5));
		}

		private void AddTemperatureRegister(int pageId)
		{
			// Each *_SENSOR_PRESENT entry reads address 0x1C, and its default is the single bit
			// its tab tests: temperature 4 (bit 2), humidity 1 (bit 0), CO2 2 (bit 1) and VOC 8
			// (bit 3).
			registers.Add("TEMPERATURE_SENSOR_PRESENT", new Reg(pageId, 0x1C, RegisterSize.u16, RegisterType.RO, 4));
			// Signed tenths. UpdateTemperatureTab shows it with factor 0.1, so 215 reads as 21.5
			// and -50 as -5.0.
			registers.Add("TEMPERATURE_SENSOR", new Reg(pageId, 0x012C, RegisterSize.s16, RegisterType.RO));
			// Default 0x11 sets bit 0, Active, and bit 4, Third Point, the two bits
			// BindTemperatureTab uses.
			registers.Add("TEMPERATURE_CONFIGURATION", new Reg(pageId, 0x013B, RegisterSize.u16, RegisterType.RW, 0x11));
			registers.Add("TEMPERATURE_FILTER", new Reg(pageId, 0x0132, RegisterSize.u16, RegisterType.RW, 10));
			// Signed tenths, like the reading. BindTemperatureTab passes factor 10 and
			// UpdateTemperatureTab displays it with 0.1.
			registers.Add("TEMPERATURE_OFFSET", new Reg(pageId, 0x012F, RegisterSize.s16, RegisterType.RW, 0));
		}

		private void AddHumidityRegister(int pageId)
		{
			registers.Add("HUMIDITY_SENSOR_PRESENT", new Reg(pageId, 0x1C, RegisterSize.u16, RegisterType.RO, 1));
			registers.Add("HUMIDITY_SENSOR", new Reg(pageId, 0x012D, RegisterSize.s16, RegisterType.RO));
			// Default 0x01 sets only bit 0, so the humidity sensor starts active with the third
			// point off.
			registers.Add("HUMIDITY_CONFIGURATION", new Reg(pageId, 0x013C, RegisterSize.u16, RegisterType.RW, 0x01));
			registers.Add("HUMIDITY_FILTER", new Reg(pageId, 0x0133, RegisterSize.u16, RegisterType.RW, 10));
			registers.Add("HUMIDITY_OFFSET", new Reg(pageId, 0x0130, RegisterSize.s16, RegisterType.RW, 0));
		}

		private void AddCO2Register(int pageId)
		{
			registers.Add("CO2_SENSOR_PRESENT", new Reg(pageId, 0x1C, RegisterSize.u16, RegisterType.RO, 2));
			registers.Add("CO2_SENSOR", new Reg(pageId, 0x012E, RegisterSize.s16, RegisterType.RO));
			registers.Add("CO2_CONFIGURATION", new Reg(pageId, 0x013D, RegisterSize.u16, RegisterType.RW, 0x01));
			registers.Add("CO2_FILTER", new Reg(pageId, 0x0134, RegisterSize.u16, RegisterType.RW, 10));
			registers.Add("CO2_OFFSET", new Reg(pageId, 0x0131, RegisterSize.s16, RegisterType.RW, 0));
			// Defaults of 1500 and 50 appear unscaled in the alarm setpoint and differential
			// boxes, both labelled in ppm.
			registers.Add("CO2_ALARM_SETPOINT", new Reg(pageId, 0xE1, RegisterSize.u16, RegisterType.RW, 1500));
			registers.Add("CO2_ALARM_HYSTERESIS", new Reg(pageId, 0xE2, RegisterSize.u16, RegisterType.RW, 50));
			registers.Add("CO2_ALARM_STATUS", new Reg(pageId, 0xE5, RegisterSize.u16, RegisterType.RO));
			// Shares address 0xCC with DEVICE_CONFIGURATION but is read as 16 bits.
			registers.Add("CO2_ADDITIONAL", new Reg(pageId, 0xCC, RegisterSize.u16, RegisterType.RO, 0b1001));
		}

		/// <summary>
		/// The VOC block follows the sensor pattern: VOC_SENSOR_PRESENT is read at 0x1C and its
		/// default 8 is bit 3, the bit UpdateVOCTab tests.
		/// </summary>
		private void AddVOCRegister(int pageId)
		{
			registers.Add("VOC_SENSOR_PRESENT", new Reg(pageId, 0x1C, RegisterSize.u16, RegisterType.RO, 8));
			registers.Add("VOC_SENSOR", new Reg(pageId, 0x013F, RegisterSize.s16, RegisterType.RO));
			registers.Add("VOC_CONFIGURATION", new Reg(pageId, 0x013E, RegisterSize.u16, RegisterType.RW, 0x01));
			registers.Add("VOC_FILTER", new Reg(pageId, 0x0141, RegisterSize.u16, RegisterType.RW, 10));
			registers.Add("VOC_OFFSET", new Reg(pageId, 0x0140, RegisterSize.s16, RegisterType.RW, 0));
		}

		private void AddSetpointRegister(int pageId)
		{
			// Setpoints are stored as signed tenths and shown with factor 0.1. The defaults 210,
			// 180 and 240 read as 21.0, 18.0 and 24.0, and the offset range 30 and step 10 read as
			// 3.0 and 1.0.
			registers.Add("SETPOINT_CURRENT", new Reg(pageId, 0x05DC, RegisterSize.s16, RegisterType.RW, 210));
			registers.Add("SETPOINT_EFFECTIVE", new Reg(pageId, 0x05DD, RegisterSize.s16, RegisterType.RW, 210));
			registers.Add("SETPOINT_DEFAULT", new Reg(pageId, 0x05DE, RegisterSize.s16, RegisterType.RW, 210));
			registers.Add("SETPOINT_OFFSET", new Reg(pageId, 0x05DF, RegisterSize.s16, RegisterType.RW, 0));
			registers.Add("SETPOINT_LOW_LIMIT", new Reg(pageId, 0x05E0, RegisterSize.s16, RegisterType.RW, 180));
			registers.Add("SETPOINT_HIGH_LIMIT", new Reg(pageId, 0x05E1, RegisterSize.s16, RegisterType.RW, 240));
			registers.Add("SETPOINT_OFFSET_RANGE", new Reg(pageId, 0x05E2, RegisterSize.s16, RegisterType.RW, 30));
			registers.Add("SETPOINT_STEP", new Reg(pageId, 0x05E3, RegisterSize.u16, RegisterType.RW, 10));
			// Default 0x17 is 0b10111. Bits 0, 1 and 4 switch on Active, Editable and Third point.
			// Bit 2 selects operating mode index 1, "Setpoint Value", and bit 3 is clear, so the
			// display mode shows "Offset Value".
			registers.Add("SETPOINT_CONFIGURATION", new Reg(pageId, 0x05E8, RegisterSize.u16, RegisterType.RW, 0x17));
		}

		private void AddFanRegister(int pageId)
		{
			registers.Add("FAN_CURRENT_SPEED", new Reg(pageId, 0x0640, RegisterSize.u16, RegisterType.RW, 0));
			registers.Add("FAN_MODE", new Reg(pageId, 0x0641, RegisterSize.u16, RegisterType.RW, 1));
			registers.Add("FAN_TYPE", new Reg(pageId, 0x0642, RegisterSize.u16, RegisterType.RW, 0));
			// Default 0x03 sets bits 0 and 1. Bit 1 turns the Editable switch on; bit 2, part
			// editable, and bit 6, local mode, start clear.
			registers.Add("FAN_CONFIGURATION", new Reg(pageId, 0x064D, RegisterSize.u16, RegisterType.RW, 0x03));
		}

		private void AddOccupancyRegister(int pageId)
		{
			registers.Add("OCCUPANCY_CURRENT_STATUS", new Reg(pageId, 0x06A4, RegisterSize.u16, RegisterType.RW, 0));
			registers.Add("OCCUPANCY_MODE", new Reg(pageId, 0x06A5, RegisterSize.u16, RegisterType.RW, 0));
			// Default 0x03 sets bit 1, Editable. Bit 6 is clear, so the control mode combo starts
			// at "BMS Mode".
			registers.Add("OCCUPANCY_CONFIGURATION", new Reg(pageId, 0x06AA, RegisterSize.u16, RegisterType.RW, 0x03));
		}

		private void AddRS485Register(int pageId)
		{
			// ADDR_DIP_SWITCH and MODBUS_ROTARY_SW_ADDRESS both read address 0x0001.
			// CFG_DIP_SWITCH is the value UpdateProtocolType tests for zero.
			registers.Add("ADDR_DIP_SWITCH", new Reg(pageId, 0x0001, RegisterSize.u16, RegisterType.RO));
			registers.Add("CFG_DIP_SWITCH", new Reg(pageId, 0x0002, RegisterSize.u16, RegisterType.RO));

			// Each counter is 32 bits and spans two 16-bit addresses, so the addresses step by 2:
			// 3, 5, 7.
			registers.Add("RECEIVED_MESSAGES", new Reg(pageId, 0x0003, RegisterSize.u32, RegisterType.RO));
			registers.Add("ERROR_MESSAGES", new Reg(pageId, 0x0005, RegisterSize.u32, RegisterType.RO));
			registers.Add("SENT_MESSAGES", new Reg(pageId, 0x0007, RegisterSize.u32, RegisterType.RO));

			registers.Add("CPU_SPEED", new Reg(pageId, 0x0009, RegisterSize.u32, RegisterType.RO));
			registers.Add("RESET_SOURCE", new Reg(pageId, 0x000d, RegisterSize.u16, RegisterType.RO));
			// Holds the baud rate divided by 10. GetActualBaudRate multiplies by 10, so the
			// default 11520 is shown as "115200 baud".
			registers.Add("BOUD_RATE", new Reg(pageId, 0x0010, RegisterSize.u16, RegisterType.RW, 11520));
			// Stop and data bits are stored as the real counts, 1 and 8 by default. The combos
			// convert to and from these with offsets 1 and 7.
			registers.Add("STOP_BITS", new Reg(pageId, 0x0011, RegisterSize.u16, RegisterType.RW, 1));
			registers.Add("DATA_BITS", new Reg(pageId, 0x0012, RegisterSize.u16, RegisterType.RW, 8));
			registers.Add("PARITY_BITS", new Reg(pageId, 0x0013, RegisterSize.u16, RegisterType.RW, 0));
			registers.Add("REPLY_DELAY", new Reg(pageId, 0x0014, RegisterSize.u16, RegisterType.RW, 0));
			registers.Add("MODBUS_ROTARY_SW_ADDRESS", new Reg(pageId, 0x0001, RegisterSize.u16, RegisterType.RO));
			registers.Add("MODBUS_USER_ADDRESS", new Reg(pageId, 0x0016, RegisterSize.u16, RegisterType.RW, 1));
			registers.Add("PROTOCOL_TYPE", new Reg(pageId, 0x0017, RegisterSize.u16, RegisterType.RW, 0));
			// The BACnet identifier is split into two 16-bit halves, low at 0x0E and high at 0x0F.
			// Both default to 0xffff, giving 0xFFFFFFFF, which GetBacNetId treats as unset and
			// UpdateBACnetID uses to disable the resync button.
			registers.Add("BACNET_DEVICE_ID_LO", new Reg(pageId, 0x000e, RegisterSize.u16, RegisterType.RW, 0xffff));
			registers.Add("BACNET_DEVICE_ID_HI", new Reg(pageId, 0x000f, RegisterSize.u16, RegisterType.RW, 0xffff));
		}
		#endregion

		#region TabPage & Control creation
		/// <summary>
		/// Copies the selected tab index into the base class's currentPage. That index is a valid
		/// pageId only because BuildUI adds tabs in page order.
		/// </summary>
		private System.Windows.Forms.TabControl CreateTabControl()
		{
			System.Windows.Forms.TabControl tabControl = new System.Windows.Forms.TabControl();
			tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			tabControl.SelectedIndexChanged += (_, __) => currentPage = tabControl.SelectedIndex;
			
			return tabControl;
		}
		
		/// <summary>
		/// Labels are right-aligned and anchored to the right of their cell, so each sits against
		/// the control in the next column. The label is returned for callers that need it, though
		/// the tab builders ignore it.
		/// </summary>
		private System.Windows.Forms.Label CreateLabel(string text, System.Windows.Forms.TableLayoutPanel parent, int column, int row)
		{
			System.Windows.Forms.Label label = new System.Windows.Forms.Label();
			label.Text = text;
			label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			label.AutoSize = true;
			label.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			
			parent.Controls.Add(label, column, row);
			
			return label;
		}
		
		/// <summary>
		/// The 10-pixel padding and AutoSize are shared by all tabs. The TableLayoutPanel grows its
		/// columns and rows as controls are added at explicit cells.
		/// </summary>
		private System.Windows.Forms.TableLayoutPanel CreateTabLayout()
		{
			return new System.Windows.Forms.TableLayoutPanel{
				Padding = new System.Windows.Forms.Padding(10),
				AutoSize = true
			};
		}
		#endregion

		#region Build UI
		/// <summary>
		/// CreatePanel must run before AddControl receives the tab control. Tabs are added in the
		/// fixed page order 0 to 9 that register pageIds and UpdatePage depend on, and the return
		/// value is the tab count, 10.
		/// </summary>
		private int BuildUI()
		{
			CreatePanel();

			System.Windows.Forms.TabControl tabControl = CreateTabControl();
			Widgets.Components.FocusableTabPage devicePage = BuildDeviceTab();
			Widgets.Components.FocusableTabPage lcdPage = BuildLCDTab();
			Widgets.Components.FocusableTabPage keypadPage = BuildKeypadTab();
			Widgets.Components.FocusableTabPage temperaturePage = BuildTemperatureTab();
			Widgets.Components.FocusableTabPage humidityPage = BuildHumidityTab();
			Widgets.Components.FocusableTabPage co2Page = BuildCO2Tab();
			Widgets.Components.FocusableTabPage setpointPage = BuildSetpointTab();
			Widgets.Components.FocusableTabPage fanPage = BuildFanTab();
			Widgets.Components.FocusableTabPage occupancyPage = BuildOccupancyTab();
			Widgets.Components.FocusableTabPage rs485Page = BuildRS485Tab();

			tabControl.TabPages.Add(devicePage);
			tabControl.TabPages.Add(lcdPage);
			tabControl.TabPages.Add(keypadPage);
			tabControl.TabPages.Add(temperaturePage);
			tabControl.TabPages.Add(humidityPage);
			tabControl.TabPages.Add(co2Page);
			tabControl.TabPages.Add(setpointPage);
			tabControl.TabPages.Add(fanPage);
			tabControl.TabPages.Add(occupancyPage);
			tabControl.TabPages.Add(rs485Page);

			AddControl(tabControl);

			return tabControl.TabPages.Count;
		}

		/// <summary>
		/// Column 0 holds captions and column 1 holds the matching control. Each caption row must
		/// equal the row its control is added at further down.
		/// </summary>
		private Widgets.Components.FocusableTabPage BuildDeviceTab()
		{
			Widgets.Components.FocusableTabPage page = new Widgets.Components.FocusableTabPage
			{
				Text = "Device"
			};
			System.Windows.Forms.TableLayoutPanel deviceLayout = CreateTabLayout();
			page.Controls.Add(deviceLayout);

			#region Labels

			CreateLabel("Panel Active", deviceLayout, 0, 0);
			CreateLabel("Buzzer Active", deviceLayout, 0, 1);
			CreateLabel("Temperature Unit", deviceLayout, 0, 2);
			CreateLabel("Exit Edit Time [s]", deviceLayout, 0, 3);
			CreateLabel("Refresh Time [s]", deviceLayout, 0, 4);
			CreateLabel("Model", deviceLayout, 0, 5);
			CreateLabel("Navigational LED Mode", deviceLayout, 0, 6);
			CreateLabel("Navigational LED Brightness [%]", deviceLayout, 0, 7);
			CreateLabel("Navigational LED Red [%]", deviceLayout, 0, 8);
			CreateLabel("Navigational LED Green [%]", deviceLayout, 0, 9);
			CreateLabel("Navigational LED Blue [%]", deviceLayout, 0, 10);
			CreateLabel("Uptime", deviceLayout, 0, 11);
			CreateLabel("Firmware Version", deviceLayout, 0, 12);
			CreateLabel("Hardware Version", deviceLayout, 0, 13);
			#endregion

			#region Combobox

			// Filled, fixed at °C and disabled. No handler is attached, so this combo never writes
			// a register.
			this.deviceTempUnitListComboBox.Items.AddRange(this.TEMP_UNITS);
			this.deviceTempUnitListComboBox.SelectedIndex = 0;
			this.deviceTempUnitListComboBox.Size = new System.Drawing.Size(40, this.deviceTempUnitListComboBox.Size.Height);
			this.deviceTempUnitListComboBox.Enabled = false;
			this.deviceTempUnitListComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			
			// Read-only value labels are left-aligned so their text starts next to the
			// right-aligned caption.
			this.deviceModelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.deviceUptimeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.deviceFirmwareVersionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.deviceHardwareVersionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			
			//NAVIGATIONAL_LED_MODE
			this.deviceNavigationalLEDModeComboBox.Items.AddRange(this.NAVIGATIONAL_LED_MODE);
			// Sized by the base-class DropDownWidth helper after the items are added.
			this.deviceNavigationalLEDModeComboBox.Width = this.DropDownWidth(this.deviceNavigationalLEDModeComboBox);
			this.deviceNavigationalLEDModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			#endregion
			
			deviceLayout.Controls.Add(this.devicePanelModeSwitch, 1, 0);
			deviceLayout.Controls.Add(this.deviceBuzzerSwitch, 1, 1);
			deviceLayout.Controls.Add(this.deviceTempUnitListComboBox, 1, 2);
			deviceLayout.Controls.Add(this.deviceExitEditTimeTextBox, 1, 3);
			deviceLayout.Controls.Add(this.deviceRefreshTimeTextBox, 1, 4);
			deviceLayout.Controls.Add(this.deviceModelLabel, 1, 5);
			deviceLayout.Controls.Add(this.deviceNavigationalLEDModeComboBox, 1, 6);
			deviceLayout.Controls.Add(this.deviceNavigationalLEDBrightnessTextBox, 1, 7);
			deviceLayout.Controls.Add(this.deviceNavigationalLEDRedTextBox, 1, 8);
			deviceLayout.Controls.Add(this.deviceNavigationalLEDGreenTextBox, 1, 9);
			deviceLayout.Controls.Add(this.deviceNavigationalLEDBlueTextBox, 1, 10);
			deviceLayout.Controls.Add(this.deviceUptimeLabel, 1, 11);
			deviceLayout.Controls.Add(this.deviceFirmwareVersionLabel, 1, 12);
			deviceLayout.Controls.Add(this.deviceHardwareVersionLabel, 1, 13);

			return page;
		}

		/// <summary>
		/// Lays out a light switch tab: dimming time at row 0, then two three-circuit column
		/// groups, circuits 1 to 3 in columns 0 and 1 and circuits 4 to 6 in columns 3 and 4, with
		/// a spacer label in column 2.
		/// </summary>
		private Widgets.Components.FocusableTabPage BuildLSTab()
		{
			Widgets.Components.FocusableTabPage page = new Widgets.Components.FocusableTabPage
			{
				Text = "Light switch"
			};
			System.Windows.Forms.TableLayoutPanel deviceLayout = CreateTabLayout();
			page.Controls.Add(deviceLayout);

			CreateLabel("Dimming Time [s]", deviceLayout, 0, 0);
			deviceLayout.Controls.Add(this.lightSwitchDimmingTimeTextBox, 1, 0);

			CreateLabel(" ", deviceLayout, 0, 1);
			CreateLightSwitchTable(ref deviceLayout, 0);
			CreateLabel("    ", deviceLayout, 2, 0);
			CreateLightSwitchTable(ref deviceLayout, 3);

			return page;
		}

		/// <summary>
		/// Places three circuits starting at array index start. row = ((i % 3) + 1) * 5 gives rows
		/// 5, 10 and 15 for both groups, so circuits 1 and 4 share rows 5 to 8. For example, i = 4
		/// gives circuit 5 with captions in column 3, rows 10 to 13, and controls in column 4.
		/// </summary>
		private void CreateLightSwitchTable(ref System.Windows.Forms.TableLayoutPanel tlp, int start)
		{
			for (int i = start; i < start + 3; ++i)
			{
				int n = i + 1;
				int row = ((i % 3) + 1) * 5;

				CreateLabel("On/Off Circuit " + n, tlp, (int)start, row);
				CreateLabel("Dimming Circuit " + n + " [%]", tlp, (int)start, row + 1);
				CreateLabel("Dimming Minimum Circuit " + n + " [%]", tlp, (int)start, row + 2);
				CreateLabel("Dimming Maximum Circuit " + n + " [%]", tlp, (int)start, row + 3);
				// The blank label at row + 4 in column 0 leaves a gap before the next circuit.
				CreateLabel(" ", tlp, 0, row + 4);

				tlp.Controls.Add(this.lightSwitchOnOffCircuitToggleSwitch[i], (int)start + 1, row);
				tlp.Controls.Add(this.lightSwitchDimmingTextBox[i], (int)start + 1, row + 1);
				tlp.Controls.Add(this.lightSwitchDimmingMinTextBox[i], (int)start + 1, row + 2);
				tlp.Controls.Add(this.lightSwitchDimmingMaxTextBox[i], (int)start + 1, row + 3);
			}
		}

		/// <summary>
		/// The current illumination box is read-only, yet BindLCDTab still attaches Enter and Leave
		/// handlers to it.
		/// </summary>
		private Widgets.Components.FocusableTabPage BuildLCDTab()
		{
			Widgets.Components.FocusableTabPage page = new Widgets.Components.FocusableTabPage
			{
				Text = "LCD"
			};
			System.Windows.Forms.TableLayoutPanel deviceLayout = CreateTabLayout();
			page.Controls.Add(deviceLayout);

			#region Labels
			CreateLabel("Current Illumination Value [%]", deviceLayout, 0, 0);
			CreateLabel("Active Illumination Value [%]", deviceLayout, 0, 1);
			CreateLabel("Idle Illumination Value [%]", deviceLayout, 0, 2);
			CreateLabel("Standby Illumination Value [%]", deviceLayout, 0, 3);
			CreateLabel("LCD Illumination", deviceLayout, 0, 4);
			CreateLabel("Time To Idle [s]", deviceLayout, 0, 5);
			CreateLabel("Time To Standby [s]", deviceLayout, 0, 6);
			#endregion

			#region Textbox
			lcdCurrentValueTextBox.ReadOnly = true;
			#endregion

			deviceLayout.Controls.Add(lcdCurrentValueTextBox, 1, 0);
			deviceLayout.Controls.Add(lcdActiveValueTextBox, 1, 1);
			deviceLayout.Controls.Add(lcdIdleValueTextBox, 1, 2);
			deviceLayout.Controls.Add(lcdStandbyValueTextBox, 1, 3);
			deviceLayout.Controls.Add(lcdIlluminationSwitch, 1, 4);
			deviceLayout.Controls.Add(lcdTimeToIdleTextBox, 1, 5);
			deviceLayout.Controls.Add(lcdTimeToStendbyTextBox, 1, 6);

			return page;
		}

		private Widgets.Components.FocusableTabPage BuildKeypadTab()
		{
			Widgets.Components.FocusableTabPage page = new Widgets.Components.FocusableTabPage
			{
				Text = "Keypad"
			};
			System.Windows.Forms.TableLayoutPanel deviceLayout = CreateTabLayout();
			page.Controls.Add(deviceLayout);

			#region Labels
			CreateLabel("Current Illumination Value [%]", deviceLayout, 0, 0);
			CreateLabel("Active Illumination Value [%]", deviceLayout, 0, 1);
			CreateLabel("Idle Illumination Value [%]", deviceLayout, 0, 2);
			CreateLabel("Standby Illumination Value [%]", deviceLayout, 0, 3);
			CreateLabel("Keypad Mode", deviceLayout, 0, 4);
			CreateLabel("Keypad Illumination", deviceLayout, 0, 5);
			CreateLabel("Time To Idle [s]", deviceLayout, 0, 6);
			CreateLabel("Time To Standby [s]", deviceLayout, 0, 7);
			#endregion

			#region Textbox
			keypadCurrentValueTextBox.ReadOnly = true;
			#endregion

			deviceLayout.Controls.Add(keypadCurrentValueTextBox, 1, 0);
			deviceLayout.Controls.Add(keypadActiveValueTextBox, 1, 1);
			deviceLayout.Controls.Add(keypadIdleValueTextBox, 1, 2);
			deviceLayout.Controls.Add(keypadStandbyValueTextBox, 1, 3);
			deviceLayout.Controls.Add(keypadModeSwitch, 1, 4);
			deviceLayout.Controls.Add(keypadIlluminationSwitch, 1, 5);
			deviceLayout.Controls.Add(keypadTimeToIdleTextBox, 1, 6);
			deviceLayout.Controls.Add(keypadTimeToStendbyTextBox, 1, 7);

			return page;
		}

		/// <summary>
		/// Captions containing {tempUnit} are picked up by InitTemplater and rewritten by
		/// UpdateTemplates whenever the device tab refreshes.
		/// </summary>
		private Widgets.Components.FocusableTabPage BuildTemperatureTab()
		{
			Widgets.Components.FocusableTabPage page = new Widgets.Components.FocusableTabPage
			{
				Text = "Temperature"
			};
			System.Windows.Forms.TableLayoutPanel layout = CreateTabLayout();
			page.Controls.Add(layout);

			#region Labels
			CreateLabel("Current temperature [{tempUnit}]", layout, 0, 0);
			CreateLabel("Active", layout, 0, 1);
			CreateLabel("Third Point Active", layout, 0, 2);
			CreateLabel("Temperature filter [s]", layout, 0, 3);
			CreateLabel("Temperature Offset [{tempUnit}]", layout, 0, 4);
			#endregion

			#region Textbox
			tempCurrentTextBox.ReadOnly = true;
			#endregion

			layout.Controls.Add(tempCurrentTextBox, 1, 0);
			layout.Controls.Add(tempActiveSwitch, 1, 1);
			layout.Controls.Add(tempThirdPointSwitch, 1, 2);
			layout.Controls.Add(tempFilterTextBox, 1, 3);
			layout.Controls.Add(tempOffsetTextBox, 1, 4);

			return page;
		}

		private Widgets.Components.FocusableTabPage BuildHumidityTab()
		{
			Widgets.Components.FocusableTabPage page = new Widgets.Components.FocusableTabPage
			{
				Text = "Humidity"
			};
			System.Windows.Forms.TableLayoutPanel layout = CreateTabLayout();
			page.Controls.Add(layout);

			#region Labels
			CreateLabel("Current humidity [%]", layout, 0, 0);
			CreateLabel("Active", layout, 0, 1);
			CreateLabel("Third Point Active", layout, 0, 2);
			CreateLabel("Humidity filter [s]", layout, 0, 3);
			CreateLabel("Humidity Offset [%]", layout, 0, 4);
			#endregion

			#region Textbox
			humidCurrentTextBox.ReadOnly = true;
			#endregion

			layout.Controls.Add(humidCurrentTextBox, 1, 0);
			layout.Controls.Add(humidActiveSwitch, 1, 1);
			layout.Controls.Add(humidThirdPointSwitch, 1, 2);
			layout.Controls.Add(humidFilterTextBox, 1, 3);
			layout.Controls.Add(humidOffsetTextBox, 1, 4);

			return page;
		}

		/// <summary>
		/// Both the current CO2 level and the alarm status are read-only. The alarm status box is
		/// filled directly by UpdateCO2Tab, not through a register binding.
		/// </summary>
		private Widgets.Components.FocusableTabPage BuildCO2Tab()
		{
			Widgets.Components.FocusableTabPage page = new Widgets.Components.FocusableTabPage
			{
				Text = "CO₂"
			};
			System.Windows.Forms.TableLayoutPanel layout = CreateTabLayout();
			page.Controls.Add(layout);

			#region Labels
			CreateLabel("Current CO₂ level [ppm]", layout, 0, 0);
			CreateLabel("Active", layout, 0, 1);
			CreateLabel("CO₂ filter [s]", layout, 0, 2);
			CreateLabel("CO₂ offset [ppm]", layout, 0, 3);
			CreateLabel("Alarm status", layout, 0, 4);
			CreateLabel("CO₂ alarm setpoint [ppm]", layout, 0, 5);
			CreateLabel("CO₂ alarm differential [ppm]", layout, 0, 6);
			CreateLabel("LCD flashing on alarm", layout, 0, 7);
			CreateLabel("Buzzer on alarm", layout, 0, 8);
			#endregion

			#region Textboxes
			co2CurrentTextBox.ReadOnly = true;
			co2AlarmStatusTextBox.ReadOnly = true;
			#endregion

			layout.Controls.Add(co2CurrentTextBox, 1, 0);
			layout.Controls.Add(co2ActiveSwitch, 1, 1);
			layout.Controls.Add(co2FilterTextBox, 1, 2);
			layout.Controls.Add(co2OffsetTextBox, 1, 3);
			layout.Controls.Add(co2AlarmStatusTextBox, 1, 4);
			layout.Controls.Add(co2AlarmSetpointTextBox, 1, 5);
			layout.Controls.Add(co2AlarmDiffTextBox, 1, 6);
			layout.Controls.Add(co2AlarmLCDSwitch, 1, 7);
			layout.Controls.Add(co2AlarmBuzzerSwitch, 1, 8);

			return page;
		}

		private Widgets.Components.FocusableTabPage BuildVOCTab()
		{
			Widgets.Components.FocusableTabPage page = new Widgets.Components.FocusableTabPage
			{
				Text = "VOC"
			};
			System.Windows.Forms.TableLayoutPanel layout = CreateTabLayout();
			page.Controls.Add(layout);

			#region Labels
			CreateLabel("Current VOCs level", layout, 0, 0);
			CreateLabel("Active", layout, 0, 1);
			CreateLabel("VOC filter [s]", layout, 0, 2);
			CreateLabel("VOC offset", layout, 0, 3);
			#endregion

			#region Textboxes
			vocCurrentTextBox.ReadOnly = true;
			#endregion

			layout.Controls.Add(vocCurrentTextBox, 1, 0);
			layout.Controls.Add(vocActiveSwitch, 1, 1);
			layout.Controls.Add(vocFilterTextBox, 1, 2);
			layout.Controls.Add(vocOffsetTextBox, 1, 3);

			return page;
		}

		/// <summary>
		/// Seven captions carry the {tempUnit} placeholder. Only the effective setpoint box is
		/// read-only.
		/// </summary>
		private Widgets.Components.FocusableTabPage BuildSetpointTab()
		{
			Widgets.Components.FocusableTabPage page = new Widgets.Components.FocusableTabPage
			{
				Text = "Setpoint"
			};
			System.Windows.Forms.TableLayoutPanel layout = CreateTabLayout();
			page.Controls.Add(layout);

			#region Labels
			CreateLabel("Active", layout, 0, 0);
			CreateLabel("Editable", layout, 0, 1);
			CreateLabel("Current setpoint [{tempUnit}]", layout, 0, 2);
			CreateLabel("Effective setpoint [{tempUnit}]", layout, 0, 3);
			CreateLabel("Offset setpoint [{tempUnit}]", layout, 0, 4);
			CreateLabel("Operating mode", layout, 0, 5);
			CreateLabel("Display mode", layout, 0, 6);
			CreateLabel("Third point active", layout, 0, 7);
			CreateLabel("Default setpoint [{tempUnit}]", layout, 0, 8);
			CreateLabel("Low limit [{tempUnit}]", layout, 0, 9);
			CreateLabel("High limit [{tempUnit}]", layout, 0, 10);
			CreateLabel("Offset range [{tempUnit}]", layout, 0, 11);
			CreateLabel("Step [{tempUnit}]", layout, 0, 12);
			#endregion

			#region Textbox
			setpointEffectiveTextBox.ReadOnly = true;
			#endregion

			#region ComboBox
			this.setpointOperatingModeComboBox.Items.AddRange(this.SETPOINT_OPERATING_MODES);
			this.setpointOperatingModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.setpointDisplayModeComboBox.Items.AddRange(this.SETPOINT_DISPLAY_MODES);
			this.setpointDisplayModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// Initial selections are set here, before BindUI attaches SelectedIndexChanged
			// handlers, so they do not write any register.
			this.setpointOperatingModeComboBox.SelectedIndex = 0;
			this.setpointDisplayModeComboBox.SelectedIndex = 0;
			#endregion

			layout.Controls.Add(this.setpointActiveSwitch, 1, 0);
			layout.Controls.Add(this.setpointEditableSwitch, 1, 1);
			layout.Controls.Add(this.setpointCurrentTextBox, 1, 2);
			layout.Controls.Add(this.setpointEffectiveTextBox, 1, 3);
			layout.Controls.Add(this.setpointOffsetTexBox, 1, 4);
			layout.Controls.Add(this.setpointOperatingModeComboBox, 1, 5);
			layout.Controls.Add(this.setpointDisplayModeComboBox, 1, 6);
			layout.Controls.Add(this.setpointThirdPointSwitch, 1, 7);
			layout.Controls.Add(this.setpointDefaultTextBox, 1, 8);
			layout.Controls.Add(this.setpointLowLimitTextBox, 1, 9);
			layout.Controls.Add(this.setpointHighLimitTextBox, 1, 10);
			layout.Controls.Add(this.setpointOffsetRangeTextbox, 1, 11);
			layout.Controls.Add(this.setpointStepTextBox, 1, 12);

			return page;
		}

		private Widgets.Components.FocusableTabPage BuildFanTab()
		{
			Widgets.Components.FocusableTabPage page = new Widgets.Components.FocusableTabPage
			{
				Text = "Fan"
			};
			System.Windows.Forms.TableLayoutPanel layout = CreateTabLayout();
			page.Controls.Add(layout);

			#region Labels
			CreateLabel("Fan Current Speed", layout, 0, 0);
			CreateLabel("Fan Current Mode", layout, 0, 1);
			CreateLabel("Editable", layout, 0, 2);
			CreateLabel("Part Editable", layout, 0, 3);
			CreateLabel("Mode", layout, 0, 4);
			CreateLabel("Fan Type", layout, 0, 5);
			#endregion

			#region Combobox
			this.fanCurrentSpeedComboBox.Items.AddRange(this.FAN_SPEED);
			this.fanCurrentSpeedComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.fanModeComboBox.Items.AddRange(this.FAN_MODE);
			this.fanModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.fanControlModeComboBox.Items.AddRange(this.FAN_CONTROL);
			this.fanControlModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.fanTypeComboBox.Items.AddRange(this.FAN_TYPE);
			this.fanTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// Same reasoning as the setpoint combos: the default indices are set before any
			// handler is attached.
			this.fanCurrentSpeedComboBox.SelectedIndex = 0;
			this.fanModeComboBox.SelectedIndex = 0;
			this.fanControlModeComboBox.SelectedIndex = 0;
			this.fanTypeComboBox.SelectedIndex = 0;
			#endregion

			layout.Controls.Add(this.fanCurrentSpeedComboBox, 1, 0);
			layout.Controls.Add(this.fanModeComboBox, 1, 1);
			layout.Controls.Add(this.fanEditableSwitch, 1, 2);
			layout.Controls.Add(this.fanPartEditableSwitch, 1, 3);
			layout.Controls.Add(this.fanControlModeComboBox, 1, 4);
			layout.Controls.Add(this.fanTypeComboBox, 1, 5);

			return page;
		}

		private MixConfigurator.Widgets.Components.FocusableTabPage BuildOccupancyTab()
		{
			Widgets.Components.FocusableTabPage page = new Widgets.Components.FocusableTabPage
			{
				Text = "Occupancy"
			};
			System.Windows.Forms.TableLayoutPanel layout = CreateTabLayout();
			page.Controls.Add(layout);

			#region Labels
			CreateLabel("Occupancy Current Status", layout, 0, 0);
			CreateLabel("Occupancy Current Mode", layout, 0, 1);
			CreateLabel("Editable", layout, 0, 2);
			CreateLabel("Mode", layout, 0, 3);
			#endregion

			#region Combobox
			this.occupancyStatusComboBox.Items.AddRange(this.OCCUPANCY_STATUS);
			this.occupancyStatusComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.occupancyModeComboBox.Items.AddRange(this.OCCUPANCY_MODE);
			this.occupancyModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.occupancyControlModeComboBox.Items.AddRange(this.OCCUPANCY_CONTROL_MODE);
			this.occupancyControlModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// Occupancy combos start at index 0 before binding, so building the tab writes
			// nothing.
			this.occupancyStatusComboBox.SelectedIndex = 0;
			this.occupancyModeComboBox.SelectedIndex = 0;
			this.occupancyControlModeComboBox.SelectedIndex = 0;
			#endregion

			layout.Controls.Add(this.occupancyStatusComboBox, 1, 0);
			layout.Controls.Add(this.occupancyModeComboBox, 1, 1);
			layout.Controls.Add(this.occupancyEditableSwitch, 1, 2);
			layout.Controls.Add(this.occupancyControlModeComboBox, 1, 3);

			return page;
		}

		/// <summary>
		/// The layout depends on isBacnetModule: the BACnet path inserts an extra row for the
		/// Change BACnetID button and disables controls that only apply to Modbus.
		/// </summary>
		private MixConfigurator.Widgets.Components.FocusableTabPage BuildRS485Tab()
		{
			Widgets.Components.FocusableTabPage page = new Widgets.Components.FocusableTabPage
			{
				Text = "RS485"
			};
			this.rsLayout = CreateTabLayout();
			page.Controls.Add(this.rsLayout);

			#region Labels
			int row = 0;
			CreateLabel("Modbus Rotary Switch Address", this.rsLayout, 0, row++);
			CreateLabel("Modbus Address", this.rsLayout, 0, row++);
			CreateLabel("Protocol Type", this.rsLayout, 0, row++);
			CreateLabel("BACnet ID", this.rsLayout, 0, row++);
			// Skips a caption row on BACnet so the captions below stay level with the controls
			// after the Change BACnetID row.
			if (this.isBacnetModule)
				row++;
			CreateLabel("Actual Baudrate", this.rsLayout, 0, row++);
			CreateLabel("User Baudrate", this.rsLayout, 0, row++);
			CreateLabel("Stop Bits", this.rsLayout, 0, row++);
			CreateLabel("Data Bits", this.rsLayout, 0, row++);
			CreateLabel("Parity Bits", this.rsLayout, 0, row++);
			CreateLabel("Response Delay [ms]", this.rsLayout, 0, row++);
			CreateLabel("Received Messages", this.rsLayout, 0, row++);
			CreateLabel("Error Messages", this.rsLayout, 0, row++);
			CreateLabel("Sent Messages", this.rsLayout, 0, row);
			#endregion

			#region Combobox
			this.rs485ModbusProtocolComboBox.Items.AddRange(this.RS485_MODBUS_PROTOCOLS);
			this.rs485ModbusProtocolComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.rs485ModbusProtocolComboBox.SelectedIndex = 0;
			
			this.rs485BACnetProtocolComboBox.Items.AddRange(this.RS485_BACNET_PROTOCOLS);
			this.rs485BACnetProtocolComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList; 
			this.rs485BACnetProtocolComboBox.SelectedIndex = 0;
			
			// On BACnet the Modbus protocol combo is hidden, and the address, baud, framing and
			// delay controls are disabled. BindRS485Tab also leaves most of them unbound on this
			// path.
			if (isBacnetModule)
			{
				this.rs485ModbusProtocolComboBox.Visible = false;
				this.rs485BACnetProtocolComboBox.Visible = true;
				this.rs485ModbusRotarySwitchAddressLabel.Enabled = false;
				this.rs485ModbusUserAddressTextBox.Enabled = false;
				
				this.rs485ActualBaudrateTextBox.Enabled = false;
				this.rs485StopBitsComboBox.Enabled = false;
				this.rs485DataBitsComboBox.Enabled = false;
				this.rs485ParityBitsComboBox.Enabled = false;
				this.rs485ResponseDelayTextBox.Enabled = false;
				
				this.rs485DataBitsComboBox.Enabled = false;
			}
			else
			{
				this.rs485ModbusProtocolComboBox.Visible = true;
				this.rs485BACnetProtocolComboBox.Visible = false;
			}

			this.rs485StopBitsComboBox.Items.AddRange(this.RS485_STOP_BITS);
			this.rs485StopBitsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.rs485StopBitsComboBox.SelectedIndex = 0;
			this.rs485DataBitsComboBox.Items.AddRange(this.RS485_DATA_BITS);
			this.rs485DataBitsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.rs485DataBitsComboBox.SelectedIndex = 0;
			this.rs485ParityBitsComboBox.Items.AddRange(this.RS485_PARITY_BITS);
			this.rs485ParityBitsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.rs485ParityBitsComboBox.SelectedIndex = 0;
			#endregion

			#region Textbox
			this.rs485ActualBaudrateTextBox.ReadOnly = true;
			#endregion

			#region Other
			this.rs485ReloadSettingsLabel.Text = reloadSettingsLabelText;
			this.rs485ReloadSettingsLabel.AutoSize = true;
			this.rs485ReloadSettingsLabel.Visible = false;

			this.rs485ReloadSettingsButton.Text = reloadSettingsButtonText;
			this.rs485ReloadSettingsButton.Width = 150;
			this.rs485ReloadSettingsButton.Margin = new System.Windows.Forms.Padding(100, 20, 0, 0);

			this.rs485ResyncBACnetIDButton.Text = resyncBACnetIDButtonText;
			this.rs485ResyncBACnetIDButton.Width = 150;
			this.rs485ResyncBACnetIDButton.Margin = new System.Windows.Forms.Padding(0, 1, 0, 0);

			this.rs485ChangeBACnetIDButton.Text = changeBACnetIDButtonText;
			this.rs485ChangeBACnetIDButton.AutoSize = true;

			this.rs485ModbusRotarySwitchAddressLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.rs485ReceivedMessagesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.rs485ErrorMessagesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.rs485SentMessagesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			#endregion

			// Control rows are counted again from 0. The Modbus and BACnet protocol combos go into
			// the same cell, and only one of them is visible at a time.
			row = 0;
			this.rsLayout.Controls.Add(this.rs485ModbusRotarySwitchAddressLabel, 1, row++);
			this.rsLayout.Controls.Add(this.rs485ModbusUserAddressTextBox, 1, row++);
			this.rsLayout.Controls.Add(this.rs485ModbusProtocolComboBox, 1, row);
			this.rsLayout.Controls.Add(this.rs485BACnetProtocolComboBox, 1, row++);
			this.rsLayout.Controls.Add(this.rs485BACnetIdTextBox, 1, row);
			// The resync button sits in column 2 beside the BACnet ID box.
			this.rsLayout.Controls.Add(this.rs485ResyncBACnetIDButton, 2, row++);
			if (isBacnetModule)
			{
				// The ID box is read-only in effect on BACnet; changes go through the Change
				// BACnetID button.
				this.rs485BACnetIdTextBox.Enabled = false;
				this.rsLayout.Controls.Add(this.rs485ChangeBACnetIDButton, 1, row);
				this.rsLayout.SetColumnSpan(this.rs485ChangeBACnetIDButton, row++);
			}
			this.rsLayout.Controls.Add(this.rs485ActualBaudrateTextBox, 1, row++);
			this.rsLayout.Controls.Add(this.rs485UserBaudrateTextBox, 1, row++);
			this.rsLayout.Controls.Add(this.rs485StopBitsComboBox, 1, row++);
			this.rsLayout.Controls.Add(this.rs485DataBitsComboBox, 1, row++);
			this.rsLayout.Controls.Add(this.rs485ParityBitsComboBox, 1, row++);
			this.rsLayout.Controls.Add(this.rs485ResponseDelayTextBox, 1, row++);
			this.rsLayout.Controls.Add(this.rs485ReceivedMessagesLabel, 1, row++);
			this.rsLayout.Controls.Add(this.rs485ErrorMessagesLabel, 1, row++);
			this.rsLayout.Controls.Add(this.rs485SentMessagesLabel, 1, row++);
			// The reload button and its notice span all three columns below the message counters.
			this.rsLayout.Controls.Add(this.rs485ReloadSettingsButton, 0, row++);
			this.rsLayout.SetColumnSpan(this.rs485ReloadSettingsButton, 3);
			this.rsLayout.Controls.Add(this.rs485ReloadSettingsLabel, 0, row);
			this.rsLayout.SetColumnSpan(this.rs485ReloadSettingsLabel, 3);

			return page;
		}
		#endregion

		#region Events
		/// <summary>
		/// Runs on the base class's background worker. Invoke runs the handler on the ID box's UI
		/// thread, and because macAddr is nonzero the handler ignores the text and passes 826000
		/// plus bacnetAddr, for example 826005 for address 5.
		/// </summary>
		protected override void resyncBACnetIDWorker_DoWorkBACnet(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			this.rs485BACnetIdTextBox.Invoke(this.ChangeBacnetIdClickHandler(826000u + bacnetAddr));
		}

		/// <summary>
		/// When online mode is off, the user must agree to a full read/write before the reload. No,
		/// or a busy worker, returns without reloading. With online mode on, the reload runs at
		/// once. Either way, after reloadModule the RS485 highlights are cleared.
		/// </summary>
		private void ReloadSettingsDelegate(object sender, EventArgs eventArgs)
		{
			if (!this.onlineSwitch.Checked)
			{
				if (System.Windows.Forms.MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. " +
				                    "Do you want to write data to the device and then reload settings?", "Online Mode",
				                    System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)
				{
					if (!readWriteWorker.IsBusy)
					{
						// The Sleep blocks the UI thread for 1.5 seconds while the worker starts
						// writing, before reloadModule runs.
						readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
						// this is a hack, because asynchronous execution doesn't ensure correct order
						// apparently
						System.Threading.Thread.Sleep(1500);
					}
					else
					{
						System.Windows.Forms.MessageBox.Show("Another read/write operation in progress. Please try again.", "Error",
						                                     System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
						return;
					}
				}
				else
				{
					System.Windows.Forms.MessageBox.Show("Reload module action aborted.", "Abort",
					                                     System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
					return;
				}
			}

			this.reloadModule();
			this.RS485RemoveHighlights();
		}

		/// <summary>
		/// Asks the main window to change the device identifier, passing 0 as the value. It casts
		/// the first open form to MainWindow.
		/// </summary>
		private void ChangeBACnetIDDelegate(object sender, EventArgs eventArgs)
		{
			((MainWindow)System.Windows.Forms.Application.OpenForms[0]).ChangeDeviceBacnetId(false, 0);
		}

		/// <summary>
		/// Same confirmation flow as ReloadSettingsDelegate, ending in the base resyncBACnetID
		/// instead of a reload. Highlights are not cleared here.
		/// </summary>
		private void ResyncBACnetIDDelegate(object sender, EventArgs eventArgs)
		{
			if (!this.onlineSwitch.Checked)
			{
				if (System.Windows.Forms.MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing resync action. " +
				                    "Do you want to write data to the device and then resync BACnetID?", "Online Mode",
				                    System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)
				{
					if (!readWriteWorker.IsBusy)
					{
						readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
						// this is a hack, because asynchronous execution doesn't ensure correct order
						// apparently
						System.Threading.Thread.Sleep(1500);
					}
					else
					{
						System.Windows.Forms.MessageBox.Show("Another read/write operation in progress. Please try again.", "Error",
						                                     System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
						return;
					}
				}
				else
				{
					System.Windows.Forms.MessageBox.Show("Resync BACnetID action aborted.", "Abort",
					                                     System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
					return;
				}
			}

			this.resyncBACnetID();
		}

		/// <summary>
		/// Turns every control in rsLayout black, including the reload notice label, which is why
		/// NormalizeReloadSettingsControls only needs to hide it.
		/// </summary>
		private void RS485RemoveHighlights()
		{
			foreach (System.Windows.Forms.Control control in this.rsLayout.Controls)
			{
				control.ForeColor = System.Drawing.Color.Black;
			}

			this.NormalizeReloadSettingsControls();
		}

		/// <summary>
		/// Shared by combo SelectionChangeCommitted events and the RS485 text box handlers. Only a
		/// sender that is a Control is recolored, and the reload button is highlighted in every
		/// case.
		/// </summary>
		private void RS485HighlightDelegate(object sender, EventArgs eventArgs)
		{
			if (sender is System.Windows.Forms.Control)
				(sender as System.Windows.Forms.Control).ForeColor = System.Drawing.Color.Red;

			this.HighlightReloadSettingsControls();
		}

		/// <summary>
		/// Marks the reload button and notice red and shows the notice so the user knows the
		/// settings need a reload.
		/// </summary>
		private void HighlightReloadSettingsControls()
		{
			this.rs485ReloadSettingsButton.Text = reloadSettingsButtonTextHighlighted;
			this.rs485ReloadSettingsButton.ForeColor = System.Drawing.Color.Red;
			this.rs485ReloadSettingsLabel.ForeColor = System.Drawing.Color.Red;
			this.rs485ReloadSettingsLabel.Visible = true;
		}

		private void NormalizeReloadSettingsControls()
		{
			this.rs485ReloadSettingsButton.Text = reloadSettingsButtonText;
			this.rs485ReloadSettingsButton.ForeColor = System.Drawing.Color.Black;
			this.rs485ReloadSettingsLabel.Visible = false;
		}

		/// <summary>
		/// Returns a handler that calls the base BlockRegister when a control gains focus.
		/// UpdateRS485Tab shows the effect: a BACnet ID register whose status is not Unblocked is
		/// skipped unless ignoreLocked is set.
		/// </summary>
		private EventHandler BlockOnEnterEnterHandler(string registerName)
		{
			return (sender, eventArgs) => BlockRegister(registerName);
		}

		/// <summary>
		/// The returned closure captures the register name and scaling limits. When focus leaves,
		/// the sender's text goes to the base ParseAndSetRegister with them. The defaults limit
		/// values to the short range, -32768 to 32767.
		/// </summary>
		private EventHandler TextBoxLeaveHandler(string registerName, float multiplier = 1, float offset = 0, float min = short.MinValue, float max = short.MaxValue)
		{
			return (sender, eventArgs) =>
			{
				System.Windows.Forms.TextBox textBox = sender as System.Windows.Forms.TextBox;
				ParseAndSetRegister(registerName, textBox.Text, multiplier, offset, min, max);
			};
		}

		/// <summary>
		/// Same as TextBoxLeaveHandler, but it highlights the box and reload controls only when
		/// ParseAndSetRegister returns true, so leaving a box without a successful write highlights
		/// nothing.
		/// </summary>
		private EventHandler TextBoxLeaveHighlightHandler(string registerName, float multiplier = 1, float offset = 0, float min = short.MinValue, float max = short.MaxValue)
		{
			return (sender, eventArgs) =>
			{
				System.Windows.Forms.TextBox textBox = sender as System.Windows.Forms.TextBox;
				if (ParseAndSetRegister(registerName, textBox.Text, multiplier, offset, min, max))
				{
					this.RS485HighlightDelegate(sender, eventArgs);
				}
			};
		}

		/// <summary>
		/// Writes index + offset only when the register already has a value and it differs. A
		/// register not yet read (value null) is never written. With offset 7, choosing "8" at
		/// index 1 writes 8, unless the register already equals 8.
		/// </summary>
		private EventHandler ComboBoxChangedHandler(string registerName, int offset = 0)
		{
			return (sender, eventArgs) =>
			{
				System.Windows.Forms.ComboBox comboBox = sender as System.Windows.Forms.ComboBox;
				if (registers[registerName].value != null)
					if (!registers[registerName].value.Equals((ushort)(comboBox.SelectedIndex + offset)))
					{
						this.SetUShort(registerName, (ushort)(comboBox.SelectedIndex + offset));
					}
			};
		}

		/// <summary>
		/// Any selection above index 0 sets the bit and index 0 clears it, by way of the base
		/// SetRegisterBit.
		/// </summary>
		private EventHandler ComboBoxChangedBinaryHandler(string registerName, byte bitIndex)
		{
			return (sender, eventArgs) =>
			{
				System.Windows.Forms.ComboBox comboBox = sender as System.Windows.Forms.ComboBox;
				SetRegisterBit(registerName, bitIndex, comboBox.SelectedIndex > 0);
			};
		}

		/// <summary>
		/// With macAddr 0 the sender's text is parsed as the new identifier. UInt32.Parse throws
		/// for text that is empty, non-numeric or above 4294967295. A nonzero macAddr is passed
		/// through unchanged.
		/// </summary>
		private EventHandler ChangeBacnetIdClickHandler(uint macAddr = 0)
		{
			return (sender, eventArgs) => 
			{
				System.Windows.Forms.TextBox textBox = sender as System.Windows.Forms.TextBox;
				((MainWindow)System.Windows.Forms.Application.OpenForms[0]).ChangeDeviceBacnetId(false, (macAddr == 0) ? UInt32.Parse(textBox.Text) : macAddr);
			};
		}
		/// <summary>
		/// A valid number is split into the two halves and highlighted if it changed. Unparsable
		/// text writes nothing and only sets both halves back to Unblocked, so the next
		/// UpdateRS485Tab replaces the text with the register value.
		/// </summary>
		private EventHandler BacnetIdLeaveHandler(string registerNameLo, string registerNameHi)
		{
			return (sender, eventArgs) =>
			{
				uint NewValue;
				System.Windows.Forms.TextBox textBox = sender as System.Windows.Forms.TextBox;
				if (UInt32.TryParse(textBox.Text, out NewValue))
				{
					if (this.UpdateBACnetIdRegisters(registerNameLo, registerNameHi, NewValue))
					{
						this.RS485HighlightDelegate(sender, eventArgs);
					}
				}
				else
				{
					// Each Reg is read out of the dictionary, its status changed and then stored
					// back under the same name.
					Module.Reg regLo = this.registers[registerNameLo];
					Module.Reg regHi = this.registers[registerNameHi];
					regLo.status = Module.RegisterStatus.Unblocked;
					regHi.status = Module.RegisterStatus.Unblocked;
					this.registers[registerNameLo] = regLo;
					this.registers[registerNameHi] = regHi;
				}
			};
		}
		/// <summary>
		/// Splits value into 16-bit halves and marks both Changed. For 826010 the high half is 12
		/// and the low half is 39578. It returns false, writing nothing, when the halves already
		/// match.
		/// </summary>
		private bool UpdateBACnetIdRegisters(string registerNameLo, string registerNameHi, uint value)
		{
			Module.Reg regLo = this.registers[registerNameLo];
			Module.Reg regHi = this.registers[registerNameHi];
			ushort prevValLo = Convert.ToUInt16(regLo.value);
			ushort prevValHi = Convert.ToUInt16(regHi.value);
			ushort newValLo = (ushort)(value & 0xFFFF);
			ushort newValHi = (ushort)((value >> 16) & 0xFFFF);

			// When both halves still hold 0xFFFF, the value 826001 is not written. That is the
			// number GetBacNetId shows for unset halves at address 1, so leaving that text
			// unchanged keeps the registers unset.
			if (prevValLo == 0xFFFF && prevValHi == 0xFFFF && value == 826001)
				return false;
			if (prevValLo == newValLo && prevValHi == newValHi)
				return false;

			regLo.value = newValLo;
			regHi.value = newValHi;
			regLo.status = Module.RegisterStatus.Changed;
			regHi.status = Module.RegisterStatus.Changed;
			this.registers[registerNameLo] = regLo;
			this.registers[registerNameHi] = regHi;
			return true;
		}

		/// <summary>
		/// TPTextBox overload: blocks one register on Enter and changes the identifier through the
		/// main window only when the text was edited.
		/// </summary>
		private void BindBacnetIdTextBox(TPTextBox textBox, string registerName)
		{
			textBox.Enter += this.BlockOnEnterEnterHandler(registerName);
			textBox.LeaveWithChangedText += this.ChangeBacnetIdClickHandler();
		}
		/// <summary>
		/// Blocks both halves on Enter so neither is refreshed mid-edit, and writes them together
		/// on Leave.
		/// </summary>
		private void BindBacnetIdTextBox(System.Windows.Forms.TextBox textBox, string registerNameLo, string registerNameHi)
		{
			textBox.Enter += this.BlockOnEnterEnterHandler(registerNameLo);
			textBox.Enter += this.BlockOnEnterEnterHandler(registerNameHi);
			textBox.Leave += this.BacnetIdLeaveHandler(registerNameLo, registerNameHi);
		}
		/// <summary>
		/// Plain binding: block on Enter, parse and write on Leave, with optional scaling and
		/// limits.
		/// </summary>
		private void BindTextBox(System.Windows.Forms.TextBox textBox, string registerName, float multiplier = 1, float offset = 0, float min = short.MinValue, float max = short.MaxValue)
		{
			textBox.Enter += this.BlockOnEnterEnterHandler(registerName);
			textBox.Leave += this.TextBoxLeaveHandler(registerName, multiplier, offset, min, max);
		}
		/// <summary>
		/// Same as BindTextBox, but a successful write also highlights the RS485 reload controls.
		/// </summary>
		private void BindRSTextBox(System.Windows.Forms.TextBox textBox, string registerName, float multiplier = 1, float offset = 0, float min = short.MinValue, float max = short.MaxValue)
		{
			textBox.Enter += this.BlockOnEnterEnterHandler(registerName);
			textBox.Leave += this.TextBoxLeaveHighlightHandler(registerName, multiplier, offset, min, max);
		}
		private void BindComboBox(System.Windows.Forms.ComboBox comboBox, string registerName, int offset = 0)
		{
			comboBox.Enter += this.BlockOnEnterEnterHandler(registerName);
			comboBox.SelectedIndexChanged += this.ComboBoxChangedHandler(registerName, offset);
		}

		private void BindComboBoxBinary(System.Windows.Forms.ComboBox comboBox, string registerName, byte bitIndex)
		{
			comboBox.Enter += this.BlockOnEnterEnterHandler(registerName);
			comboBox.SelectedIndexChanged += this.ComboBoxChangedBinaryHandler(registerName, bitIndex);
		}

		/// <summary>
		/// No Enter blocking for switches. The handler writes checked XOR invert, so with invert
		/// true a checked "Panel Active" writes bit 11 of DEVICE_CONFIGURATION as 0.
		/// </summary>
		private void BindCheckBox(System.Windows.Forms.CheckBox checkBox, string registerName, byte bitIndex, bool invert = false)
		{
			checkBox.CheckedChanged += (sender, eventArgs) => this.SetRegisterBit(registerName, bitIndex, (checkBox.Checked ^ invert));
		}

		/// <summary>
		/// Must run after BuildUI has laid out and initialized the controls, so setting their
		/// initial selections does not trigger register writes.
		/// </summary>
		private void BindUI()
		{
			this.BindDeviceTab();
			this.BindLCDTab();
			this.BindKeypadTab();
			this.BindTemperatureTab();
			this.BindHumidityTab();
			this.BindCO2Tab();
			this.BindSetpointTab();
			this.BindFanTab();
			this.BindOccupancyTab();
			this.BindRS485Tab();
		}

		private void BindDeviceTab()
		{
			if (this.isBacnetModule)
			{
				// Inverted because the register holds "panel off" while the switch shows "active".
				this.BindCheckBox(this.devicePanelModeSwitch, "PANEL_OFF", 0, true);
			}
			else
			{
				this.BindCheckBox(this.devicePanelModeSwitch, "DEVICE_CONFIGURATION", 11, true);
			}
			this.BindCheckBox(this.deviceBuzzerSwitch, this.isBacnetModule ? "BEEPER_ACTIVE" : "DEVICE_CONFIGURATION", 0);
			this.BindTextBox(this.deviceExitEditTimeTextBox, "DEVICE_EXIT_EDIT_TIME");
			this.BindTextBox(this.deviceRefreshTimeTextBox, "DEVICE_REFRESH_TIME");
			// Limits entries to 0 to 100 through ParseAndSetRegister's min and max.
			this.BindTextBox(this.deviceNavigationalLEDBrightnessTextBox, "DEVICE_NAVIGATIONAL_LED_BRIGHTNESS", multiplier:1f, min:0, max:100);
			this.BindTextBox(this.deviceNavigationalLEDRedTextBox, "DEVICE_NAVIGATIONAL_LED_RED", multiplier:1f, min:0, max:100);
			this.BindTextBox(this.deviceNavigationalLEDGreenTextBox, "DEVICE_NAVIGATIONAL_LED_GREEN", multiplier:1f, min:0, max:100);
			this.BindTextBox(this.deviceNavigationalLEDBlueTextBox, "DEVICE_NAVIGATIONAL_LED_BLUE", multiplier:1f, min:0, max:100);
			this.BindComboBox(this.deviceNavigationalLEDModeComboBox, "DEVICE_NAVIGATIONAL_LED_MODE");
		}

		private void BindLCDTab()
		{
			// The current illumination value is read-only in the box, but it is bound like the
			// editable levels.
			this.BindTextBox(this.lcdCurrentValueTextBox, "LCD_ILLUMINATION_CURRENT_VALUE", multiplier:1f, min:0, max:100);
			this.BindTextBox(this.lcdActiveValueTextBox, "LCD_ILLUMINATION_FOR_ACTIVE_MODE", multiplier:1f, min:0, max:100);
			this.BindTextBox(this.lcdIdleValueTextBox, "LCD_ILLUMINATION_FOR_IDLE_MODE", multiplier:1f, min:0, max:100);
			this.BindTextBox(this.lcdStandbyValueTextBox, "LCD_ILLUMINATION_FOR_STANDBY_MODE", multiplier:1f, min:0, max:100);
			this.BindTextBox(this.lcdTimeToIdleTextBox, "LCD_TIME_TO_IDLE");
			this.BindTextBox(this.lcdTimeToStendbyTextBox, "LCD_TIME_TO_STANDBY");
			if (this.isBacnetModule)
			{
				this.BindCheckBox(this.lcdIlluminationSwitch, "LCD_BACKLIGHT_ACTIVE", 0);
			}
			else
			{
				this.BindCheckBox(this.lcdIlluminationSwitch, "DEVICE_CONFIGURATION", 3);
			}
		}

		private void BindKeypadTab()
		{
			this.BindTextBox(this.keypadCurrentValueTextBox, "KEYPAD_ILLUMINATION_CURRENT_VALUE", multiplier:1f, min:0, max:100);
			this.BindTextBox(this.keypadActiveValueTextBox, "KEYPAD_ILLUMINATION_FOR_ACTIVE_MODE", multiplier:1f, min:0, max:100);
			this.BindTextBox(this.keypadIdleValueTextBox, "KEYPAD_ILLUMINATION_FOR_IDLE_MODE", multiplier:1f, min:0, max:100);
			this.BindTextBox(this.keypadStandbyValueTextBox, "KEYPAD_ILLUMINATION_FOR_STANDBY_MODE", multiplier:1f, min:0, max:100);
			this.BindTextBox(this.keypadTimeToIdleTextBox, "KEYPAD_TIME_TO_IDLE");
			this.BindTextBox(this.keypadTimeToStendbyTextBox, "KEYPAD_TIME_TO_STANDBY");
			if (this.isBacnetModule)
			{
				// On BACnet the keypad switches use two separate binary outputs, each at bit 0.
				// The mode switch is inverted because KEYPAD_OFF holds the opposite sense.
				this.BindCheckBox(this.keypadModeSwitch, "KEYPAD_OFF", 0, true);
				this.BindCheckBox(this.keypadIlluminationSwitch, "KEYPAD_BACKLIGHT_ACTIVE", 0);
			}
			else
			{
				this.BindCheckBox(this.keypadModeSwitch, "DEVICE_CONFIGURATION", 12, true);
				this.BindCheckBox(this.keypadIlluminationSwitch, "DEVICE_CONFIGURATION", 4);
			}
		}

		private void BindTemperatureTab()
		{
			this.BindTextBox(this.tempFilterTextBox, "TEMPERATURE_FILTER");
			// Factor 10 on the non-BACnet path pairs with the 0.1 display factor in
			// UpdateTemperatureTab for tenths-scaled registers. It is 1 on BACnet.
			this.BindTextBox(this.tempOffsetTextBox, "TEMPERATURE_OFFSET", this.isBacnetModule?1:10);
			this.BindCheckBox(this.tempActiveSwitch, this.isBacnetModule ? "TEMPERATURE_SENSOR_ACTIVE" : "TEMPERATURE_CONFIGURATION", 0);
			if (this.isBacnetModule)
			{
				this.BindCheckBox(this.tempThirdPointSwitch, "TEMPERATURE_SENSOR_THIRD_POINT_ACTIVE", 0);
			}
			else
			{
				this.BindCheckBox(this.tempThirdPointSwitch, "TEMPERATURE_CONFIGURATION", 4);
			}
		}

		private void BindHumidityTab()
		{
			this.BindTextBox(this.humidFilterTextBox, "HUMIDITY_FILTER");
			this.BindTextBox(this.humidOffsetTextBox, "HUMIDITY_OFFSET", this.isBacnetModule?1:10);
			this.BindCheckBox(this.humidActiveSwitch, this.isBacnetModule ? "HUMIDITY_SENSOR_ACTIVE" : "HUMIDITY_CONFIGURATION", 0);
			if (this.isBacnetModule)
			{
				this.BindCheckBox(this.humidThirdPointSwitch, "HUMIDITY_SENSOR_THIRD_POINT_ACTIVE", 0);
			}
			else
			{
				this.BindCheckBox(this.humidThirdPointSwitch, "HUMIDITY_CONFIGURATION", 4);
			}
		}

		private void BindCO2Tab()
		{
			// Binds the read-only current CO2 box too. Filter, offset and alarm values are passed
			// with no scaling on both paths.
			this.BindTextBox(this.co2CurrentTextBox, "CO2_SENSOR");
			this.BindTextBox(this.co2FilterTextBox, "CO2_FILTER");
			this.BindTextBox(this.co2OffsetTextBox, "CO2_OFFSET");
			this.BindTextBox(this.co2AlarmSetpointTextBox, "CO2_ALARM_SETPOINT");
			this.BindTextBox(this.co2AlarmDiffTextBox, "CO2_ALARM_HYSTERESIS");
			if (this.isBacnetModule)
			{
				this.BindCheckBox(this.co2ActiveSwitch, "CO2_SENSOR_ACTIVE", 0);
				this.BindCheckBox(this.co2AlarmLCDSwitch, "CO2_ALARM_LCD", 0);
				this.BindCheckBox(this.co2AlarmBuzzerSwitch, "CO2_ALARM_BUZZER", 0);
			}
			else
			{
				this.BindCheckBox(this.co2ActiveSwitch, "CO2_CONFIGURATION", 0);
				this.BindCheckBox(this.co2AlarmLCDSwitch, "DEVICE_CONFIGURATION", 5);
				this.BindCheckBox(this.co2AlarmBuzzerSwitch, "DEVICE_CONFIGURATION", 6);
			}
		}

		private void BindVOCTab()
		{
			this.BindTextBox(this.vocCurrentTextBox, "VOC_SENSOR");
			this.BindTextBox(this.vocFilterTextBox, "VOC_FILTER");
			this.BindTextBox(this.vocOffsetTextBox, "VOC_OFFSET");
			this.BindCheckBox(this.vocActiveSwitch, "VOC_CONFIGURATION", 0);
		}

		private void BindSetpointTab()
		{
			// One factor for every setpoint box: 10 on Modbus, where the registers hold tenths,
			// and 1 on BACnet floats. It pairs with the 0.1 used in UpdateSetpointTab.
			int t = this.isBacnetModule ? 1 : 10;
			this.BindTextBox(this.setpointCurrentTextBox, "SETPOINT_CURRENT", t);
			this.BindTextBox(this.setpointDefaultTextBox, "SETPOINT_DEFAULT", t);
			this.BindTextBox(this.setpointOffsetTexBox, "SETPOINT_OFFSET", t);
			this.BindTextBox(this.setpointLowLimitTextBox, "SETPOINT_LOW_LIMIT", t);
			this.BindTextBox(this.setpointHighLimitTextBox, "SETPOINT_HIGH_LIMIT", t);
			this.BindTextBox(this.setpointOffsetRangeTextbox, "SETPOINT_OFFSET_RANGE", t);
			this.BindTextBox(this.setpointStepTextBox, "SETPOINT_STEP", t);
			if (this.isBacnetModule)
			{
				this.BindCheckBox(this.setpointActiveSwitch, "SETPOINT_VISIBLE", 0);
				this.BindCheckBox(this.setpointEditableSwitch, "SETPOINT_EDITABLE", 0);
				// Each mode combo drives bit 0 of its own binary output on BACnet, while on Modbus
				// the two share SETPOINT_CONFIGURATION at bits 2 and 3.
				this.BindComboBoxBinary(this.setpointOperatingModeComboBox, "SETPOINT_OPERATING_MODE", 0);
				this.BindComboBoxBinary(this.setpointDisplayModeComboBox, "SETPOINT_DISPLAY", 0);
				this.BindCheckBox(this.setpointThirdPointSwitch, "SETPOINT_THIRD_POINT_ACTIVE", 0);
			}
			else
			{
				this.BindCheckBox(this.setpointActiveSwitch, "SETPOINT_CONFIGURATION", 0);
				this.BindCheckBox(this.setpointEditableSwitch, "SETPOINT_CONFIGURATION", 1);
				this.BindComboBoxBinary(this.setpointOperatingModeComboBox, "SETPOINT_CONFIGURATION", 2);
				this.BindComboBoxBinary(this.setpointDisplayModeComboBox, "SETPOINT_CONFIGURATION", 3);
				this.BindCheckBox(this.setpointThirdPointSwitch, "SETPOINT_CONFIGURATION", 4);
			}
		}

		private void BindFanTab()
		{
			this.BindComboBox(this.fanCurrentSpeedComboBox, "FAN_CURRENT_SPEED");
			this.BindComboBox(this.fanModeComboBox, "FAN_MODE");
			this.BindComboBox(this.fanTypeComboBox, "FAN_TYPE");
			if (this.isBacnetModule)
			{
				this.BindComboBoxBinary(this.fanControlModeComboBox, "FAN_CONFIG_LOCAL_MODE", 0);
				this.BindCheckBox(this.fanEditableSwitch, "FAN_EDITABLE", 0);
				this.BindCheckBox(this.fanPartEditableSwitch, "FAN_PART_EDITABLE", 0);
			}
			else
			{
				// Bit 6 of FAN_CONFIGURATION is the control mode, so choosing "Local Mode" sets
				// it. Editable and part editable are bits 1 and 2 of the same word.
				this.BindComboBoxBinary(this.fanControlModeComboBox, "FAN_CONFIGURATION", 6);
				this.BindCheckBox(this.fanEditableSwitch, "FAN_CONFIGURATION", 1);
				this.BindCheckBox(this.fanPartEditableSwitch, "FAN_CONFIGURATION", 2);
			}
		}

		private void BindOccupancyTab()
		{
			this.BindComboBox(this.occupancyStatusComboBox, "OCCUPANCY_CURRENT_STATUS");
			this.BindComboBox(this.occupancyModeComboBox, "OCCUPANCY_MODE");
			if (this.isBacnetModule)
			{
				this.BindComboBoxBinary(this.occupancyControlModeComboBox, "OCCUPANCY_CONFIG_LOCAL_MODE", 0);
				this.BindCheckBox(this.occupancyEditableSwitch, "OCCUPANCY_EDITABLE", 0);
			}
			else
			{
				this.BindComboBoxBinary(this.occupancyControlModeComboBox, "OCCUPANCY_CONFIGURATION", 6);
				this.BindCheckBox(this.occupancyEditableSwitch, "OCCUPANCY_CONFIGURATION", 1);
			}
		}

		/// <summary>
		/// Framing, delay, protocol and split identifier bindings exist only on the Modbus path.
		/// SelectionChangeCommitted fires only for user choices, not for SelectedIndex set in code,
		/// so refreshes never highlight the combos.
		/// </summary>
		private void BindRS485Tab()
		{
			if (!this.isBacnetModule)
			{
				this.BindRSTextBox(this.rs485ResponseDelayTextBox, "REPLY_DELAY");
				this.BindComboBox(this.rs485StopBitsComboBox, "STOP_BITS", 1);
				this.BindComboBox(this.rs485DataBitsComboBox, "DATA_BITS", 7);
				this.BindComboBox(this.rs485ParityBitsComboBox, "PARITY_BITS", 0);
				this.BindComboBox(this.rs485ModbusProtocolComboBox, "PROTOCOL_TYPE"); 
				// Although the box is a TPTextBox, the three-argument call resolves to the TextBox
				// overload, so the Modbus path writes both halves on Leave.
				this.BindBacnetIdTextBox(this.rs485BACnetIdTextBox, "BACNET_DEVICE_ID_LO", "BACNET_DEVICE_ID_HI");

				this.rs485StopBitsComboBox.SelectionChangeCommitted += this.RS485HighlightDelegate;
				this.rs485DataBitsComboBox.SelectionChangeCommitted += this.RS485HighlightDelegate;
				this.rs485ParityBitsComboBox.SelectionChangeCommitted += this.RS485HighlightDelegate;
				this.rs485ModbusProtocolComboBox.SelectionChangeCommitted += this.RS485HighlightDelegate;
			}

			this.BindRSTextBox(this.rs485ModbusUserAddressTextBox, "MODBUS_USER_ADDRESS");
			// Factor 10 on BACnet pairs with the 0.1 display in UpdateRS485Tab. On Modbus the box
			// shows and writes the raw register, for example 11520.
			this.BindRSTextBox(this.rs485UserBaudrateTextBox, "BOUD_RATE", this.isBacnetModule?10:1);

			this.rs485ReloadSettingsButton.Click += this.ReloadSettingsDelegate;
			this.rs485ResyncBACnetIDButton.Click += this.ResyncBACnetIDDelegate;
			this.rs485ChangeBACnetIDButton.Click += this.ChangeBACnetIDDelegate;
		}
		#endregion

		#region Update UI
		/// <summary>
		/// Splits the high byte into tens and units. A register of 0x1500 has high byte 21 and
		/// shows "2.1".
		/// </summary>
		private void UpdateFVLabel(System.Windows.Forms.Label label, string fvRegisterName)
		{
			int twobytes = GetUShort(fvRegisterName) >> 8;
			label.Text = String.Format("{0}.{1}", twobytes / 10, twobytes % 10);
		}

		/// <summary>
		/// Case numbers must match the tab order in BuildUI and the pageIds given to registers. Any
		/// other pageId updates nothing.
		/// </summary>
		private void UpdatePage(int pageId, bool ignoreLocked)
		{
			switch (pageId)
			{
				case 0:
					this.UpdateDeviceTab(ignoreLocked);
					break;
				case 1:
					this.UpdateLCDTab(ignoreLocked);
					break;
				case 2:
					this.UpdateKeypadTab(ignoreLocked);
					break;
				case 3:
					this.UpdateTemperatureTab(ignoreLocked);
					break;
				case 4:
					this.UpdateHumidityTab(ignoreLocked);
					break;
				case 5:
					this.UpdateCO2Tab(ignoreLocked);
					break;
				case 6:
					this.UpdateSetpointTab(ignoreLocked);
					break;
				case 7:
					this.UpdateFanTab(ignoreLocked);
					break;
				case 8:
					this.UpdateOccupancyTab(ignoreLocked);
					break;
				case 9:
					this.UpdateRS485Tab(ignoreLocked);
					break;
			}
		}

		private void UpdateDeviceTab(bool ignoreLocked)
		{
			if (this.isBacnetModule)
			{
				this.UpdateCheckBox(this.devicePanelModeSwitch, "PANEL_OFF", 0, ignoreLocked, invert:true);
			}
			else
			{
				this.UpdateCheckBox(this.devicePanelModeSwitch, "DEVICE_CONFIGURATION", 11, ignoreLocked, invert:true);
			}
			this.UpdateCheckBox(this.deviceBuzzerSwitch, this.isBacnetModule ? "BEEPER_ACTIVE" : "DEVICE_CONFIGURATION", 0, ignoreLocked);
			this.UpdateTextBox(this.deviceExitEditTimeTextBox, "DEVICE_EXIT_EDIT_TIME", ignoreLocked);
			this.UpdateTextBox(this.deviceRefreshTimeTextBox, "DEVICE_REFRESH_TIME", ignoreLocked);
			this.UpdateTextBox(this.deviceNavigationalLEDBrightnessTextBox, "DEVICE_NAVIGATIONAL_LED_BRIGHTNESS", ignoreLocked);
			this.UpdateTextBox(this.deviceNavigationalLEDRedTextBox, "DEVICE_NAVIGATIONAL_LED_RED", ignoreLocked);
			this.UpdateTextBox(this.deviceNavigationalLEDGreenTextBox, "DEVICE_NAVIGATIONAL_LED_GREEN", ignoreLocked);
			this.UpdateTextBox(this.deviceNavigationalLEDBlueTextBox, "DEVICE_NAVIGATIONAL_LED_BLUE", ignoreLocked);

			this.UpdateComboBox(this.deviceNavigationalLEDModeComboBox, "DEVICE_NAVIGATIONAL_LED_MODE", ignoreLocked);

			this.UpdateFVLabel(this.deviceFirmwareVersionLabel, "DEVICE_TYPE_VERSION");
			// On the non-BACnet path the last decimal digit is the minor number, so 23 shows as
			// "2.3". On BACnet the whole value and its fractional part are printed.
			var HWVersion = Convert.ToDouble(this.registers["DEVICE_HW_VERSION"].value);
			if(!this.isBacnetModule)
			{
				var Minor = HWVersion % 10;
				var Major = (HWVersion - Minor) / 10;
				this.deviceHardwareVersionLabel.Text = String.Format("{0}.{1}", Major, Minor);
			}
			else
			{
				this.deviceHardwareVersionLabel.Text = String.Format("{0}.{1}", HWVersion/1d, HWVersion%1d);
			}
			
			// On BACnet MODEL_NAME is shown as stored. On the other path getModel builds the name
			// from the sensor bits, the flash-type word and the submodule.
			this.deviceModelLabel.Text = this.isBacnetModule ? this.registers["MODEL_NAME"].value as string : this.getModel(Convert.ToInt32(this.registers["DEVICE_SENSORS"].value), Convert.ToInt64(this.registers["DEVICE_FLASH_TYPE"].value), this.GetTPSubmodule());
			this.deviceUptimeLabel.Text = Classes.TimeSpanExtensions.CustomTimeSpan(TimeSpan.FromSeconds(Convert.ToDouble(this.registers["DEVICE_UPTIME"].value)));

			// The unit placeholder is refreshed with each device tab update, and UpdateTemplates
			// then rewrites every templated caption.
			this.templateValues["tempUnit"] = this.GetTemperatureSuffix();
			this.UpdateTemplates();
		}

		
		/// <summary>
		/// Dimming registers sit 10 apart starting at decimal 1820. Circuit 3 (i = 2) gets 1840,
		/// 1841 and 1842 for level, minimum and maximum, and the maximum defaults to 100.
		/// </summary>
		private void AddLightSwitchRegister(int pageId)
		{
			registers.Add("LIGHT_CIRCUIT_ON_OFF", new Reg(pageId, 0x0708, RegisterSize.u16, RegisterType.RW, 0x00));
			registers.Add("LIGHT_CIRCUIT_DIMMING_TIME", new Reg(pageId, 0x0711, RegisterSize.u16, RegisterType.RW, 10));
			for (int i = 0; i < 6; i++)
			{
				registers.Add("LIGHT_CIRCUIT_DIMMING_" + (i + 1), new Reg(pageId, (ushort)(1820 + i * 10), RegisterSize.u16, RegisterType.RW, 0x00));
				registers.Add("LIGHT_CIRCUIT_DIMMING_MIN_" + (i + 1), new Reg(pageId, (ushort)(1821 + i * 10), RegisterSize.u16, RegisterType.RW, 0x00));
				registers.Add("LIGHT_CIRCUIT_DIMMING_MAX_" + (i + 1), new Reg(pageId, (ushort)(1822 + i * 10), RegisterSize.u16, RegisterType.RW, 100));
			}
		}

		/// <summary>
		/// Builds "TP", then "-VAV" or "-NS", then "-" followed by H for sens bit 0 and C for bit
		/// 1, then "-DISP" when bit 31 of modelReg is set. sens 3, VAV and bit 31 set give
		/// "TP-VAV-HC-DISP"; sens 2 and BASIC give "TP-C".
		/// </summary>
		private string getModel(int sens, long modelReg, TPSubmodules submodule)
		{
			const uint DISPLAY_MODEL = 1u << 31;
			string name = "TP";
			if(submodule == TPSubmodules.VAV){
				name += "-VAV";
			}
			if(submodule == TPSubmodules.NS){
				name += "-NS";
			}
			if((sens & 0b11)>0){
				name += "-";
				name = (sens & (1)) == 1 ? name + "H" : name;
				name = ((sens>>1) & (1)) == 1 ? name + "C" : name;
			}
			name = (modelReg & DISPLAY_MODEL) == DISPLAY_MODEL ? name + "-DISP" : name;
			return name;
		}

		/// <summary>
		/// Circuit i + 1 uses bit i of LIGHT_CIRCUIT_ON_OFF for its switch and the numbered dimming
		/// registers for its text boxes.
		/// </summary>
		private void UpdateLightSwitchTab(bool ignoreLocked)
		{

			for (int i = 0; i < 6; i++)
			{
				this.UpdateCheckBox(this.lightSwitchOnOffCircuitToggleSwitch[i], "LIGHT_CIRCUIT_ON_OFF", (byte)i, ignoreLocked);
				this.UpdateTextBox(this.lightSwitchDimmingTextBox[i], "LIGHT_CIRCUIT_DIMMING_" + (i + 1), ignoreLocked);
				this.UpdateTextBox(this.lightSwitchDimmingMinTextBox[i], "LIGHT_CIRCUIT_DIMMING_MIN_" + (i + 1), ignoreLocked);
				this.UpdateTextBox(this.lightSwitchDimmingMaxTextBox[i], "LIGHT_CIRCUIT_DIMMING_MAX_" + (i + 1), ignoreLocked);
			}
			this.UpdateTextBox(this.lightSwitchDimmingTimeTextBox, "LIGHT_CIRCUIT_DIMMING_TIME", ignoreLocked);
		}

		private void UpdateLCDTab(bool ignoreLocked)
		{
			// On NS the tab's controls are disabled and the refresh stops, so their last values
			// remain.
			if (this.GetTPSubmodule() == TPSubmodules.NS)
			{
				this.EnableLCDTab(false);
				return;
			}
			this.EnableLCDTab(true);
			this.UpdateTextBox(this.lcdCurrentValueTextBox, "LCD_ILLUMINATION_CURRENT_VALUE", ignoreLocked);
			this.UpdateTextBox(this.lcdActiveValueTextBox, "LCD_ILLUMINATION_FOR_ACTIVE_MODE", ignoreLocked);
			this.UpdateTextBox(this.lcdIdleValueTextBox, "LCD_ILLUMINATION_FOR_IDLE_MODE", ignoreLocked);
			this.UpdateTextBox(this.lcdStandbyValueTextBox, "LCD_ILLUMINATION_FOR_STANDBY_MODE", ignoreLocked);
			this.UpdateTextBox(this.lcdTimeToIdleTextBox, "LCD_TIME_TO_IDLE", ignoreLocked);
			this.UpdateTextBox(this.lcdTimeToStendbyTextBox, "LCD_TIME_TO_STANDBY", ignoreLocked);
			if (this.isBacnetModule)
			{
				this.UpdateCheckBox(this.lcdIlluminationSwitch, "LCD_BACKLIGHT_ACTIVE", 0, ignoreLocked);
			}
			else
			{
				this.UpdateCheckBox(this.lcdIlluminationSwitch, "DEVICE_CONFIGURATION", 3, ignoreLocked);
			}
		}

		private void UpdateKeypadTab(bool ignoreLocked)
		{
			// The keypad tab is disabled for NS in the same way as the LCD tab.
			if (this.GetTPSubmodule() == TPSubmodules.NS)
			{
				this.EnableKeypadTab(false);
				return;
			}
			this.EnableKeypadTab(true);
			if (this.isBacnetModule)
			{
				this.UpdateCheckBox(this.keypadModeSwitch, "KEYPAD_OFF", 0, ignoreLocked, invert:true);
				this.UpdateCheckBox(this.keypadIlluminationSwitch, "KEYPAD_BACKLIGHT_ACTIVE", 0, ignoreLocked);
			}
			else
			{
				this.UpdateCheckBox(this.keypadModeSwitch, "DEVICE_CONFIGURATION", 12, ignoreLocked, invert:true);
				this.UpdateCheckBox(this.keypadIlluminationSwitch, "DEVICE_CONFIGURATION", 4, ignoreLocked);
			}
			this.UpdateTextBox(this.keypadCurrentValueTextBox, "KEYPAD_ILLUMINATION_CURRENT_VALUE", ignoreLocked);
			this.UpdateTextBox(this.keypadActiveValueTextBox, "KEYPAD_ILLUMINATION_FOR_ACTIVE_MODE", ignoreLocked);
			this.UpdateTextBox(this.keypadIdleValueTextBox, "KEYPAD_ILLUMINATION_FOR_IDLE_MODE", ignoreLocked);
			this.UpdateTextBox(this.keypadStandbyValueTextBox, "KEYPAD_ILLUMINATION_FOR_STANDBY_MODE", ignoreLocked);
			this.UpdateTextBox(this.keypadTimeToIdleTextBox, "KEYPAD_TIME_TO_IDLE", ignoreLocked);
			this.UpdateTextBox(this.keypadTimeToStendbyTextBox, "KEYPAD_TIME_TO_STANDBY", ignoreLocked);
		}

		private void UpdateTemperatureTab(bool ignoreLocked)
		{
			// Bit 2 of the present word decides whether the tab is live. When it is clear, the
			// current box shows a "not installed" message.
			if (!this.ReadRegisterBit("TEMPERATURE_SENSOR_PRESENT", 2))
			{
				this.EnableTemperatureTab(false);
				return;
			}
			this.EnableTemperatureTab(true);

			// The reading is shown at 0.1 on both paths, while the offset factor depends on the
			// path.
			this.UpdateTextBox(this.tempCurrentTextBox, "TEMPERATURE_SENSOR", ignoreLocked, multiplier: 0.1F);
			this.UpdateTextBox(this.tempFilterTextBox, "TEMPERATURE_FILTER", ignoreLocked);
			this.UpdateTextBox(this.tempOffsetTextBox, "TEMPERATURE_OFFSET", ignoreLocked, multiplier: (this.isBacnetModule ? 1 : 0.1F));
			if (this.isBacnetModule)
			{
				// The overload without a bit index is used for BACnet properties, where the whole
				// value is the flag.
				this.UpdateCheckBox(this.tempActiveSwitch, "TEMPERATURE_SENSOR_ACTIVE", ignoreLocked);
				this.UpdateCheckBox(this.tempThirdPointSwitch, "TEMPERATURE_SENSOR_THIRD_POINT_ACTIVE", ignoreLocked);
			}
			else
			{
				this.UpdateCheckBox(this.tempActiveSwitch, "TEMPERATURE_CONFIGURATION", 0, ignoreLocked);
				this.UpdateCheckBox(this.tempThirdPointSwitch, "TEMPERATURE_CONFIGURATION", 4, ignoreLocked);
			}

		}

		private void UpdateHumidityTab(bool ignoreLocked)
		{
			// Humidity presence is bit 0 of the shared sensor word.
			if (!this.ReadRegisterBit("HUMIDITY_SENSOR_PRESENT", 0))
			{
				this.EnableHumidityTab(false);
				return;
			}
			this.EnableHumidityTab(true);

			this.UpdateTextBox(this.humidCurrentTextBox, "HUMIDITY_SENSOR", ignoreLocked, multiplier: 0.1F);
			this.UpdateTextBox(this.humidFilterTextBox, "HUMIDITY_FILTER", ignoreLocked);
			this.UpdateTextBox(this.humidOffsetTextBox, "HUMIDITY_OFFSET", ignoreLocked, multiplier: (this.isBacnetModule ? 1 : 0.1F));
			if (this.isBacnetModule)
			{
				this.UpdateCheckBox(this.humidActiveSwitch, "HUMIDITY_SENSOR_ACTIVE", ignoreLocked);
				this.UpdateCheckBox(this.humidThirdPointSwitch, "HUMIDITY_SENSOR_THIRD_POINT_ACTIVE", ignoreLocked);
			}
			else
			{
				this.UpdateCheckBox(this.humidActiveSwitch, "HUMIDITY_CONFIGURATION", 0, ignoreLocked);
				this.UpdateCheckBox(this.humidThirdPointSwitch, "HUMIDITY_CONFIGURATION", 4, ignoreLocked);
			}
		}

		private void UpdateCO2Tab(bool ignoreLocked)
		{
			// CO2 presence is bit 1 of the shared sensor word.
			if (!this.ReadRegisterBit("CO2_SENSOR_PRESENT", 1))
			{
				this.EnableCO2Tab(false);
				return;
			}
			this.EnableCO2Tab(true);

			this.UpdateTextBox(this.co2CurrentTextBox, "CO2_SENSOR", ignoreLocked);
			this.UpdateTextBox(this.co2FilterTextBox, "CO2_FILTER", ignoreLocked);
			this.UpdateTextBox(this.co2OffsetTextBox, "CO2_OFFSET", ignoreLocked);
			// Set directly and not through UpdateTextBox, so it updates even while blocked. Only a
			// value of 1 shows "Alarm".
			this.co2AlarmStatusTextBox.Text = this.GetUShort("CO2_ALARM_STATUS") == 1 ? "Alarm" : "No Alarm";
			this.UpdateTextBox(this.co2AlarmSetpointTextBox, "CO2_ALARM_SETPOINT", ignoreLocked);
			this.UpdateTextBox(this.co2AlarmDiffTextBox, "CO2_ALARM_HYSTERESIS", ignoreLocked);
			if (this.isBacnetModule)
			{
				this.UpdateCheckBox(this.co2AlarmBuzzerSwitch, "CO2_ALARM_BUZZER", 0, ignoreLocked);
				this.UpdateCheckBox(this.co2AlarmLCDSwitch, "CO2_ALARM_LCD", 0, ignoreLocked);
				this.UpdateCheckBox(this.co2ActiveSwitch, "CO2_SENSOR_ACTIVE", ignoreLocked);
			}
			else
			{
				this.UpdateCheckBox(this.co2AlarmBuzzerSwitch, "DEVICE_CONFIGURATION", 6, ignoreLocked);
				this.UpdateCheckBox(this.co2AlarmLCDSwitch, "DEVICE_CONFIGURATION", 5, ignoreLocked);
				this.UpdateCheckBox(this.co2ActiveSwitch, "CO2_CONFIGURATION", 0, ignoreLocked);
			}
		}

		private void UpdateVOCTab(bool ignoreLocked)
		{
			// VOC presence is bit 3, matching the VOC_SENSOR_PRESENT default of 8.
			if (!this.ReadRegisterBit("VOC_SENSOR_PRESENT", 3))
			{
				this.EnableVOCTab(false);
				return;
			}
			this.EnableVOCTab(true);

			this.UpdateTextBox(this.vocCurrentTextBox, "VOC_SENSOR", ignoreLocked);
			this.UpdateTextBox(this.vocFilterTextBox, "VOC_FILTER", ignoreLocked);
			this.UpdateTextBox(this.vocOffsetTextBox, "VOC_OFFSET", ignoreLocked);
			this.UpdateCheckBox(this.vocActiveSwitch, "VOC_CONFIGURATION", 0, ignoreLocked);
		}

		private void UpdateSetpointTab(bool ignoreLocked)
		{
			// NS disables the setpoint tab. The 0.1 factor below pairs with the 10 used when
			// binding on the non-BACnet path.
			if (this.GetTPSubmodule() == TPSubmodules.NS)
			{
				this.EnableSepointTab(false);
				return;
			}
			this.EnableSepointTab(true);
			float t = this.isBacnetModule ? 1.0F : 0.1F;

			this.UpdateTextBox(this.setpointCurrentTextBox, "SETPOINT_CURRENT", ignoreLocked, multiplier: t);
			this.UpdateTextBox(this.setpointEffectiveTextBox, "SETPOINT_EFFECTIVE", ignoreLocked, multiplier: t);
			this.UpdateTextBox(this.setpointDefaultTextBox, "SETPOINT_DEFAULT", ignoreLocked, multiplier: t);
			this.UpdateTextBox(this.setpointLowLimitTextBox, "SETPOINT_LOW_LIMIT", ignoreLocked, multiplier: t);
			this.UpdateTextBox(this.setpointHighLimitTextBox, "SETPOINT_HIGH_LIMIT", ignoreLocked, multiplier: t);
			this.UpdateTextBox(this.setpointOffsetTexBox, "SETPOINT_OFFSET", ignoreLocked, multiplier: t);
			this.UpdateTextBox(this.setpointOffsetRangeTextbox, "SETPOINT_OFFSET_RANGE", ignoreLocked, multiplier: t);
			this.UpdateTextBox(this.setpointStepTextBox, "SETPOINT_STEP", ignoreLocked, multiplier: t);
			if (this.isBacnetModule)
			{
				this.UpdateCheckBox(this.setpointActiveSwitch, "SETPOINT_VISIBLE", ignoreLocked);
				this.UpdateCheckBox(this.setpointEditableSwitch, "SETPOINT_EDITABLE", ignoreLocked);
				this.UpdateComboBoxBinary(this.setpointOperatingModeComboBox, "SETPOINT_OPERATING_MODE", 0, ignoreLocked);
				this.UpdateComboBoxBinary(this.setpointDisplayModeComboBox, "SETPOINT_DISPLAY", 0, ignoreLocked);
				this.UpdateCheckBox(this.setpointThirdPointSwitch, "SETPOINT_THIRD_POINT_ACTIVE", ignoreLocked);
			}
			else
			{
				this.UpdateCheckBox(this.setpointActiveSwitch, "SETPOINT_CONFIGURATION", 0, ignoreLocked);
				this.UpdateCheckBox(this.setpointEditableSwitch, "SETPOINT_CONFIGURATION", 1, ignoreLocked);
				this.UpdateComboBoxBinary(this.setpointOperatingModeComboBox, "SETPOINT_CONFIGURATION", 2, ignoreLocked);
				this.UpdateComboBoxBinary(this.setpointDisplayModeComboBox, "SETPOINT_CONFIGURATION", 3, ignoreLocked);
				this.UpdateCheckBox(this.setpointThirdPointSwitch, "SETPOINT_CONFIGURATION", 4, ignoreLocked);
			}
		}

		private void UpdateFanTab(bool ignoreLocked)
		{
			// The fan tab is disabled for both the VAV and NS submodules; every other submodule
			// value leaves it enabled.
			if (this.GetTPSubmodule() == TPSubmodules.VAV || this.GetTPSubmodule() == TPSubmodules.NS)
			{
				this.EnableFanTab(false);
				return;
			}
			this.EnableFanTab(true);

			this.UpdateComboBox(this.fanCurrentSpeedComboBox, "FAN_CURRENT_SPEED", ignoreLocked);
			this.UpdateComboBox(this.fanModeComboBox, "FAN_MODE", ignoreLocked);
			this.UpdateComboBox(this.fanTypeComboBox, "FAN_TYPE", ignoreLocked);
			if (this.isBacnetModule)
			{
				this.UpdateComboBoxBinary(this.fanControlModeComboBox, "FAN_CONFIG_LOCAL_MODE", 0, ignoreLocked);
				this.UpdateCheckBox(this.fanEditableSwitch, "FAN_EDITABLE", ignoreLocked);
				this.UpdateCheckBox(this.fanPartEditableSwitch, "FAN_PART_EDITABLE", 0, ignoreLocked);
			}
			else
			{
				this.UpdateComboBoxBinary(this.fanControlModeComboBox, "FAN_CONFIGURATION", 6, ignoreLocked);
				this.UpdateCheckBox(this.fanEditableSwitch, "FAN_CONFIGURATION", 1, ignoreLocked);
				this.UpdateCheckBox(this.fanPartEditableSwitch, "FAN_CONFIGURATION", 2, ignoreLocked);
			}
		}

		private void UpdateOccupancyTab(bool ignoreLocked)
		{
			// The occupancy tab is disabled only for NS.
			if (this.GetTPSubmodule() == TPSubmodules.NS)
			{
				this.EnableOccupancyTab(false);
				return;
			}
			this.EnableOccupancyTab(true);

			this.UpdateComboBox(this.occupancyStatusComboBox, "OCCUPANCY_CURRENT_STATUS", ignoreLocked);
			this.UpdateComboBox(this.occupancyModeComboBox, "OCCUPANCY_MODE", ignoreLocked);
			if (this.isBacnetModule)
			{
				this.UpdateComboBoxBinary(this.occupancyControlModeComboBox, "OCCUPANCY_CONFIG_LOCAL_MODE", 0, ignoreLocked);
				this.UpdateCheckBox(this.occupancyEditableSwitch, "OCCUPANCY_EDITABLE", ignoreLocked);
			}
			else
			{
				this.UpdateComboBoxBinary(this.occupancyControlModeComboBox, "OCCUPANCY_CONFIGURATION", 6, ignoreLocked);
				this.UpdateCheckBox(this.occupancyEditableSwitch, "OCCUPANCY_CONFIGURATION", 1, ignoreLocked);
			}
		}

		/// <summary>
		/// The BACnet branch shows the baud rate twice, at 0.1 and unscaled. The Modbus branch
		/// reads the rotary address and protocol dip switch for the follow-up calls at the end. The
		/// identifier block runs only when forced or when its registers are unblocked, so typing in
		/// the ID box is not overwritten.
		/// </summary>
		private void UpdateRS485Tab(bool ignoreLocked)
		{
			ushort protocolTypeDipSwitchValue = 0;
			ushort modbusRotarySwitchValue = 0;
			if (this.isBacnetModule)
			{
				this.rs485BACnetProtocolComboBox.SelectedIndex = 0; 
				this.UpdateTextBox(this.rs485UserBaudrateTextBox, "BOUD_RATE", ignoreLocked, multiplier: 0.1F);
				this.UpdateTextBox(this.rs485ActualBaudrateTextBox, "BOUD_RATE", ignoreLocked);
			}
			else
			{
				modbusRotarySwitchValue = this.GetUShort("MODBUS_ROTARY_SW_ADDRESS");
				protocolTypeDipSwitchValue = this.GetUShort("CFG_DIP_SWITCH");
				this.rs485ModbusRotarySwitchAddressLabel.Text = modbusRotarySwitchValue.ToString();
				this.rs485ActualBaudrateTextBox.Text = GetActualBaudRate();
			}

			if(ignoreLocked
			   || (!isBacnetModule
			       && this.registers["BACNET_DEVICE_ID_LO"].status == Module.RegisterStatus.Unblocked
			       && this.registers["BACNET_DEVICE_ID_HI"].status == Module.RegisterStatus.Unblocked)
			   || (isBacnetModule && this.registers["BACNET_DEVICE_ID"].status == Module.RegisterStatus.Unblocked)) 
			{
				if(isBacnetModule)
				{
					// Keeps the text after the last colon of the identifier's string form. With no
					// colon, LastIndexOf returns -1 and the whole string is kept. The shortened
					// text is stored back as the register value.
					string s = this.registers["BACNET_DEVICE_ID"].value.ToString();
					string num = s.Substring(s.LastIndexOf(":") + 1);

					Module.Reg reg = this.registers["BACNET_DEVICE_ID"];
					reg.value = num;
					this.registers["BACNET_DEVICE_ID"] = reg;
					this.rs485BACnetIdTextBox.Text = this.registers["BACNET_DEVICE_ID"].value.ToString();
				}
				else
				{
					this.UpdateTextBox(this.rs485UserBaudrateTextBox, "BOUD_RATE", ignoreLocked, multiplier: 1F);
					this.rs485ActualBaudrateTextBox.Text = this.GetActualBaudRate(); 
					this.rs485BACnetIdTextBox.Text = this.GetBacNetId();
					this.rs485ModbusRotarySwitchAddressLabel.Text = this.GetUShort("MODBUS_ROTARY_SW_ADDRESS").ToString();
					this.UpdateTextBox(this.rs485ResponseDelayTextBox, "REPLY_DELAY", ignoreLocked, multiplier: 1F);
					this.UpdateComboBox(this.rs485ModbusProtocolComboBox, "PROTOCOL_TYPE", ignoreLocked);
					// Offsets -7 and -1 undo the +7 and +1 used when writing, so DATA_BITS 8
					// selects index 1.
					this.UpdateComboBox(this.rs485DataBitsComboBox, "DATA_BITS", ignoreLocked, offset: -7);
					this.UpdateComboBox(this.rs485StopBitsComboBox, "STOP_BITS", ignoreLocked, offset: -1);
					this.UpdateComboBox(this.rs485ParityBitsComboBox, "PARITY_BITS", ignoreLocked);
				}
			}
			// Refreshed on both paths. On Modbus, UpdateModbusAddress may then show the rotary
			// address instead.
			this.UpdateTextBox(this.rs485ModbusUserAddressTextBox, "MODBUS_USER_ADDRESS", ignoreLocked);
			this.rs485ReceivedMessagesLabel.Text = Convert.ToUInt32(this.registers["RECEIVED_MESSAGES"].value).ToString();
			this.rs485SentMessagesLabel.Text = Convert.ToUInt32(this.registers["SENT_MESSAGES"].value).ToString();
			this.rs485ErrorMessagesLabel.Text = Convert.ToUInt32(this.registers["ERROR_MESSAGES"].value).ToString();


			// Modbus follow-ups choose the visible protocol combo, the source of the address, and
			// whether resync is possible.
			if(!isBacnetModule)
			{
				this.UpdateProtocolType(protocolTypeDipSwitchValue, ignoreLocked);
				this.UpdateModbusAddress(modbusRotarySwitchValue, ignoreLocked);
				this.UpdateBACnetID(ignoreLocked);
			}
		}

		private void UpdateBACnetID(bool ignoreLocked)
		{
			// The halves are combined in int, so 0xFFFF in both gives 0xFFFF0000 + 0xFFFF = -1.
			// Resync is disabled exactly when both halves are unset.
			if ((this.GetUShort("BACNET_DEVICE_ID_HI") << 16) + this.GetUShort("BACNET_DEVICE_ID_LO") == -1)
				this.rs485ResyncBACnetIDButton.Enabled = false;
			else
				this.rs485ResyncBACnetIDButton.Enabled = true;
		}

		private void UpdateModbusAddress(ushort rotarySwitchValue, bool ignoreLocked)
		{
			// A rotary value of 0 lets the user edit the stored address. Any other value shows the
			// rotary address and disables the box.
			if (rotarySwitchValue == 0)
			{
				this.UpdateTextBox(this.rs485ModbusUserAddressTextBox, "MODBUS_USER_ADDRESS", ignoreLocked);
				this.rs485ModbusUserAddressTextBox.Enabled = true;
			}
			else
			{
				this.UpdateTextBox(this.rs485ModbusUserAddressTextBox, "MODBUS_ROTARY_SW_ADDRESS", ignoreLocked);
				this.rs485ModbusUserAddressTextBox.Enabled = false;
			}
		}

		private void UpdateProtocolType(ushort protocolDipSwitchValue, bool ignoreLocked)
		{
			// A dip switch value of 0 means Modbus: the Modbus combo is shown and refreshed. Any
			// other value shows the fixed BACnet combo.
			if (protocolDipSwitchValue == 0)
			{
				this.rs485ModbusProtocolComboBox.Visible = true;
				this.rs485BACnetProtocolComboBox.Visible = false;
				this.UpdateComboBox(this.rs485ModbusProtocolComboBox, "PROTOCOL_TYPE", ignoreLocked);
			}
			else
			{
				this.rs485ModbusProtocolComboBox.Visible = false;
				this.rs485BACnetProtocolComboBox.Visible = true;
			}
		}
		#endregion

		#region Enable tab
		/// <summary>
		/// When disabled, the current box shows a "not installed" message. The next enabled refresh
		/// replaces it through UpdateTextBox.
		/// </summary>
		private void EnableHumidityTab(bool enable)
		{
			if(!enable)
			{
				this.humidCurrentTextBox.Text = "No humidity sensor installed";
			}
			this.humidActiveSwitch.Enabled = enable;
            this.humidCurrentTextBox.Enabled = enable;
            this.humidFilterTextBox.Enabled = enable;
            this.humidOffsetTextBox.Enabled = enable;
		}
		private void EnableTemperatureTab(bool enable)
		{
			if(!enable)
			{
				this.tempCurrentTextBox.Text = "No temperature sensor installed";
			}
			this.tempActiveSwitch.Enabled = enable;
            this.tempCurrentTextBox.Enabled = enable;
            this.tempFilterTextBox.Enabled = enable;
            this.tempOffsetTextBox.Enabled = enable;
			this.tempThirdPointSwitch.Enabled = enable;
		}
		private void EnableCO2Tab(bool enable)
		{
			if(!enable)
			{
				this.co2CurrentTextBox.Text = "No CO₂ sensor installed";
			}
			this.co2ActiveSwitch.Enabled = enable;
            this.co2AlarmBuzzerSwitch.Enabled = enable;
            this.co2AlarmDiffTextBox.Enabled = enable;
            this.co2AlarmLCDSwitch.Enabled = enable;
            this.co2AlarmSetpointTextBox.Enabled = enable;
            this.co2AlarmStatusTextBox.Enabled = enable;
            this.co2CurrentTextBox.Enabled = enable;
            this.co2FilterTextBox.Enabled = enable;
            this.co2OffsetTextBox.Enabled = enable;
		}
		private void EnableVOCTab(bool enable)
		{
			if(!enable)
			{
				this.vocCurrentTextBox.Text = "No VOC sensor installed";
			}
			this.vocActiveSwitch.Enabled = enable;
            this.vocCurrentTextBox.Enabled = enable;
            this.vocFilterTextBox.Enabled = enable;
            this.vocOffsetTextBox.Enabled = enable;
		}
		/// <summary>
		/// Fan, LCD, keypad, setpoint and occupancy tabs are only enabled or disabled; they show no
		/// message.
		/// </summary>
		private void EnableFanTab(bool enable)
		{
			this.fanCurrentSpeedComboBox.Enabled = enable;
            this.fanModeComboBox.Enabled = enable;
            this.fanTypeComboBox.Enabled = enable;
            this.fanControlModeComboBox.Enabled = enable;
            this.fanEditableSwitch.Enabled = enable;
            this.fanPartEditableSwitch.Enabled = enable;
        }
		private void EnableLCDTab(bool enable)
		{
			this.lcdCurrentValueTextBox.Enabled = enable;
            this.lcdActiveValueTextBox.Enabled = enable;
            this.lcdIdleValueTextBox.Enabled = enable;
            this.lcdStandbyValueTextBox.Enabled = enable;
            this.lcdTimeToIdleTextBox.Enabled = enable;
            this.lcdTimeToStendbyTextBox.Enabled = enable;
			this.lcdIlluminationSwitch.Enabled = enable;
		}
		private void EnableKeypadTab(bool enable)
		{
			this.keypadModeSwitch.Enabled = enable;
            this.keypadIlluminationSwitch.Enabled = enable;
            this.keypadCurrentValueTextBox.Enabled = enable;
            this.keypadActiveValueTextBox.Enabled = enable;
            this.keypadIdleValueTextBox.Enabled = enable;
            this.keypadStandbyValueTextBox.Enabled = enable;
            this.keypadTimeToIdleTextBox.Enabled = enable;
            this.keypadTimeToStendbyTextBox.Enabled = enable;
		}
		private void EnableSepointTab(bool enable)
		{
			this.setpointCurrentTextBox.Enabled = enable;
            this.setpointEffectiveTextBox.Enabled = enable;
            this.setpointDefaultTextBox.Enabled = enable;
            this.setpointLowLimitTextBox.Enabled = enable;
            this.setpointHighLimitTextBox.Enabled = enable;
            this.setpointOffsetTexBox.Enabled = enable;
            this.setpointOffsetRangeTextbox.Enabled = enable;
            this.setpointStepTextBox.Enabled = enable;
            this.setpointActiveSwitch.Enabled = enable;
            this.setpointEditableSwitch.Enabled = enable;
            this.setpointOperatingModeComboBox.Enabled = enable;
            this.setpointDisplayModeComboBox.Enabled = enable;
            this.setpointThirdPointSwitch.Enabled = enable;
		}
		private void EnableOccupancyTab(bool enable)
		{
			this.occupancyStatusComboBox.Enabled = enable;
            this.occupancyModeComboBox.Enabled = enable;
            this.occupancyControlModeComboBox.Enabled = enable;
            this.occupancyEditableSwitch.Enabled = enable;
		}
		#endregion

		#region Helpful methods
		/// <summary>
		/// The register holds the rate divided by 10: 11520 becomes "115200 baud". The
		/// multiplication is done in int, so it cannot overflow.
		/// </summary>
		private string GetActualBaudRate()
		{
			return String.Format("{0} baud", this.GetUShort("BOUD_RATE") * 10);
		}

		/// <summary>
		/// Joins the halves into one 32-bit number. When both are 0xFFFF it shows 826000 plus the
		/// rotary address, or plus the user address when the rotary is 0. For example, rotary 0 and
		/// user address 7 give "826007".
		/// </summary>
		private string GetBacNetId()
		{
			uint baccnetIdHi = (uint)GetUShort("BACNET_DEVICE_ID_HI");
			uint baccnetIdLo = (uint)GetUShort("BACNET_DEVICE_ID_LO");
			uint bacnetId = ((uint)(baccnetIdHi) << 0x10) + baccnetIdLo;
			if (bacnetId == 0xFFFFFFFF)
			{
				ushort value = GetUShort("MODBUS_ROTARY_SW_ADDRESS");
				return (826000 + (value == 0 ? GetUShort("MODBUS_USER_ADDRESS") : value)).ToString();
			}
			else
				return bacnetId.ToString();
		}
		
		/// <summary>
		/// Restores any previously recorded labels to their template text, then rescans all labels
		/// for placeholders. It must run after BuildUI, because the captions it scans are created
		/// there.
		/// </summary>
		private void InitTemplater()
		{
			foreach (var key in this.labelTemplates.Keys)
			{
				key.Text = this.labelTemplates[key];
			}
			this.labelTemplates.Clear();
			foreach (var control in this.GetControlsOfType<System.Windows.Forms.Label>())
			{
				var result = this.templateRegex.Match(control.Text);
				if(result.Success)
				{
					this.labelTemplates.Add(control, control.Text);
				}
			}
		}
		/// <summary>
		/// OnEnter clears the changed flag and any TextChanged while focused sets it, including
		/// text set in code. Leave therefore raises LeaveWithChangedText only after an edit made
		/// during that focus.
		/// </summary>
		public class TPTextBox : System.Windows.Forms.TextBox
		{
			bool textChanged = false;

			public event EventHandler LeaveWithChangedText;

			protected override void OnEnter(EventArgs e)
			{
				this.textChanged = false;
				base.OnEnter(e);
			}
			
			protected override void OnLeave(EventArgs e)
			{
				// The base Leave runs first, so ordinary Leave handlers fire before
				// LeaveWithChangedText.
				base.OnLeave(e);

				if (this.textChanged)
				{
					// The flag is cleared before the event is raised, so one edit produces at most
					// one event.
					this.textChanged = false;
					this.OnLeaveWithChangedText(e);
				}
			}

			protected virtual void OnLeaveWithChangedText(EventArgs e)
			{
				if (this.LeaveWithChangedText != null)
					this.LeaveWithChangedText(this, e);
			}

			protected override void OnTextChanged(EventArgs e)
			{
				this.textChanged = true;
				base.OnTextChanged(e);
			}
		}
		/// <summary>
		/// Every replacement starts again from the stored template, so a label's final text carries
		/// only its last placeholder's replacement; each current caption has one placeholder. An
		/// unknown name yields null, which String.Replace treats as empty, so "[{tempUnit}]"
		/// becomes "[]".
		/// </summary>
		private void UpdateTemplates()
		{
			foreach (var label in this.labelTemplates.Keys)
			{
				string template = this.labelTemplates[label];
				foreach (System.Text.RegularExpressions.Match match in this.templateRegex.Matches(template))
				{
					string hash = match.Value.Substring(1, match.Length-2);
					string value;
					this.templateValues.TryGetValue(hash, out value);
					label.Text = template.Replace(match.Value, value);
				}
			}
		}

		private TPSubmodules GetTPSubmodule()
		{
			// The shift binds tighter than the mask, so this is (value >> 8) & 0xFF: a DEVICE_TYPE
			// of 0x0405 gives 4, which is VAV.
			return (TPSubmodules)(Convert.ToUInt16(this.registers["DEVICE_TYPE"].value) >> 8 & 0xFF);
		}
		#endregion
	}
}
