using System;
using System.IO.BACnet;
using MixConfigurator.Modules;
using MixConfigurator.Communication;

namespace MixConfigurator
{
    /// <summary>
    /// Common base for the Modbus, TCP and BACnet tags. Address and Type are set by the Modbus and
    /// TCP tags; BacnetAddress and BacnetId are set by the BACnet ones.
    /// </summary>
    public class ModuleTag
    {
        public byte Address; /**< Adresa modulu při ModBUS */
        public short Type; /**< Typ modulu  */
        public int SubType;
        public int Sensors;
        /** Bacnet adresa modulu*/
        public BacnetAddress BacnetAddress;
        public uint BacnetId;

        public Module module; /**< Objekt typu Module - slouží k uchování informací spjatých s daným modulem */

        /**
         *  Převedení informačního řetězce do datového typu string.
         *  @param  Nic.
         *  @return Vrací datový typ string.
         */
        public override string ToString()
        {
            return string.Format("{0}", getTypeString());
        }

        /** Vrací název typu konkrétního modulu. 
         *      
         *  @param  Nic.   
         *  @return Název modulu, nebo "Unknown", pokud modul není přiřazen.          
         */
        public string getTypeString() 
        {
            if (module != null)
            {
                return module.getName();
            }

            return "Unknown";
        }

        /** Metoda, která vrací informace o typu konkrétního modulu. 
         *      
         *  @param  Nic.   
         *  @return Zde vrací typ konkrétního modulu prostřednictvím proměnné module. Jsou to zmiňované informace
         *          ošetřující vzhled dialogového okna pro konfiguraci vybraného modulu nebo možnosti nastavení.          
         */
        public Module getModule()
        {
            // May return null when construction found no matching class.
            return module;
        }
    }
}
