// Stand-in for the host framework's table deployment (the framework itself can't be had here): a
// config of XPaths and the builder that extracts the table they select from an XML document.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using CloudStairsFramework.Domain.Configuration;

namespace CloudStairsFramework.Domain.DocumentDeployment
{
    public class TableDeploymentItemData
    {
        public string TableName { get; set; }

        public List<List<string>> TableData { get; set; }
    }
}

namespace CloudStairsFramework.Domain.DocumentDeployment.Table
{
    public class TableDeploymentItemConfigBuilder : IConfigurationBuilder
    {
        public string TableName { get; set; }

        public string RowXPath { get; set; }

        public List<string> ColumnXPaths { get; } = new List<string>();

        public void FromXml(string configurationXml)
        {
            var serializer = new XmlSerializer(typeof(TableDeploymentItemConfigBuilder));
            using (var reader = new StringReader(configurationXml))
            {
                var read = (TableDeploymentItemConfigBuilder)serializer.Deserialize(reader);
                TableName = read.TableName;
                RowXPath = read.RowXPath;
                ColumnXPaths.Clear();
                ColumnXPaths.AddRange(read.ColumnXPaths);
            }
        }

        public string ToXml()
        {
            var serializer = new XmlSerializer(typeof(TableDeploymentItemConfigBuilder));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }
    }

    public class TableDeploymentItemBuilder
    {
        readonly TableDeploymentItemConfigBuilder _config;

        public TableDeploymentItemBuilder(TableDeploymentItemConfigBuilder config)
        {
            _config = config;
        }

        /// <summary>
        /// Rows are the nodes that RowXPath selects; a row's values are the inner text of the node
        /// each ColumnXPath selects under it, or null where it selects none.
        /// </summary>
        public TableDeploymentItemData ToDeploymentItemData(string xmlDocument)
        {
            var document = new XmlDocument();
            document.LoadXml(xmlDocument);
            return new TableDeploymentItemData
            {
                TableName = _config.TableName,
                TableData = document.SelectNodes(_config.RowXPath).Cast<XmlNode>()
                    .Select(row => _config.ColumnXPaths
                        .Select(column => row.SelectSingleNode(column)?.InnerText).ToList())
                    .ToList()
            };
        }
    }
}
