using System;
using System.Linq;
using System.Reflection;
using MixConfigurator.Modules;
using Module = MixConfigurator.Modules.Module;
using MixConfigurator.Communication;

namespace MixConfigurator
{
    public class ModbusModuleTag : ModuleTag
    {
        /** Vytvoří objekt pro pole typu ModuleTag z parametrů, skrze které jsou identifikovány jednotlivé moduly.
         * 
         *  @param  addr byte - Adresa modulu daného typu v síti MODBUS. Každý typ modulu má již vyhrazenou adresu. 
         *  @param  moduleType byte - Typ modulu. 
         *  @return Nic, ale vrací objekt typu ModuleTag.
        */
        public ModbusModuleTag(byte addr, byte moduleType, Modbus mb, int subType, short sensors, bool useGivenSubtype = false)
        {
            module = null;

            SubType = subType;
            Sensors = sensors;
            
            // Najde podtřídu, od níž je vytvořen objekt typu Module a přiřadí ho do objektu typu ModuleTag.
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes().Where( type => type.IsSubclassOf( typeof( Module ) ) ).ToList() )
            {
                // getId is invoked outside the try, so a type without a static byte getId makes
                // the constructor throw.
                byte id = (byte)type.GetMethod("getId")
                    .Invoke(null, null);

                MethodInfo getSubtype = type.GetMethod("getSubType");

                // For the FCU id, the FCU18 class is chosen only when subType equals
                // ModuleFCU18.getSubtypeValue(); any other subType selects a class whose
                // getSubType differs. Other ids ignore the subtype and never call getSubType.
                if ((moduleType == id) && ((moduleType != ModuleFCU.getId()) || (subType != ModuleFCU18.getSubtypeValue() 
                    && (ushort)getSubtype.Invoke(null, null) != ModuleFCU18.getSubType()) || (subType == ModuleFCU18.getSubtypeValue() 
                    && (ushort)getSubtype.Invoke(null, null) == ModuleFCU18.getSubType())))
                {
                    try
                    {
                        if (moduleType == Devices.GetDeviceId("eldaLio-B-LP") && useGivenSubtype)
                        {
                            // SubType is passed only for the LP id with useGivenSubtype; otherwise
                            // the two-argument constructor is used.
                            module = (Module)Activator.CreateInstance(type, new object[]{addr, mb, SubType});
                        }
                        else
                        {              
                            module = (Module)Activator.CreateInstance(type, new object[]{addr, mb});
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

            // Set even when no class matched and module is null.
            Address = addr;
            Type = moduleType;
        }

        /**
         *  Převedení informačního řetězce do datového typu string ve formě: Název typu a adresa modulu v závorce.
         *  @param Nic.
         *  @return Vrací informační řetězec v datovém typu string.
         */
        public override string ToString(){
            return string.Format("{0} ({1})", getTypeString(), Address);
        }
    }
}
