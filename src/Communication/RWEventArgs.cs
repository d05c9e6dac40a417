/*
 * Event arguments holding a raw byte message, stored by reference and replaceable through the MSG
 * property.
 */
using System;

namespace MixConfigurator.Communication
{
    public class RWEventArgs : EventArgs
    {
        private byte[] msg;

        public RWEventArgs(byte[] msg)
        {
            this.msg = msg;
        }
        public byte[] MSG
        {
            get { return this.msg; }
            set { this.msg = value; }
        }

    }
}
