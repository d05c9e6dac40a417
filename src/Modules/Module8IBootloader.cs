/*
 * Describes the 8I bootloader module by id, name and tag, and starts the inherited update worker
 * when built over USB.
 */
using MixConfigurator.Communication;
using System.IO.BACnet;

namespace MixConfigurator.Modules
{
	public class Module8IBootloader : BootloaderModule
	{
		public Module8IBootloader(USB usb) : base(usb)
		{
			// Only the USB constructor starts the worker, and it passes the same tag that
			// getStaticString returns.
			this.updater.RunWorkerAsync("8I");
		}

		public Module8IBootloader(BacNode node, BacnetClient comm, bool ipModule = false) : base(node, comm)
		{
		}

		public static byte getId()
		{
			return 209;
		}

		public override string getName()
		{
			return "8I Bootloader";
		}

		public static string getStaticString()
		{
			return "8I";
		}
	}
}
