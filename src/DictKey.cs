using System;

namespace MixConfigurator
{
    /// <summary>
    /// Key of a firmware in the firmware dictionaries: the module name and the hardware version the firmware requires.
    /// </summary>
    public class DictKey
    {
        public string name;
        public Version reqFv;

        public override bool Equals(object obj)
        {
            DictKey other = obj as DictKey;
            return other != null && name == other.name && Equals(reqFv, other.reqFv);
        }

        public override int GetHashCode()
        {
            return (name ?? "").GetHashCode() ^ (reqFv == null ? 0 : reqFv.GetHashCode());
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", name, reqFv);
        }
    }
}
