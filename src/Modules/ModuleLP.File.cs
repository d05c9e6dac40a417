using System.IO;
using System.Xml.Serialization;
using MixConfigurator.Classes;

namespace MixConfigurator.Modules
{
    public partial class ModuleLP : Module
    {
        /// <summary>
        /// A CP-VAV with its VAV page keeps its VAV configuration and settings in a VAVSeralizableParams XML file;
        /// every other variant saves its registers.
        /// </summary>
        private bool HasVavFile
        {
            // Re-evaluated on every call, so the file format follows the module state at that
            // moment. A VAV XML file loaded while this is false goes to base.LoadFromFile instead
            // of the XML reader.
            get { return tpVAV != null && !isBacnetModule && GetLpNameFromRegister() == "CP-VAV"; }
        }

        /// <summary>
        /// File.Create overwrites any existing file at path. When HasVavFile is true, only the
        /// VAVSeralizableParams built by prepareSerialization is written.
        /// </summary>
        public override void SaveToFile(string path)
        {
            if (!HasVavFile)
            {
                base.SaveToFile(path);
                return;
            }
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(typeof(VAVSeralizableParams)).Serialize(stream, prepareSerialization());
            }
        }

        public override void LoadFromFile(string path)
        {
            if (!HasVavFile)
            {
                base.LoadFromFile(path);
                return;
            }
            // The using block closes the stream even when Deserialize throws on malformed XML. In
            // that case deserializeToRegisters is never reached and no register changes.
            using (FileStream stream = File.OpenRead(path))
            {
                deserializeToRegisters((VAVSeralizableParams)new XmlSerializer(typeof(VAVSeralizableParams)).Deserialize(stream));
            }
        }
    }
}
