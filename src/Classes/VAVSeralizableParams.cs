using System.Collections.Generic;
using System.Xml.Serialization;

namespace MixConfigurator.Classes
{
    /// <summary>
    /// CP-VAV configuration and settings as saved to / loaded from a file (XmlSerializer).
    /// </summary>
    [XmlRoot("VAVParams")]
    public class VAVSeralizableParams
    {
        [XmlArray("configuration")]
        [XmlArrayItem("item")]
        public List<Item> configuration = new List<Item>();

        [XmlArray("settings")]
        [XmlArrayItem("item")]
        public List<Item> settings = new List<Item>();

        /// <summary>
        /// Value of the item named <paramref name="key"/> (configuration first, then settings), or null.
        /// </summary>
        public object getValueFromKey(string key)
        {
            foreach (List<Item> list in new[] { configuration, settings })
            {
                if (list == null)
                    continue;
                foreach (Item item in list)
                {
                    if (item != null && item.name == key)
                        return item.value;
                }
            }
            return null;
        }
    }
}
