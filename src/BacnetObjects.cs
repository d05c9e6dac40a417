/*
 * Builds a name-keyed table of Reg entries for a module with the given input and output counts.
 * Each entry pairs a BACnet object id and property with access and size settings. Three fixed
 * entries come first, then one block of keys per channel of each kind, numbered from 1, with
 * object instances derived from the channel number. Callers look entries up by exact key text, so
 * the spelling of each key, dashes included, matters.
 */
using MixConfigurator.Modules;
using System.Collections.Generic;
using System.IO.BACnet;
using static MixConfigurator.Modules.Module;

namespace MixConfigurator
{
    class BacnetObjects
    {
        /// <summary>
        /// Filled by GetBacnetObjects and never cleared, so a second call on the same instance
        /// reaches Dictionary.Add with keys already present and throws; use a fresh instance per
        /// table.
        /// </summary>
        private Dictionary<string, Reg> bacnetObjects = new Dictionary<string, Reg>(); /** Slovník objektů (skupin registrů); klíčem je název objektu, hodnotou je objekt */

        /// <summary>
        /// With all counts left at zero the result holds only the three fixed entries; any count
        /// below 1 skips its loop.
        /// </summary>
        public Dictionary<string, Reg> GetBacnetObjects(int numberOfUI = 0, int numberOfAO = 0,
            int numberOfDO = 0, int numberOfTO = 0, int numberOfDI = 0, bool is4I4O = false)
        {
                       
            bacnetObjects.Add( "UP-TIME", new Reg( 4, new BacnetObjectId( BacnetObjectTypes.OBJECT_ANALOG_VALUE, 0 ),
                BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16 ) );

            bacnetObjects.Add( "WATCHDOG-DO", new Reg( 1, new BacnetObjectId( BacnetObjectTypes.OBJECT_ANALOG_VALUE, 1 ),
                BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16 ) );

            // Same object instance 1 as the entry above; only the key and the first Reg argument
            // differ, so both names reach one BACnet object.
            bacnetObjects.Add( "WATCHDOG-AO", new Reg( 3, new BacnetObjectId( BacnetObjectTypes.OBJECT_ANALOG_VALUE, 1 ),
                BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16 ) );

            // Channel keys start at 1 while instances are derived by offset: for DI3 the binary
            // input is instance 2 and its counter analog value is instance 4, which keeps counters
            // clear of the fixed analog values 0 and 1.
            for ( int i = 1; i <= numberOfDI; i++ )
            {
                bacnetObjects.Add( $"DI{i}", new Reg( 0, new BacnetObjectId( BacnetObjectTypes.OBJECT_BINARY_INPUT, (uint)i - 1 ),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16 ) );

                bacnetObjects.Add( $"DI{i}_COUNTER", new Reg( 0, new BacnetObjectId( BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)i + 1 ),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16 ) );

                // Extra per-input entries, keyed with a dash after DI, are added only when is4I4O
                // is set; for input 1 they use multi-state value 27, analog value 26 and binary
                // values 8 and 12.
                if ( is4I4O )
                {
                    bacnetObjects.Add( $"DI-{i}_INPUT_MODE", new Reg( 0, new BacnetObjectId( BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)i + 26 ),
                        BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16 ) );

                    bacnetObjects.Add( $"DI-{i}_MODE_TIME", new Reg( 0, new BacnetObjectId( BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)i + 25 ),
                        BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16 ) );

                    bacnetObjects.Add( $"DI-{i}_COMMAND", new Reg( 0, new BacnetObjectId( BacnetObjectTypes.OBJECT_BINARY_VALUE, (uint)i + 7 ),
                        BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16 ) );

