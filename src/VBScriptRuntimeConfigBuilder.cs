/*
 * Holds the VBScript text of a business task and converts it to and from XML with a ConfigDTO that
 * has one property. The constructor is internal, so only code in this assembly, such as the
 * factory and VBScriptRuntime.SetSettings, can create instances.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using CloudStairsFramework.Domain.Configuration;

namespace VBScriptEnvironment
{
    public class VBScriptRuntimeConfigBuilder : IConfigurationBuilder
    {
        internal VBScriptRuntimeConfigBuilder()
        {
        }

        public string VbScript { get; set; }

        public void FromXml(string configurationXml)
        {
            // Blank XML leaves VbScript unchanged instead of clearing it.
            if (string.IsNullOrWhiteSpace(configurationXml))
            {
                return;
            }

            var serializer = new XmlSerializer(typeof(ConfigDTO));
            using (var reader = new StringReader(configurationXml))
            {
                var deserializedDTO = (ConfigDTO)serializer.Deserialize(reader);
                VbScript = deserializedDTO.VbScript;
            }
        }

        public string ToXml()
        {
            var dto = new ConfigDTO()
            {
                VbScript = VbScript
            };
            var serializer = new XmlSerializer(typeof(ConfigDTO));
            // Line breaks in the script are written as character references so the script's line
            // layout survives serialization.
            var settings = new XmlWriterSettings
            {
                NewLineHandling = NewLineHandling.Entitize
            };
            using (var sw = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(sw, settings))
                {
                    serializer.Serialize(writer, dto);
                    return sw.ToString();
                }
            }
        }

        public class ConfigDTO
        {
            public string VbScript { get; set; }
        }
    }
}
