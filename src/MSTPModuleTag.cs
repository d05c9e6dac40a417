/*
 * Builds a tag for an MS/TP device by matching the type byte against each Module subclass's static
 * getId, found through reflection, and creating the matched class. An FCU18 name accepts any
 * matching type, while other names skip types whose class name contains FCU18. Unlike the IP tag,
 * the search stops at the first matching type even when creation fails or is skipped.
 */
using MixConfigurator.Modules;
using Module = MixConfigurator.Modules.Module;
using System;
using System.IO.BACnet;
using System.Linq;
using System.Reflection;

namespace MixConfigurator
{
	public class MSTPModuleTag : ModuleTag
	{
		public MSTPModuleTag( BacNode bn, byte moduleType, string deviceName, BacnetClient comm, bool useGivenSubtype = false )
		{
			module = null;

            // procházení typů tříd odvozených od Module v projektu Configurator
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes().Where(type => type.IsSubclassOf(typeof(Module))).ToList())
            {
                // getId is called outside any try here, so a subclass without it throws out of the
                // constructor.
                if (moduleType == (byte)type.GetMethod("getId").Invoke(null, null) && deviceName == "FCU18")
                {
                    try
                    {
                        module = (Module)Activator.CreateInstance(type, new object[]{
                                bn, comm, false});
                        break;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                        break;
                    }
                    
                }
                else if (moduleType == (byte)type.GetMethod("getId").Invoke(null, null) && deviceName != "FCU18" 
                    && !type.Name.Contains("FCU18"))
                {
                    try
                    {
                        // pokd je trida ModuleLP nebo TP nebo CP lze si vybrat zda se ma soubor s EDE instanceovata pro vybranou tridu
                        if (moduleType == Devices.GetDeviceId("eldaLio-B-LP") && useGivenSubtype)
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
                        else if (moduleType != Devices.GetDeviceId("TP"))
                        {
                            module = (Module)Activator.CreateInstance(type, new object[]{
                                   bn, comm, false});
                        }
                        break;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                        break;
                    }
                    
                }
            }
            BacnetAddress = bn.adr;
			BacnetId = bn.device_id;
		}

		public override string ToString()
		{
			// The full address text is shown, unlike the IP tag, which keeps only the part before
			// a colon.
			return string.Format( "{0} ({1}:{2})", getTypeString(), BacnetId, BacnetAddress );
		}
	}
}