                    bacnetObjects.Add( $"DI-{i}_BLOCK_INPUT", new Reg( 0, new BacnetObjectId( BacnetObjectTypes.OBJECT_BINARY_VALUE, (uint)i + 11 ),
                      BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16 ) );
                }
            }

            for ( int i = 1; i <= numberOfDO; i++ )
            {
                bacnetObjects.Add( $"DO{i}", new Reg( 1, new BacnetObjectId( BacnetObjectTypes.OBJECT_BINARY_OUTPUT, (uint)i - 1 ),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16 ) );

                // Same binary output as the DOi entry, but read through its relinquish default
                // rather than its present value.
                bacnetObjects.Add( $"DO{i}_DEFAULT", new Reg( 1, new BacnetObjectId( BacnetObjectTypes.OBJECT_BINARY_OUTPUT, (uint)i - 1 ),
                    BacnetPropertyIds.PROP_RELINQUISH_DEFAULT, RegisterType.RW, RegisterSize.u16 ) );
            }

            for ( int i = 1; i <= numberOfUI; i++ )
            {
                bacnetObjects.Add( $"UI{i}", new Reg( 2, new BacnetObjectId( BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)i - 1 ),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16 ) );

                // Units and present value share one analog input; only the property id differs.
                bacnetObjects.Add( $"UI{i}_UNITS", new Reg( 2, new BacnetObjectId( BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)i - 1 ),
                    BacnetPropertyIds.PROP_UNITS, RegisterType.RO, RegisterSize.u16 ) );

                // The offsets map UI1 to analog value 14, binary value 0, and multi-state values 1
                // and 9.
                bacnetObjects.Add( $"UI{i}_FILTER_CFG", new Reg( 2, new BacnetObjectId( BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)i + 13 ),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16 ) );

                bacnetObjects.Add( $"UI{i}_DRY_CONTACT", new Reg( 2, new BacnetObjectId( BacnetObjectTypes.OBJECT_BINARY_VALUE, (uint)i - 1 ),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16 ) );

                bacnetObjects.Add( $"UI{i}_TEMP_CFG", new Reg( 2, new BacnetObjectId( BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)i ),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16 ) );

                bacnetObjects.Add( $"UI{i}_RESOLUTION", new Reg( 2, new BacnetObjectId( BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)i + 8 ),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16 ) );
            }

            for ( int i = 1; i <= numberOfAO; i++ )
            {
                bacnetObjects.Add( $"AO{i}_VALUE", new Reg( 3, new BacnetObjectId( BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)i - 1 ),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16 ) );

                bacnetObjects.Add( $"AO{i}_VALUE_ONPOWERUP", new Reg( 3, new BacnetObjectId( BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)i - 1 ),
                   BacnetPropertyIds.PROP_RELINQUISH_DEFAULT, RegisterType.RW, RegisterSize.u16 ) );

                // Multi-state value i+16 is the same instance the TO loop uses for its
                // configuration entry; both can sit in one table because their keys differ.
                bacnetObjects.Add( $"AO{i}_CFG", new Reg( 3, new BacnetObjectId( BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)i + 16 ),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16 ) );
            }

            // TO channels reuse binary and analog output instances from 0, the same ones the DO
            // and AO loops use, so the counts passed in decide which keys point at them.
            for ( int i = 1; i <= numberOfTO; i++ )
            {
                bacnetObjects.Add( $"TO-{i}", new Reg( 4, new BacnetObjectId( BacnetObjectTypes.OBJECT_BINARY_OUTPUT, (uint)i - 1 ),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16 ) );

                bacnetObjects.Add( $"TO-{i}_PWM_VALUE", new Reg( 4, new BacnetObjectId( BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)i - 1 ),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16 ) );

                bacnetObjects.Add( $"TO-{i}_CONFIGURATION", new Reg( 4, new BacnetObjectId( BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)i + 16 ),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16 ) );

                bacnetObjects.Add( $"TO-{i}_HAND_STATUS", new Reg( 4, new BacnetObjectId( BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)i + 22 ),
                    BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16 ) );
            }

            // Returns the field itself, not a copy, so later changes made by the caller show in
            // this instance.
            return bacnetObjects;
        }
    }
}
