using MixConfigurator.Modules;
using Module = MixConfigurator.Modules.Module;
using MixConfigurator.Communication;
using System;
using System.Linq;
using System.Reflection;

namespace MixConfigurator
{
    /// <summary>
    /// The three-argument constructor passes subType 0 and sensors 0, so it only matches classes
    /// without getSubType or whose getSubType returns 0.
    /// </summary>
    public class TcpModuleTag : ModuleTag
    {
        public int Port;
        public string IpAddress = string.Empty;

        /** Vytvoří objekt pro pole typu ModuleTag ze tří parametrů, přes které se identifikují jednotlivé moduly po síti Eth.
         * 
         *  @param  addr byte - Adresa modulu daného typu v síti EtH.
         *  @param  moduleType short - Typ modulu. 
         *  @param  tcp TCP - Objekt pro komunikaci s daným síťovým sdílením.
         *  @return Nic, ale vrací objekt typu ModuleTag.
        */
        public TcpModuleTag(byte addr, short moduleType, TCP tcp) : this(addr, moduleType, tcp, 0, 0) { /* nic nedělá - konstruktor zakládající k default nepodstatným parametrům */ }

        /** Vytvoří objekt pro pole typu ModuleTag ze pěti parametrů, přes které se identifikují jednotlivé moduly po síti Eth.
         * 
         *  @param  addr byte - Adresa modulu daného typu v síti EtH.
         *  @param  moduleType short - Typ modulu. 
         *  @param  tcp TCP - Objekt pro komunikaci s daným síťovým sdílením.
         *  @param  subType int - Subtyp, kterým se liší modul od ostatních.
         *  @param  sensors short - Určuje přes jaký je snímač (drátový, EtH,...) modul připojen.
         *  @param  useGivenSubtype bool - Definuje zda se konkrétní subtype objektu Module pro daný modul použije.
         *  @return Nic, ale vrací objekt typu ModuleTag.
        */
        public TcpModuleTag(byte addr, short moduleType, TCP tcp, int subType, short sensors, bool useGivenSubtype = false)
        {
            module = null;

            SubType = subType;
            Sensors = sensors;        

            // Najde podtřídu, od níž je vytvořen objekt typu Module a přiřadí ho do objektu typu ModuleTag
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes().Where( type => type.IsSubclassOf( typeof( Module ) ) ).ToList() )
            {
                // getId must be static and return byte; it is invoked outside the try, so a
                // failure here escapes the constructor.
                byte id = (byte)type.GetMethod("getId")
                    .Invoke(null, null);

                MethodInfo getSubtype = type.GetMethod("getSubType");

                // Classes without getSubType match any subtype. Others must return exactly
                // SubType, and the unboxing cast needs a ushort return value.
                if ((moduleType == id) && ((getSubtype == null) || ((getSubtype != null) && ((ushort)getSubtype.Invoke(null, null) == SubType))))
                {
                    try
                    {
                        // SubType reaches the constructor only for the LP id with useGivenSubtype.
                        if (moduleType == Devices.GetDeviceId("eldaLio-B-LP") && useGivenSubtype)
                        {
                            module = (Module)Activator.CreateInstance( type, new object[]{
                                addr, tcp, SubType});
                        }
                        else
                        {
                            module = (Module)Activator.CreateInstance(type, new object[]{
                                addr, tcp});
                        }
                        break;
                    }
                    catch (Exception e)
                    {
                        // A failing constructor is printed and ends the scan, so module stays
                        // null.
                        Console.WriteLine( e.ToString() );
                        break;
                    }
                }
            }

            Address = addr;
            Type = moduleType;
            // Copied from tcp after the scan, whether or not a module was found.
            IpAddress = tcp.IpAddress;
            Port = tcp.Port;
        }

        /**
         *  Převedení informačního řetězce do datového typu string ve formě: Název typu a rozšířená síťová adresa modulu(IpAdresa:Port:Adresa) v závorce.
         *  @param Nic.
         *  @return Vrací informační řetězec v datovém typu string.
         */
        public override string ToString(){
            return string.Format("{0} ({1}:{2}:{3})", getTypeString(), IpAddress, Port, Address);
        }
    }
}
