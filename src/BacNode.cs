using System.IO.BACnet;
namespace MixConfigurator
{
    public class BacNode
    {
        /** Adresa BACnet Node */
        public BacnetAddress adr;
        /** ID BACnet Node */
        public uint device_id;
        /** Jméno/název BACnet Node */
        public string deviceName;

        /// <summary>
        /// Only the address and id are set here; deviceName stays null until it is assigned
        /// elsewhere.
        /// </summary>
        public BacNode(BacnetAddress adr, uint device_id)
        {
            this.adr = adr;
            this.device_id = device_id;
        }

        /**
         * Funkce vrací adresu uzlu BACnet, pokud se identifikátor, který je funkci
         * předán jako parametr device_id, shoduje s identifikátorem uzlu BACnet; slouží tedy k 
         * vyhledání adresy konkrétního uzlu
         *
         * @param  device_id identifikátor uzlu
         * @return    adresa uzlu
         */
        public BacnetAddress getAdd(uint device_id)
        {
            if (this.device_id == device_id)
            {
                return adr;
            }
            // Null means the id is not this node's, so callers scanning several nodes can skip it.
            return null;
        }
    }
}
