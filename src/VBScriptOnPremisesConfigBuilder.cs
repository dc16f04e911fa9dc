/*
 * Stores named settings as typed values and converts them to and from XML with a VBScriptConfig
 * root holding a list of entries, each with a name, a string value and a type name. FromXml adds
 * entries to Data, and ToXml writes every Data entry back out. VBScriptRuntime later exposes each
 * entry to the script as a named object.
 */
using CloudStairsFramework.Domain.Configuration;
using CloudStairsFramework.Domain.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace VBScriptEnvironment
{
    public class VBScriptOnPremisesConfigBuilder: IConfigurationBuilder
    {
        [XmlRoot(ElementName = "VBScriptConfig")]
        public class ConfigDTO
        {
            public List<ConfigEntry> ConfigList { get; set; } = new List<ConfigEntry>();

            public class ConfigEntry
            {
                public string Name { get; set; }
                public SensitiveString ValueAsString { get; set; }
                public string ValueType { get; set; }
            }
        }

        public Dictionary<string, object> Data { get; } = new Dictionary<string, object>();

        public void FromXml(string configurationXml)
        {
            if (string.IsNullOrEmpty(configurationXml))
            {
                return;
            }

            var serializer = new XmlSerializer(typeof(ConfigDTO));
            using (var reader = new StringReader(configurationXml))
            {
                var deserializedDTO = (ConfigDTO)serializer.Deserialize(reader);

                foreach (var dataItem in deserializedDTO.ConfigList)
                {
                    object val = null;
                    // An empty type name gives null; otherwise the text is converted to the named
                    // type, so "8080" with "System.Int32" becomes the integer 8080.
                    if (!string.IsNullOrEmpty(dataItem.ValueType))
                    {
                        var dataType = Type.GetType(dataItem.ValueType);
                        val = Convert.ChangeType(dataItem.ValueAsString.ToString(), dataType);
                    }
                    // Existing entries are not cleared, and a repeated name keeps the last value
                    // read.
                    this.Data[dataItem.Name] = val;
                }
            }
        }

        public string ToXml()
        {
            var dto = new ConfigDTO();
            var serializer = new XmlSerializer(typeof(ConfigDTO));

            foreach (var dataItem in Data)
            {
                // Null is written as an empty string, so it reads back as "" of type System.String
                // rather than as null.
                var val = dataItem.Value ?? "";
                // Only primitives and strings are accepted, because FromXml rebuilds each value
                // from its type name and text alone.
                if (!val.GetType().IsPrimitive && val as string == null)
                {
                    throw new ApplicationException("Nonprimitive types are not supported");
                }

                var configEntry = new ConfigDTO.ConfigEntry()
                {
                    Name = dataItem.Key,
                    ValueAsString = (SensitiveString)val.ToString(),
                    ValueType = val.GetType().FullName
                };
                dto.ConfigList.Add(configEntry);
            }

            // Newlines inside values are written as character references so they survive a round
            // trip.
            var settings = new XmlWriterSettings
            {
                NewLineHandling = NewLineHandling.Entitize
            };

            using (var writer = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(writer, settings))
                {
                    serializer.Serialize(xmlWriter, dto);
                    return writer.ToString();
                }
            }
        }
    }
}
