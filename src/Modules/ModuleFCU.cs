/*
 * Models one device module for a WinForms configurator: it declares the device values as named
 * registers and builds a single tab page that shows and edits them. Each constructor first creates
 * the register set, then the controls. The register set is either numbered holding registers or,
 * when built from a BacNode, one BACnet firmware-revision property. Controls are later found by
 * their Name strings, so names in CreateControls, register keys and the lookups in the update and
 * read methods must match. Values reach the controls through the two update methods under
 * silentUpdate; edits return through handlers that mark registers Blocked then Changed, through
 * readControls and through prepare_reload.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using MixConfigurator.Communication;
using MixConfigurator.Widgets.Components;
using System.IO.BACnet;
using MixConfigurator.Classes;

namespace MixConfigurator.Modules
{
	/// <summary>
	/// Module whose layout and register set are fixed at construction by isBacnetModule and
	/// isIpModule; nothing in this class changes either flag afterwards, so every later method
	/// branches on the same values the controls were built with.
	/// </summary>
	public class ModuleFCU : Module
	{
		/// <summary>
		/// Set by the update methods while decoding CFG_DIP_SWITCH (protocol bits equal to 3) and
		/// read in the same pass right after, to pick the 826128 rather than the 826000 base for a
		/// derived BACnet id.
		/// </summary>
		protected bool isBacNetSlave;
		/// <summary>
		/// True only when a constructor receives ipModule = true; it drops the Device Configuration
		/// rows from the page and changes how the protocol and BACnet id are shown.
		/// </summary>
		protected bool isIpModule;

		/// <summary>
		/// Set only by the BacNode constructor; it selects the BACnet register set and page layout,
		/// and makes the update methods show just the firmware revision.
		/// </summary>
		protected bool isBacnetModule;
		/// <summary>
		/// Copied from the BacNode before createBacnetObjects runs, because that method builds the
		/// device object id from it.
		/// </summary>
		protected uint bacnetId;

		/// <summary>
		/// Baud rate text captured when the user-baud-rate box gains focus; its Leave handler
		/// compares the current text against it to decide whether to flag a reload.
		/// </summary>
		internal string oldValue = string.Empty;

		/// <summary>
		/// Registers are created before the controls, so every register key the control event
		/// handlers look up already exists once the user can interact with the page.
		/// </summary>
		public ModuleFCU(byte addr, Modbus mb) : base(addr, mb)
		{
			createRegisters();
			CreateControls();
		}

		/// <summary>
		/// Same two-step setup over a USB link; a one-argument call binds here rather than to the
		/// optional-parameter overload below, so isIpModule stays false.
		/// </summary>
		public ModuleFCU(USB usb) : base(usb)
		{
			createRegisters();
			CreateControls();
		}

		/// <summary>
		/// Same two-step setup over TCP; a two-argument call binds here instead of the
		/// optional-parameter overload, leaving isIpModule false.
		/// </summary>
		public ModuleFCU(byte addr, TCP tcp) : base(addr, tcp)
		{
			createRegisters();
			CreateControls();
		}

		/// <summary>
		/// Reached only when ipModule is passed explicitly; the flag is stored before
		/// CreateControls, which reads it to leave out the Device Configuration rows.
		/// </summary>
		public ModuleFCU(USB usb, bool ipModule = false) : base(usb)
		{
			isIpModule = ipModule;
			createRegisters();
			CreateControls();
		}

		/// <summary>
		/// TCP variant that records ipModule before the controls are built, since CreateControls
		/// and both update methods branch on it.
		/// </summary>
		public ModuleFCU(byte addr, TCP tcp, bool ipModule = false) : base(addr, tcp)
		{
			isIpModule = ipModule;
			createRegisters();
			CreateControls();
		}

		/// <summary>
		/// Two-argument BACnet form; it forwards to the three-argument constructor with ipModule
		/// set to false.
		/// </summary>
		public ModuleFCU(BacNode type, BacnetClient comm) : this(type, comm, false) { }

		/// <summary>
		/// The BACnet flag and device id must be set before createBacnetObjects and CreateControls,
		/// which read them. createRegisters is not called, so only the FIRMWARE-VERSION key exists;
		/// in this class every Modbus register lookup is reached only behind an isBacnetModule
		/// check or through controls that the BACnet layout does not create.
		/// </summary>
		public ModuleFCU(BacNode type, BacnetClient comm, bool ipModule = false) : base(type, comm)
		{
			isIpModule = ipModule;
			isBacnetModule = true;
			bacnetId = type.device_id;

			createBacnetObjects();
			CreateControls();
		}

		/// <summary>
		/// Fixed type id 110 for this module class, with subtype 0 below; both are static so
		/// callers can read them without an instance.
		/// </summary>
		public static byte getId()
		{
			return 110;
		}

		public static UInt16 getSubType()
		{
			return 0;
		}

		/// <summary>
		/// Returns the same text as getStaticString, but through the instance.
		/// </summary>
		public override string getName()
		{
			return "FCU";
		}

		public static string getStaticString()
		{
			return "FCU";
		}

		/// <summary>
		/// Declares the numbered register map. The second Reg argument advances by two after each
		/// u32 entry and by one otherwise, e.g. the u32 at 3 spans 3–4 so the next starts at 5,
		/// giving a gap-free block from 0 to 20. The RW entries are exactly the ones the page lets
		/// the user edit; the rest are shown read-only. Keys, including the spelling BOUD_RATE, are
		/// looked up literally throughout the class.
		/// </summary>
		protected void createRegisters()
		{
			// Its high byte is later shown as the firmware version, e.g. 0x1700 gives 23 and the
			// text 2.3; the low byte is not used here.
			registers.Add("MODULE_TYPE_VERSION",      new Reg(0, 0, (UInt16)0));
			registers.Add("ADDR_DIP_SWITCH",          new Reg(0, 1));
			registers.Add("CFG_DIP_SWITCH",           new Reg(0, 2));
			registers.Add("RECEIVED_FRAMES_COUNTER",  new Reg(0, 3, RegisterSize.u32));
			registers.Add("ERROR_FRAMES_COUNTER",     new Reg(0, 5, RegisterSize.u32));
			registers.Add("TRANSMITTED_FRAME_COUNTER",new Reg(0, 7, RegisterSize.u32));
			registers.Add("CPU_SPEED",                new Reg(0, 9,  RegisterSize.u32));
			registers.Add("LIVE_TIME",                new Reg(0, 11, RegisterSize.u32));
			registers.Add("RESET_SOURCE",             new Reg(0, 13));
			// A value of 0xFFFFFFFF is treated by the update methods as unset, and the displayed
			// id is then derived from the address DIP switch.
			registers.Add("BACNET_DEVICE_ID",         new Reg(0, 14, RegisterSize.u32, RegisterType.RW));
			// Holds the baud rate divided by ten: 960 is shown as 9600 baud.
			registers.Add("BOUD_RATE",                new Reg(0, 16, RegisterSize.u16, RegisterType.RW));
			registers.Add("STOP_BITS",                new Reg(0, 17, RegisterSize.u16, RegisterType.RW));
			registers.Add("DATA_BITS",                new Reg(0, 18, RegisterSize.u16, RegisterType.RW));
			registers.Add("PARITY_BITS",              new Reg(0, 19, RegisterSize.u16, RegisterType.RW));
			registers.Add("REPLY_DELAY",              new Reg(0, 20, RegisterSize.u16, RegisterType.RW));
		}

		/// <summary>
		/// BACnet register set: a single read-only entry for the firmware revision property of the
		/// device object numbered bacnetId, so bacnetId has to be set first.
		/// </summary>
		protected void createBacnetObjects()
		{
			registers.Add("FIRMWARE-VERSION", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.PROP_FIRMWARE_REVISION, RegisterType.RO));
		}

		/// <summary>
		/// Builds the one tab page in three columns: caption, then value or editor, then an extra
		/// note. Rows are added top to bottom with a shared row counter, and which sections appear
		/// depends on isBacnetModule and isIpModule. Every control that other methods reach gets a
		/// fixed Name. The lookups use Find(name, true)[0], so a renamed or omitted control makes
		/// that lookup throw an index exception.
		/// </summary>
		protected void CreateControls()
		{
			TabControl tabs;
			

			// Create panel for existing module contorls
			CreatePanel ();
			// Add tab page control
			tabs = new TabControl();
			tabs.Name = "TabControl";
			tabs.Dock = DockStyle.Fill;
			// Records the selected tab in currentPage; this page has only tab 0, which is also the
			// only page the update methods fill.
			tabs.SelectedIndexChanged += (a, b) => {currentPage = tabs.SelectedIndex;};
			// Tab
			TabPage tabCOMM = new FocusableTabPage();
			tabCOMM.Name = "tpCOMM";
			// One tab serves both layouts; only its caption differs.
			tabCOMM.Text = isBacnetModule ? "Device Information" : "RS485 Configuration";
			tabs.TabPages.Add(tabCOMM);

			TableLayoutPanel tlpCOMM = new FocusableTableLayoutPanel();
			tlpCOMM.Name = "tlpCOMM";
			tlpCOMM.AutoSize = true;
			tlpCOMM.Width = DeviceInformationWidth;
			// Column 2 holds only the baud-rate note and the reload message; captions and editors
			// use columns 0 and 1.
			tlpCOMM.ColumnCount = 3;
			for (int i = 0; i < tlpCOMM.ColumnCount; i++)
			{
				tlpCOMM.ColumnStyles.Add (new ColumnStyle (SizeType.AutoSize));
			}
			tlpCOMM.Padding = new Padding(10);
			tlpCOMM.Location = new System.Drawing.Point(0, 0);
			// Rows are pre-styled as AutoSize; how many are actually filled depends on the
			// sections added below.
			tlpCOMM.RowCount = 20;
			for (int i = 0; i < tlpCOMM.RowCount; i++)
			{
				tlpCOMM.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.AutoSize));
			}

			// A caption goes at (0, row) without advancing, and its editor at (1, row++) then
			// moves on; full-width headers advance at once and span two columns.
			int row = 0;
			// One Label variable is reused for every caption, each time replaced by a new instance
			// before being configured.
			Label label = new Label();

			// RS485 settings, device configuration and statistics exist only for non-BACnet
			// modules.
			if (!isBacnetModule)
			{
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				label.Text = "Communication Configuration";
				label.TextAlign = ContentAlignment.MiddleCenter;
				tlpCOMM.Controls.Add(label, 0, row++);
				tlpCOMM.SetColumnSpan(label, 2);

				label = new Label();
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				label.Text = "Actual baud rate";
				label.TextAlign = ContentAlignment.MiddleCenter;
				tlpCOMM.Controls.Add(label, 0, row);

				// Read-only; the update methods fill it from the baud-rate DIP bits or, when those
				// bits are 0, from BOUD_RATE times ten.
				TextBox textBoxActualBaudrate = new TextBox();
				textBoxActualBaudrate.AutoSize = true;
				textBoxActualBaudrate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				textBoxActualBaudrate.Name = "actualBaudrate";
				textBoxActualBaudrate.Text = "0 baud";
				textBoxActualBaudrate.ReadOnly = true;
				tlpCOMM.Controls.Add(textBoxActualBaudrate, 1, row++);

				label = new Label();
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				label.Text = "User baud rate";
				label.TextAlign = ContentAlignment.MiddleCenter;
				tlpCOMM.Controls.Add(label, 0, row);

				TextBox textBoxBaudrate = new BackColorChangingTextBox();
				textBoxBaudrate.AutoSize = true;
				textBoxBaudrate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				// Editor for the BOUD_RATE register, in units of ten baud.
				textBoxBaudrate.Name = "baudrate";
				textBoxBaudrate.Text = "0";
				// Keeps the note beside the box in full baud: text 960 becomes "9600 baud". Text
				// that Convert.ToUInt32 rejects (empty, non-numeric, negative or too large) throws
				// inside the try and leaves the note as it was. The handler is attached after the
				// initial "0" is set, so it does not run during construction.
				textBoxBaudrate.TextChanged += (object s, EventArgs e) => {
					try {
						((Label)GetControls().Controls.Find("baudrateLbl", true)[0]).Text = string.Format("{0} baud", Convert.ToUInt32((s as TextBox).Text) * 10);
					} catch {
						//ignore any error
					}
				};
				// Marks BOUD_RATE Blocked while the box has focus; updateControls only overwrites
				// this box when the status is Actual, so its refresh does not replace what the
				// user is typing. The entry is read, changed and stored back under the same key,
				// as in every handler below.
				textBoxBaudrate.Enter += (object s, EventArgs e) => {
					Reg baudRateReg = registers["BOUD_RATE"];
					baudRateReg.status = RegisterStatus.Blocked;
					registers["BOUD_RATE"] = baudRateReg;
					oldValue = (s as TextBox).Text;
				};
				// On leaving with changed text, the box only turns red and shows the reload
				// prompt. The register value is updated later by prepare_reload, which also marks
				// it Changed, or by readControls. Nothing happens while silentUpdate is set.
				textBoxBaudrate.Leave += (object s, EventArgs e) => {
					if (silentUpdate)
						return;
					TextBox tb = s as TextBox;
					if(!tb.Text.Equals(oldValue)){
						tb.ForeColor = Color.Red;
						showReloadRequired();
					}
				};
				tlpCOMM.Controls.Add(textBoxBaudrate, 1, row);

				label = new Label();
				label.AutoSize = true;
				label.Anchor = AnchorStyles.Left;
				// Named so the TextChanged handler above can find and rewrite it.
				label.Name = "baudrateLbl";
				label.Text = "0 baud";
				label.TextAlign = ContentAlignment.MiddleCenter;
				tlpCOMM.Controls.Add(label, 2, row++);



				label = new Label();
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				label.Text = "Stop bits";
				label.TextAlign = ContentAlignment.MiddleCenter;
				tlpCOMM.Controls.Add(label, 0, row);

				// Items map index to register value by adding one: index 0 is 1 stop bit, index 1
				// is 2.
				ComboBox comboBoxStopBits = new ComboBox();
				comboBoxStopBits.Items.Add("1");
				comboBoxStopBits.Items.Add("2");
				comboBoxStopBits.AutoSize = true;
				comboBoxStopBits.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom)
				 | AnchorStyles.Left)
				 | AnchorStyles.Right);
				// The default is set before the handlers are attached, so construction marks no
				// register Changed; the same holds for the data bits and parity defaults.
				comboBoxStopBits.SelectedIndex = 0;
				comboBoxStopBits.Name = "stopbits";
				comboBoxStopBits.Enter += (object s, EventArgs e) => {
					Reg stopBitsReg = registers["STOP_BITS"];
					stopBitsReg.status = RegisterStatus.Blocked;
					registers["STOP_BITS"] = stopBitsReg;
				};
				// A user selection writes the decoded value and marks STOP_BITS Changed at once;
				// silentUpdate keeps the update methods' own SelectedIndex assignments from doing
				// the same.
				comboBoxStopBits.SelectedIndexChanged += (object s, EventArgs e) => { 
					if (silentUpdate)
						return;

					Reg stopBitsReg = registers["STOP_BITS"];
					stopBitsReg.status = RegisterStatus.Changed;
					// E.g. index 1 gives value 2. The update methods reverse this with value minus
					// one, so a device value outside 1–2 yields an index that the ComboBox setter
					// rejects with an exception.
					UInt16 val = (UInt16)((s as ComboBox).SelectedIndex + 1);
					stopBitsReg.value = val;
					registers["STOP_BITS"] = stopBitsReg;
				};
				tlpCOMM.Controls.Add(comboBoxStopBits, 1, row++);

				label = new Label();
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				label.Text = "Data bits";
				label.TextAlign = ContentAlignment.MiddleCenter;
				tlpCOMM.Controls.Add(label, 0, row);

				// Offset of seven: index 0 is 7 data bits, index 1, the default, is 8; the update
				// methods subtract seven when showing the register.
				ComboBox comboBoxDataBits = new ComboBox();
				comboBoxDataBits.Items.Add("7");
				comboBoxDataBits.Items.Add("8");
				comboBoxDataBits.AutoSize = true;
				comboBoxDataBits.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom)
				 | AnchorStyles.Left)
				 | AnchorStyles.Right);
				comboBoxDataBits.SelectedIndex = 1;
				comboBoxDataBits.Name = "databits";
				comboBoxDataBits.Enter += (object s, EventArgs e) => {
					Reg dataBitsReg = registers["DATA_BITS"];
					dataBitsReg.status = RegisterStatus.Blocked;
					registers["DATA_BITS"] = dataBitsReg;
				};
				comboBoxDataBits.SelectedIndexChanged += (object s, EventArgs e) => {
					if (silentUpdate)
						return;

					Reg dataBitsReg = registers["DATA_BITS"];
					dataBitsReg.status = RegisterStatus.Changed;
					UInt16 val = (UInt16)((s as ComboBox).SelectedIndex + 7);
					dataBitsReg.value = val;
					registers["DATA_BITS"] = dataBitsReg;
				};
				tlpCOMM.Controls.Add(comboBoxDataBits, 1, row++);

				label = new Label();
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				label.Text = "Parity bits";
				label.TextAlign = ContentAlignment.MiddleCenter;
				tlpCOMM.Controls.Add(label, 0, row);

				// Parity is stored as the plain index, 0 for None up to 4 for Force 0, so the item
				// order here is the register encoding.
				ComboBox comboBoxParityBits = new ComboBox();
				comboBoxParityBits.Items.Add("None");
				comboBoxParityBits.Items.Add("Odd");
				comboBoxParityBits.Items.Add("Even");
				comboBoxParityBits.Items.Add("Force 1");
				comboBoxParityBits.Items.Add("Force 0");
				comboBoxParityBits.AutoSize = true;
				comboBoxParityBits.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom)
				 | AnchorStyles.Left)
				 | AnchorStyles.Right);
				comboBoxParityBits.SelectedIndex = 0;
				comboBoxParityBits.Name = "parity";
				comboBoxParityBits.Enter += (object s, EventArgs e) =>
				{
					Reg parityBitsReg = registers["PARITY_BITS"];
					parityBitsReg.status = RegisterStatus.Blocked;
					registers["PARITY_BITS"] = parityBitsReg;
				};
				comboBoxParityBits.SelectedIndexChanged += (object s, EventArgs e) =>
				{
					if (silentUpdate)
						return;

					Reg parityBitsReg = registers["PARITY_BITS"];
					parityBitsReg.status = RegisterStatus.Changed;
					UInt16 val = (UInt16)(s as ComboBox).SelectedIndex;
					parityBitsReg.value = val;
					registers["PARITY_BITS"] = parityBitsReg;
				};
				tlpCOMM.Controls.Add(comboBoxParityBits, 1, row++);

				label = new Label();
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				label.Text = "Response delay [ms]";
				label.TextAlign = ContentAlignment.MiddleCenter;
				tlpCOMM.Controls.Add(label, 0, row);

				TextBox textBoxResponseDelay = new BackColorChangingTextBox();
				textBoxResponseDelay.AutoSize = true;
				textBoxResponseDelay.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom)
				 | AnchorStyles.Left)
				 | AnchorStyles.Right);
				textBoxResponseDelay.Name = "response";
				textBoxResponseDelay.Text = "0";
				textBoxResponseDelay.Enter += (object s, EventArgs e) =>
				{
					Reg responseDelayReg = registers["REPLY_DELAY"];
					responseDelayReg.status = RegisterStatus.Blocked;
					registers["REPLY_DELAY"] = responseDelayReg;
				};
				// Unlike the baud-rate box, leaving always marks REPLY_DELAY Changed, even with
				// unchanged text, and there is no silentUpdate check. Text that is not a UInt16
				// (empty, negative, above 65535) stores 0, since TryParse sets its output to zero
				// on failure.
				textBoxResponseDelay.Leave += (object s, EventArgs e) =>
				{
					Reg responseDelayReg = registers["REPLY_DELAY"];
					responseDelayReg.status = RegisterStatus.Changed;
					UInt16 val = 0;
					UInt16.TryParse((s as TextBox).Text, out val);
					responseDelayReg.value = val;
					registers["REPLY_DELAY"] = responseDelayReg;
				};
				tlpCOMM.Controls.Add(textBoxResponseDelay, 1, row++);

				//
				// DEVICE CONFIGURATION
				//
				if (!isIpModule)
				{
					// Device Configuration rows, skipped for IP modules, which is why
					// updateControls guards its ModbusAddress and BacnetId lookups with
					// isIpModule. This first label has no text and spans two columns as a spacer
					// row.
					label = new Label();
					label.AutoSize = true;
					label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
					 | System.Windows.Forms.AnchorStyles.Left)
					 | System.Windows.Forms.AnchorStyles.Right));
					tlpCOMM.Controls.Add(label, 0, row++);
					tlpCOMM.SetColumnSpan(label, 2);

					label = new Label();
					label.AutoSize = true;
					label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
					 | System.Windows.Forms.AnchorStyles.Left)
					 | System.Windows.Forms.AnchorStyles.Right));
					label.Text = "Device Configuration";
					label.TextAlign = ContentAlignment.MiddleCenter;
					tlpCOMM.Controls.Add(label, 0, row++);
					tlpCOMM.SetColumnSpan(label, 2);

					label = new Label();
					label.AutoSize = true;
					label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
					 | System.Windows.Forms.AnchorStyles.Left)
					 | System.Windows.Forms.AnchorStyles.Right));
					label.Text = "Modbus Address";
					label.TextAlign = ContentAlignment.MiddleCenter;
					tlpCOMM.Controls.Add(label, 0, row);

					// Read-only mirror of ADDR_DIP_SWITCH, filled by the update methods.
					TextBox addr = new TextBox();
					addr.AutoSize = true;
					addr.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom)
					 | AnchorStyles.Left)
					 | AnchorStyles.Right);
					addr.Name = "ModbusAddress";
					addr.Text = "0";
					addr.ReadOnly = true;
					tlpCOMM.Controls.Add(addr, 1, row++);

					label = new Label();
					label.AutoSize = true;
					label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
					 | System.Windows.Forms.AnchorStyles.Left)
					 | System.Windows.Forms.AnchorStyles.Right));
					label.Text = "BACnet Id";
					label.TextAlign = ContentAlignment.MiddleCenter;
					tlpCOMM.Controls.Add(label, 0, row);

					// Editable BACnet device id tied to BACNET_DEVICE_ID; the update methods show
					// a derived id here when the register holds 0xFFFFFFFF.
					TextBox BacnetId = new BackColorChangingTextBox();
					BacnetId.AutoSize = true;
					BacnetId.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
					 | System.Windows.Forms.AnchorStyles.Left)
					 | System.Windows.Forms.AnchorStyles.Right));
					BacnetId.Name = "BacnetId";
					BacnetId.Text = "0";
					BacnetId.Enter += (object s, EventArgs e) => {
						Reg BACnetIDReg = registers["BACNET_DEVICE_ID"];
						BACnetIDReg.status = RegisterStatus.Blocked;
						registers["BACNET_DEVICE_ID"] = BACnetIDReg;
					};
					// Parses the text as UInt32 and marks BACNET_DEVICE_ID Changed on every Leave;
					// invalid text stores 0. readControls does not copy this box, so in this class
					// this handler is its only path into the register.
					BacnetId.Leave += (object s, EventArgs e) => {
						Reg BACnetIDReg = registers["BACNET_DEVICE_ID"];
						BACnetIDReg.status = RegisterStatus.Changed;
						UInt32 val = 0;
						UInt32.TryParse((s as TextBox).Text, out val);
						BACnetIDReg.value = val;
						registers["BACNET_DEVICE_ID"] = BACnetIDReg;
					};
					tlpCOMM.Controls.Add(BacnetId, 1, row++);

					label = new Label();
					label.AutoSize = true;
					label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
					 | System.Windows.Forms.AnchorStyles.Left)
					 | System.Windows.Forms.AnchorStyles.Right));
					label.Text = "Protocol Type";
					label.TextAlign = ContentAlignment.MiddleCenter;
					tlpCOMM.Controls.Add(label, 0, row);

					// Read-only; filled from the protocol bits of CFG_DIP_SWITCH.
					TextBox proto = new TextBox();
					proto.AutoSize = true;
					proto.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom)
					 | AnchorStyles.Left)
					 | AnchorStyles.Right);
					proto.Name = "ProtocolType";
					proto.Text = "Unknown";
					proto.ReadOnly = true;
					tlpCOMM.Controls.Add(proto, 1, row++);
				}
			}

			// BACnet layout: identity values come from the discovered device (bacDevice) and
			// DeviceVendorName rather than from registers, and the update methods do not refresh
			// them.
			if(isBacnetModule)
			{
				label = new Label();
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				label.Text = "BACnet Information";
				label.TextAlign = ContentAlignment.MiddleCenter;
				tlpCOMM.SetColumnSpan(label, 2);
				tlpCOMM.Controls.Add(label, 0, row++);

				label = new Label();
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				label.Text = "BACnet Id";
				label.TextAlign = ContentAlignment.MiddleCenter;
				tlpCOMM.Controls.Add(label, 0, row);

				TextBox BacnetId = new TextBox();
				BacnetId.AutoSize = true;
				BacnetId.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				BacnetId.Name = "BacnetId";
				BacnetId.ReadOnly = true;
				BacnetId.Text = bacDevice.device_id.ToString();
				tlpCOMM.Controls.Add(BacnetId, 1, row++);

				//Button for changing Bacnet ID
				Button changeBacnetId = new Button();
				changeBacnetId.AutoSize = true;
				changeBacnetId.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				changeBacnetId.Name = "changeBacnetId";
				changeBacnetId.Text = "Change BACnet ID";
				// The id box itself is read-only; changing the id goes through the changeBacnetID
				// click handler instead.
				changeBacnetId.Click += changeBacnetID;
				tlpCOMM.Controls.Add(changeBacnetId, 1, row++);


				label = new Label();
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				label.Text = "Vendor ID";
				label.Name = "vendorId";
				label.TextAlign = ContentAlignment.MiddleCenter;
				tlpCOMM.Controls.Add(label, 0, row);

				TextBox deviceVendorId = new TextBox();
				deviceVendorId.AutoSize = true;
				deviceVendorId.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				deviceVendorId.Name = "deviceVendorId";
				// Fixed display text, not read from the device.
				deviceVendorId.Text = "826";
				deviceVendorId.ReadOnly = true;
				tlpCOMM.Controls.Add(deviceVendorId, 1, row++);


				label = new Label();
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				label.Text = "Vendor Name";
				label.Name = "vendorName";
				label.TextAlign = ContentAlignment.MiddleCenter;
				tlpCOMM.Controls.Add(label, 0, row);

				TextBox deviceVendorName = new TextBox();
				deviceVendorName.AutoSize = true;
				deviceVendorName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				deviceVendorName.Name = "deviceVendorName";
				deviceVendorName.Text = DeviceVendorName;
				deviceVendorName.ReadOnly = true;
				tlpCOMM.Controls.Add(deviceVendorName, 1, row++);

				label = new Label();
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				tlpCOMM.Controls.Add(label, 0, row++);
				tlpCOMM.SetColumnSpan(label, 2);
			}


			//
			// Statistics
			//
			if (!isBacnetModule)
			{
				// Statistics rows: each read-only box is named after the register key it shows,
				// which is the name the update methods pass to Find.
				label = new Label();
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				label.Text = "Statistics";
				label.TextAlign = ContentAlignment.MiddleCenter;
				tlpCOMM.Controls.Add(label, 0, row++);
				tlpCOMM.SetColumnSpan(label, 2);


				label = new Label();
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				label.Text = "Received Frames";
				label.Name = "ReceivedFrames";
				label.TextAlign = ContentAlignment.MiddleCenter;
				tlpCOMM.Controls.Add(label, 0, row);

				TextBox ReceivedFrames = new TextBox();
				ReceivedFrames.AutoSize = true;
				ReceivedFrames.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				ReceivedFrames.Name = "RECEIVED_FRAMES_COUNTER";
				ReceivedFrames.Text = "0";
				ReceivedFrames.ReadOnly = true;
				tlpCOMM.Controls.Add(ReceivedFrames, 1, row++);

				label = new Label();
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				label.Text = "Error Frames";
				label.Name = "ErrorFrames";
				label.TextAlign = ContentAlignment.MiddleCenter;
				tlpCOMM.Controls.Add(label, 0, row);

				TextBox ErrorFrames = new TextBox();
				ErrorFrames.AutoSize = true;
				ErrorFrames.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				ErrorFrames.Name = "ERROR_FRAMES_COUNTER";
				ErrorFrames.Text = "0";
				ErrorFrames.ReadOnly = true;
				tlpCOMM.Controls.Add(ErrorFrames, 1, row++);

				label = new Label();
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				label.Text = "Transmitted Frames";
				label.Name = "TransmittedFrames";
				label.TextAlign = ContentAlignment.MiddleCenter;
				tlpCOMM.Controls.Add(label, 0, row);

				TextBox TransmitterFrames = new TextBox();
				TransmitterFrames.AutoSize = true;
				TransmitterFrames.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				TransmitterFrames.Name = "TRANSMITTED_FRAME_COUNTER";
				TransmitterFrames.Text = "0";
				TransmitterFrames.ReadOnly = true;
				tlpCOMM.Controls.Add(TransmitterFrames, 1, row++);


				label = new Label();
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				tlpCOMM.Controls.Add(label, 0, row++);
				tlpCOMM.SetColumnSpan(label, 2);
			}


			//
			// Information
			//
			label = new Label();
			// The Information section is shared by both layouts; the Uptime row below is added
			// only for the register-based layout, where LIVE_TIME exists.
			label.AutoSize = true;
			label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			 | System.Windows.Forms.AnchorStyles.Left)
			 | System.Windows.Forms.AnchorStyles.Right));
			label.Text = "Information";
			label.TextAlign = ContentAlignment.MiddleCenter;
			tlpCOMM.Controls.Add(label, 0, row++);
			tlpCOMM.SetColumnSpan(label, 2);

			if (!isBacnetModule)
			{
				label = new Label();
				label.AutoSize = true;
				label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				label.Text = "Uptime";
				label.Name = "LiveTime";
				label.TextAlign = ContentAlignment.MiddleCenter;
				tlpCOMM.Controls.Add(label, 0, row);

				TextBox liveTime = new TextBox();
				liveTime.AutoSize = true;
				liveTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				 | System.Windows.Forms.AnchorStyles.Left)
				 | System.Windows.Forms.AnchorStyles.Right));
				// LIVE_TIME holds seconds; the update methods turn it into a TimeSpan for display.
				liveTime.Name = "LIVE_TIME";
				liveTime.Text = "0";
				liveTime.ReadOnly = true;
				tlpCOMM.Controls.Add(liveTime, 1, row++);
			}


			label = new Label();
			label.AutoSize = true;
			label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			 | System.Windows.Forms.AnchorStyles.Left)
			 | System.Windows.Forms.AnchorStyles.Right));
			label.Text = "Firmware Version";
			label.TextAlign = ContentAlignment.MiddleCenter;
			tlpCOMM.Controls.Add(label, 0, row);

			label = new Label();
			label.AutoSize = true;
			label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			 | System.Windows.Forms.AnchorStyles.Left)
			 | System.Windows.Forms.AnchorStyles.Right));
			// Placeholder until an update method writes the version.
			label.Text = "?.?";
			label.Name = "FirmwareVersion";
			label.TextAlign = ContentAlignment.MiddleCenter;
			tlpCOMM.Controls.Add(label, 1, row++);

			// reload settings button + label
			Button buttonReloadSettings = new Button();
			buttonReloadSettings.AutoSize = true;
			buttonReloadSettings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			 | System.Windows.Forms.AnchorStyles.Left)
			 | System.Windows.Forms.AnchorStyles.Right));
			buttonReloadSettings.Name = "reloadSettings";
			buttonReloadSettings.Text = "Reload Settings";
			// With the online switch off, the user is asked whether to write everything first. Yes
			// starts the read/write worker with READ_WRITE_ALL if it is idle, then blocks this UI
			// thread for 1500 ms before reloading; the worker's completion is not awaited. If the
			// worker is busy, or the user answers No, the handler stops after a message. With the
			// switch on, it goes straight to the reload.
			buttonReloadSettings.Click += (object s, EventArgs e) => {
				if (!onlineSwitch.Checked) {
					DialogResult answer = MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
					if(answer == System.Windows.Forms.DialogResult.Yes) {
						if(!readWriteWorker.IsBusy) {
							readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
							Thread.Sleep(1500);
						} else {
							MessageBox.Show("Another read/write operation in progress. Please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
							return;
						}
					}
					else
					{
						MessageBox.Show("Reload module action aborted.", "Abort", MessageBoxButtons.OK, MessageBoxIcon.Information);
						return;
					}
				}

				// prepare_reload runs first, storing the edited baud rate as Changed and clearing
				// the prompt; afterwards the button caption and colour are restored.
				prepare_reload();
				reloadModule();
				(s as Button).Text = "Reload Settings";
				(s as Button).ForeColor = Color.Black;
				((Label)GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0]).Text = string.Empty;
			};
			// Button in column 1, with its message label beside it in column 2, which
			// showReloadRequired fills and the reload clears.
			tlpCOMM.Controls.Add(buttonReloadSettings, 1, row);
			Label labelReloadSettingsInfo = new Label();
			labelReloadSettingsInfo.AutoSize = true;
			labelReloadSettingsInfo.Anchor = AnchorStyles.Left;
			labelReloadSettingsInfo.Name = "reloadSettingsInfoLabel";
			labelReloadSettingsInfo.Text = string.Empty;
			labelReloadSettingsInfo.ForeColor = Color.Red;
			tlpCOMM.Controls.Add(labelReloadSettingsInfo, 2, row++);
			// end

			tabCOMM.Controls.Add(tlpCOMM);

			AddControl(tabs);
		}

		/// <summary>
		/// Refreshes page 0 from whatever values the registers hold, ignoring status, so unlike
		/// updateControls it also overwrites editable boxes and combos left Blocked or Changed. It
		/// decodes the protocol for IP modules too, showing "BACnet" rather than "BACnet SLAVE" for
		/// code 3, and applies the 826128 slave base only to non-IP modules. For BACnet modules it
		/// only copies the firmware revision text.
		/// </summary>
		protected override void updateControlsPageByPage (int page)
		{
			// Raised for the whole refresh so the SelectedIndexChanged and baud-rate Leave
			// handlers ignore these programmatic changes instead of marking registers Changed or
			// flagging a reload; cleared at the end.
			silentUpdate = true;
			Control.ControlCollection controls = GetControls().Controls;

			if (!isBacnetModule)
			{
				if (page == 0) {
					if (registers ["CFG_DIP_SWITCH"].value != null) {
						// UART baudrate
						UInt16 val = (UInt16)registers ["CFG_DIP_SWITCH"].value;
						// The low three DIP bits pick a fixed rate; 0 means the rate comes from
						// BOUD_RATE, shown times ten. Example: CFG_DIP_SWITCH 0x000E gives 0x000E
						// & 7 = 6, so 9600 baud, and (0x000E >> 3) & 3 = 1, so the protocol reads
						// BACnet.
						switch (val & 0x0007) {
						case 1:
							((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = "19200 baud";
							break;
						case 2:
							((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = "4800 baud";
							break;
						case 3:
							((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = "57600 baud";
							break;
						case 4:
							((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = "76800 baud";
							break;
						case 5:
							((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = "38400 baud";
							break;
						case 6:
							((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = "9600 baud";
							break;
						case 7:
							((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = "115200 baud";
							break;
						default:
							if (registers ["BOUD_RATE"].value != null)
								((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = (((UInt16)registers ["BOUD_RATE"].value) * 10).ToString () + " baud";
							break;
						}

						//Protocol type
						isBacNetSlave = false;
						string protocol = "";
						// Bits 3–4 select the protocol; code 3 also sets isBacNetSlave, which the
						// BACnet id derivation just below reads, so this decode must come first.
						UInt16 protocolInt = (UInt16)((val >> 3) & 0x0003);
						switch (protocolInt)
						{
						case 0:
							protocol = "Modbus RTU";
							break;
						case 1:
							protocol = "BACnet";
							break;
						case 2:
							protocol = "Modbus ASCII";
							break;
						case 3:
							protocol = isIpModule ? "BACnet" : "BACnet SLAVE";
							isBacNetSlave = true;
							break;
						default:
							protocol = "Unknown";
							break;
						}
						((TextBox)controls.Find("ProtocolType", true)[0]).Text = protocol;
					}
					else if(registers ["BOUD_RATE"].value != null)
						((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = (((UInt16)registers ["BOUD_RATE"].value) * 10).ToString() + " baud";

					if (registers ["BACNET_DEVICE_ID"].value != null)
					{
						// 0xFFFFFFFF means no stored id, so one is derived from the address DIP
						// switch: with address 5 a non-IP BACnet slave shows 826133 (826128 + 5),
						// every other case 826005.
						if (((UInt32)registers ["BACNET_DEVICE_ID"].value) == 0xFFFFFFFF)
						{
							if(registers ["ADDR_DIP_SWITCH"].value != null)
							{
								if (isBacNetSlave && !isIpModule)
									((TextBox)controls.Find ("BacnetId", true) [0]).Text = (826128 + (UInt16)registers ["ADDR_DIP_SWITCH"].value).ToString();
								else
									((TextBox)controls.Find ("BacnetId", true) [0]).Text = (826000 + (UInt16)registers ["ADDR_DIP_SWITCH"].value).ToString();
							}
						}
						else
							((TextBox)controls.Find ("BacnetId", true) [0]).Text = ((UInt32)registers ["BACNET_DEVICE_ID"].value).ToString();
					}

					if (!isIpModule && registers ["ADDR_DIP_SWITCH"].value != null)
					{
						((TextBox)controls.Find ("ModbusAddress", true) [0]).Text = ((UInt16)registers ["ADDR_DIP_SWITCH"].value).ToString();
					}

					// These copies run whenever a value is present, even over a pending user edit;
					// the combo indexes reverse the offsets used when writing (stop bits minus
					// one, data bits minus seven, parity as is).
					if (registers ["BOUD_RATE"].value != null)
						((TextBox)controls.Find ("baudrate", true) [0]).Text = ((UInt16)registers ["BOUD_RATE"].value).ToString ();
					if (registers ["STOP_BITS"].value != null)
						((ComboBox)controls.Find ("stopbits", true) [0]).SelectedIndex = (((UInt16)registers ["STOP_BITS"].value) - 1);
					if (registers ["DATA_BITS"].value != null)
						((ComboBox)controls.Find ("databits", true) [0]).SelectedIndex = (((UInt16)registers ["DATA_BITS"].value) - 7);
					if (registers ["PARITY_BITS"].value != null)
						((ComboBox)controls.Find ("parity", true) [0]).SelectedIndex = ((UInt16)registers ["PARITY_BITS"].value);
					if (registers ["REPLY_DELAY"].value != null)
						((TextBox)controls.Find ("response", true) [0]).Text = ((UInt16)registers ["REPLY_DELAY"].value).ToString();
					if (registers ["MODULE_TYPE_VERSION"].value != null)
					{
						// Firmware version from the high byte, split into tens and units: byte 23
						// gives "2.3", byte 105 gives "10.5".
						int tmp = (((UInt16)registers ["MODULE_TYPE_VERSION"].value & 0xFF00) >> 8);
						((Label)controls.Find ("FirmwareVersion", true) [0]).Text =
							String.Format ("{0}.{1}", tmp / 10, tmp % 10);
					}

					if (registers ["RECEIVED_FRAMES_COUNTER"].value != null)
						((TextBox)controls.Find ("RECEIVED_FRAMES_COUNTER", true) [0]).Text = ((UInt32)registers ["RECEIVED_FRAMES_COUNTER"].value).ToString();
					if (registers ["ERROR_FRAMES_COUNTER"].value != null)
						((TextBox)controls.Find ("ERROR_FRAMES_COUNTER", true) [0]).Text = ((UInt32)registers ["ERROR_FRAMES_COUNTER"].value).ToString();
					if (registers ["TRANSMITTED_FRAME_COUNTER"].value != null)
						((TextBox)controls.Find ("TRANSMITTED_FRAME_COUNTER", true) [0]).Text = ((UInt32)registers ["TRANSMITTED_FRAME_COUNTER"].value).ToString();
					if (registers ["LIVE_TIME"].value != null)
					{
						// LIVE_TIME is in seconds: 3661 becomes a TimeSpan of 1 h 1 min 1 s before
						// CustomTimeSpan formats it.
						TimeSpan t = TimeSpan.FromSeconds((UInt32)registers ["LIVE_TIME"].value);
						((TextBox)controls.Find ("LIVE_TIME", true) [0]).Text = TimeSpanExtensions.CustomTimeSpan(t);
					}
				}
			}
			else
			{
				// BACnet page: the firmware revision property is shown as its value's string form.
				if (page == 0)
				{
					((Label)controls.Find ("FirmwareVersion", true) [0]).Text = registers["FIRMWARE-VERSION"].value.ToString();
				}
			}
			silentUpdate = false;
		}
			

		/// <summary>
		/// Status-aware refresh of page 0: editable controls are overwritten only when their
		/// register is Actual, so entries left Blocked or Changed by the focus and edit handlers
		/// keep the user's input. Protocol, BACnet id and Modbus address are handled only for
		/// non-IP modules. Read-only fields and statistics are copied whenever a value exists.
		/// </summary>
		protected override void updateControls (int pageId)
		{
			silentUpdate = true;
			Control.ControlCollection controls = GetControls().Controls;

			if (!isBacnetModule)
			{
				if (pageId == 0) {
					// CFG_DIP_STWITCH register
					if (registers ["CFG_DIP_SWITCH"].value != null) {
						// UART baudrate
						UInt16 val = (UInt16)registers ["CFG_DIP_SWITCH"].value;
						// Same baud-rate decode as the page-by-page method: the low three DIP bits
						// select a fixed rate, and 0 falls back to BOUD_RATE times ten.
						switch (val & 0x0007) {
						case 1:
							((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = "19200 baud";
							break;
						case 2:
							((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = "4800 baud";
							break;
						case 3:
							((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = "57600 baud";
							break;
						case 4:
							((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = "76800 baud";
							break;
						case 5:
							((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = "38400 baud";
							break;
						case 6:
							((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = "9600 baud";
							break;
						case 7:
							((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = "115200 baud";
							break;
						default:
							if (registers ["BOUD_RATE"].value != null)
								((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = (((UInt16)registers ["BOUD_RATE"].value) * 10).ToString () + " baud";
							break;
						}

						//Protocol type
						if (!isIpModule)
						{
							// Reset before decoding so a protocol change away from code 3 clears
							// the slave flag that the id derivation below reads.
							isBacNetSlave = false;
							string protocol = "";
							UInt16 protocolInt = (UInt16)((val >> 3) & 0x0003);
							switch (protocolInt)
							{
							case 0:
								protocol = "Modbus RTU";
								break;
							case 1:
								protocol = "BACnet";
								break;
							case 2:
								protocol = "Modbus ASCII";
								break;
							case 3:
								protocol = "BACnet SLAVE";
								isBacNetSlave = true;
								break;
							default:
								protocol = "Unknown";
								break;
							}
							((TextBox)controls.Find("ProtocolType", true)[0]).Text = protocol;
						}
					} else if (registers ["BOUD_RATE"].value != null)
						((TextBox)controls.Find ("actualBaudrate", true) [0]).Text = (((UInt16)registers ["BOUD_RATE"].value) * 10).ToString() + " baud";

					//IP_MODULE_BACNET
					if (!isIpModule)
					{
						// Requires Actual status as well as a value, so an id the user has typed,
						// and which is therefore Blocked or Changed, is not replaced.
						if (registers ["BACNET_DEVICE_ID"].value != null && registers ["BACNET_DEVICE_ID"].status == RegisterStatus.Actual)
						{
							if (((UInt32)registers ["BACNET_DEVICE_ID"].value) == 0xFFFFFFFF)
							{
								if(registers ["ADDR_DIP_SWITCH"].value != null)
								{
									// No IP test here, unlike the page-by-page method, because the
									// enclosing block already excludes IP modules.
									if (isBacNetSlave)
										((TextBox)controls.Find ("BacnetId", true) [0]).Text = (826128 + (UInt16)registers ["ADDR_DIP_SWITCH"].value).ToString();
									else
										((TextBox)controls.Find ("BacnetId", true) [0]).Text = (826000 + (UInt16)registers ["ADDR_DIP_SWITCH"].value).ToString();
								}
							}
							else
								((TextBox)controls.Find ("BacnetId", true) [0]).Text = ((UInt32)registers ["BACNET_DEVICE_ID"].value).ToString();
						}
						if (registers ["ADDR_DIP_SWITCH"].value != null)
						{
							((TextBox)controls.Find ("ModbusAddress", true) [0]).Text = ((UInt16)registers ["ADDR_DIP_SWITCH"].value).ToString();
						}
					}

					// These branches test status only, not value, so each cast needs an Actual
					// register to hold a value.
					if (registers ["BOUD_RATE"].status == RegisterStatus.Actual)
						((TextBox)controls.Find ("baudrate", true) [0]).Text = ((UInt16)registers ["BOUD_RATE"].value).ToString ();
					if(registers ["STOP_BITS"].status == RegisterStatus.Actual)
						((ComboBox)controls.Find ("stopbits", true) [0]).SelectedIndex = (((UInt16)registers ["STOP_BITS"].value) - 1);
					if (registers ["DATA_BITS"].status == RegisterStatus.Actual)
						((ComboBox)controls.Find ("databits", true) [0]).SelectedIndex = (((UInt16)registers ["DATA_BITS"].value) - 7);
					if (registers ["PARITY_BITS"].status == RegisterStatus.Actual)
						((ComboBox)controls.Find ("parity", true) [0]).SelectedIndex = ((UInt16)registers ["PARITY_BITS"].value);
					if (registers ["REPLY_DELAY"].status == RegisterStatus.Actual)
						((TextBox)controls.Find ("response", true) [0]).Text = ((UInt16)registers ["REPLY_DELAY"].value).ToString();
					if (registers ["MODULE_TYPE_VERSION"].value != null)
					{
						int tmp = (((UInt16)registers ["MODULE_TYPE_VERSION"].value & 0xFF00) >> 8);
						((Label)controls.Find ("FirmwareVersion", true) [0]).Text =
							String.Format ("{0}.{1}", tmp / 10, tmp % 10);
					}

					if (registers ["RECEIVED_FRAMES_COUNTER"].value != null)
						((TextBox)controls.Find ("RECEIVED_FRAMES_COUNTER", true) [0]).Text = ((UInt32)registers ["RECEIVED_FRAMES_COUNTER"].value).ToString();
					if (registers ["ERROR_FRAMES_COUNTER"].value != null)
						((TextBox)controls.Find ("ERROR_FRAMES_COUNTER", true) [0]).Text = ((UInt32)registers ["ERROR_FRAMES_COUNTER"].value).ToString();
					if (registers ["TRANSMITTED_FRAME_COUNTER"].value != null)
						((TextBox)controls.Find ("TRANSMITTED_FRAME_COUNTER", true) [0]).Text = ((UInt32)registers ["TRANSMITTED_FRAME_COUNTER"].value).ToString();
					if (registers ["LIVE_TIME"].value != null)
					{
						TimeSpan t = TimeSpan.FromSeconds((UInt32)registers ["LIVE_TIME"].value);
						((TextBox)controls.Find ("LIVE_TIME", true) [0]).Text = TimeSpanExtensions.CustomTimeSpan(t);
					}
				}
			}
			else
			{
				if (pageId == 0)
				{
					((Label)controls.Find ("FirmwareVersion", true) [0]).Text = registers["FIRMWARE-VERSION"].value.ToString();
				}
			}
			silentUpdate = false;
		}

		/// <summary>
		/// Copies the five RS485 editors back into their registers without touching status, for
		/// non-BACnet modules only; the BACnet id box is not included. A box that does not parse as
		/// UInt16 stores 0, e.g. an empty baud-rate box writes 0 to BOUD_RATE. A combo with no
		/// selection (index -1) stores 0 for stop bits, 6 for data bits and -1 for parity.
		/// </summary>
		protected override void readControls()
		{
			if (!isBacnetModule)
			{
				// UART configuration
				Control.ControlCollection controls = GetControls().Controls;
				// baudRate
				Reg reg = registers ["BOUD_RATE"];
				UInt16 tmpInt16 = 0;
				// TryParse leaves tmpInt16 at 0 on failure, so invalid text becomes 0 rather than
				// throwing.
				UInt16.TryParse(((TextBox)controls.Find ("baudrate", true) [0]).Text, out tmpInt16);
				reg.value = tmpInt16;
				registers ["BOUD_RATE"] = reg;
				// stopBits
				reg = registers ["STOP_BITS"];
				// Index to value mirrors the SelectedIndexChanged handlers: +1 for stop bits, +7
				// for data bits, parity as is.
				reg.value = ((ComboBox)controls.Find ("stopbits", true) [0]).SelectedIndex + 1;
				registers ["STOP_BITS"] = reg;
				// dataBits
				reg = registers ["DATA_BITS"];
				reg.value = ((ComboBox)controls.Find ("databits", true) [0]).SelectedIndex + 7;
				registers ["DATA_BITS"] = reg;
				// parity
				reg = registers ["PARITY_BITS"];
				reg.value = ((ComboBox)controls.Find ("parity", true) [0]).SelectedIndex;
				registers ["PARITY_BITS"] = reg;
				// ack
				reg = registers ["REPLY_DELAY"];
				tmpInt16 = 0;
				UInt16.TryParse (((TextBox)controls.Find ("response", true) [0]).Text, out tmpInt16);
				reg.value = tmpInt16;
				registers ["REPLY_DELAY"] = reg;
			}
		}

		/// <summary>
		/// Turns the reload button red with an exclamation-marked caption and shows the message
		/// beside it; in this class it is called only when the user-baud-rate box is left with
		/// changed text, and prepare_reload undoes it.
		/// </summary>
		private void showReloadRequired()
		{
			Control.ControlCollection controls = GetControls().Controls;
			((Button)controls.Find("reloadSettings", true)[0]).ForeColor = Color.Red;
			((Button)controls.Find("reloadSettings", true)[0]).Text = "! Reload Settings !";
			((Label)GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0]).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
		}

		/// <summary>
		/// Called by the Reload Settings handler before reloadModule. It clears the reload prompt,
		/// then for non-BACnet modules takes the baud rate from its box, marks BOUD_RATE Changed
		/// and stores it; text that does not parse is replaced by "0" and 0 is stored. Last, it
		/// sets black text on every TextBox and ComboBox directly in tlpCOMM, clearing the red set
		/// by the baud-rate Leave handler.
		/// </summary>
		public void prepare_reload() {
			((Button)GetControls().Controls.Find("reloadSettings", true)[0]).ForeColor = Color.Black;
			((Label)GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0]).Text = string.Empty;

			if (!isBacnetModule)
			{
				Reg baudRateReg = registers["BOUD_RATE"];
				baudRateReg.status = RegisterStatus.Changed;
				UInt16 br = 0;
				TextBox TboxBaudRate = (TextBox)GetControls().Controls.Find("baudrate", true)[0];
				if(!UInt16.TryParse(TboxBaudRate.Text, out br)) {
					// Setting the text fires TextChanged, so the note beside the box also changes
					// to "0 baud".
					TboxBaudRate.Text = "0";
				}
				baudRateReg.value = br;
				registers["BOUD_RATE"] = baudRateReg;
			}
			// Only direct children of tlpCOMM are visited, which is where every editor on this
			// page is placed.
			foreach (var c in ((TableLayoutPanel)GetControls().Controls.Find("tlpCOMM", true)[0]).Controls)
			{
				if (c is TextBox)
				{
					(c as TextBox).ForeColor = Color.Black;
				}
				if (c is ComboBox)
				{
					(c as ComboBox).ForeColor = Color.Black;
				}
			}
		}
	}
}
