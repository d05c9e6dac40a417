using System.Xml.Serialization;

namespace MixConfigurator.Classes
{
    /// <summary>
    /// One named value (bool, int, float or null) of VAVSeralizableParams.
    /// </summary>
    public class Item
    {
        [XmlAttribute]
        public string name;

        [XmlElement(IsNullable = true)]
        public object value;
    }
}
