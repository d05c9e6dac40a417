/*
 * Builds a tag for a BACnet/IP device by finding, through reflection, a Module subclass in the
 * running assembly whose static getId matches the type byte, then creating it with the node and
 * client. The LP id can get an extra subtype string. The node's address and id are copied onto the
 * tag, and ToString shows the module name, device id and host part of the address.
 */
using MixConfigurator.Modules;
using Module = MixConfigurator.Modules.Module;
using System;
using System.IO.BACnet;
using System.Linq;
using System.Reflection;

namespace MixConfigurator{
        public class IPModuleTag : ModuleTag{
        public string IpAddress = string.Empty;
        /** Vytvoří objekt pro pole typu ModuleTag z parametrů, skrze které jsou identifikovány jednotlivé moduly.
         * 
         *  @param  bn BacNode - BACnet uzel modulu.
         *  @param  moduleType byte - Typ modulu. 
         *  @return Nic, ale vrací objekt typu ModuleTag.
        */

            public IPModuleTag(BacNode bn, byte moduleType, BacnetClient comm, string deviceName = "", bool useGivenSubtype = false)
            {
                module = null;
                // Najde podtřídu, od níž je vytvořen objekt typu Module a přiřadí ho do objektu typu ModuleTag.
		foreach (Type type in Assembly.GetExecutingAssembly().GetTypes().Where( type => type.IsSubclassOf( typeof( Module ) ) ).ToList() ) {
                    try {
                        // A type without a public static getId makes this throw; the catch below
                        // prints the error and the loop moves on to the next type.
                        if (moduleType == (byte)type.GetMethod("getId") 
                                                  .Invoke(null, null)) {
                           if (moduleType == Devices.GetDeviceId("eldaLio-B-LP"))
                           {
                                // A subtype string is passed only when useGivenSubtype is set and
                                // the name is non-empty: CP and CP-VAV pass through, and any other
                                // name becomes the default LP name.
                                if (useGivenSubtype && deviceName != "")
                                {
                                    if (deviceName == "CP")
                                    {
                                        module = (Module)Activator.CreateInstance(type, new object[]{
                                                   bn, comm, "CP"});
                                    } 
                                    else if (deviceName == "CP-VAV")
                                    {
                                        module = (Module)Activator.CreateInstance(type, new object[]{
                                                   bn, comm, "CP-VAV"});
                                    }  
                                    else 
                                   {
                                        module = (Module)Activator.CreateInstance(type, new object[]{
                                          bn, comm, "eldaLio-B-LP"});
                                    }
                                }
                                else
                                {
                                    module = (Module)Activator.CreateInstance(type, new object[]{
                                                   bn, comm});
                                }
                            } else {
                                module = (Module)Activator.CreateInstance(type, new object[]{
                                                   bn, comm});
                            }
			    break;
                        }
                    } catch (Exception e) {
                        // A failed constructor also lands here; with no break the search goes on,
                        // and if nothing matches, module stays null and the name shows as Unknown.
                        Console.WriteLine( e.ToString() );
                    }
                }
                BacnetAddress = bn.adr;
                BacnetId = bn.device_id;
            }
        public override string ToString(){
            // Only the text before the first colon is kept, so an address shown as host:port
            // appears as just the host.
            string[] tmp = BacnetAddress.ToString().Split(':');
            return string.Format("{0} ({1}:{2})", getTypeString(), BacnetId, tmp[0]);
        }
    }
}
