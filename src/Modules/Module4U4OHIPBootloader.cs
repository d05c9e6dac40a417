 /*
  * Bootloader module for the 4U4O-H-IP device; the USB constructor starts the inherited updater at
  * once, while the BACnet constructor only runs the base setup.
  */
 using MixConfigurator.Communication;
 using MixConfigurator.Controls;
 using System.IO.BACnet;
 
 namespace MixConfigurator.Modules
 {
     public class Module4U4OHIPBootloader : BootloaderModule
     {        
         public Module4U4OHIPBootloader(USB usb)
             : base(usb)
         {
             // The argument is the same literal that getStaticString returns, so the two should be
             // kept matching.
             updater.RunWorkerAsync("4U4O-H-IP");
         }
 
         /// <summary>
         /// No update is started here, unlike the USB path.
         /// </summary>
         public Module4U4OHIPBootloader(BacNode node, BacnetClient comm)
             : base(node, comm)
         {
         }
         public static byte getId()
         {
             return 223;
         }
 
         public override string getName()
         {
             return "4U4O-H-IP Bootloader";
         }
 
         public static string getStaticString()
         {
             return "4U4O-H-IP";
         }
     }
 }
