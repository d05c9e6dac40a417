/*
 * Bundles one BacnetClient with the collections gathered for it: a list of address and device-id
 * pairs, and two byte sets that ignore repeated values; the constructor starts all three empty.
 */
using System.Collections.Generic;
using System.IO.BACnet;

namespace MixConfigurator
{
    public class BacnetDeviceLine
    {
        public BacnetClient Line;
        public List<KeyValuePair<BacnetAddress, uint>> Devices;
        public HashSet<byte> mstp_sources_seen;
        public HashSet<byte> mstp_pfm_destinations_seen;

        public BacnetDeviceLine(BacnetClient comm)
        {
            Line = comm;
            Devices = new List<KeyValuePair<BacnetAddress, uint>>();
            mstp_sources_seen = new HashSet<byte>();
            mstp_pfm_destinations_seen = new HashSet<byte>();
        }
    }
}
