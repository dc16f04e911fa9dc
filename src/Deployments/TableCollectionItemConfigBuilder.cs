/*
 * Configures a table-shaped deployment item by delegating every property and both XML conversions
 * to one inner TableDeploymentItemConfigBuilder, which owns all the state. ToConfigBuilder exposes
 * that same inner instance, so whatever was set or loaded through this wrapper is what the
 * deployment later reads.
 */
using System.Collections.Generic;
using CloudStairsFramework.Domain.Configuration;
using CloudStairsFramework.Domain.DocumentDeployment.Table;

namespace VBScriptEnvironment.Deployments
{
    public class TableCollectionItemConfigBuilder : INamedConfigurationBuilder
    {
        readonly TableDeploymentItemConfigBuilder _tableDeploymentItemConfigBuilder =
            new TableDeploymentItemConfigBuilder();
        
        public void FromXml(string configurationXml)
        {
            _tableDeploymentItemConfigBuilder.FromXml(configurationXml);
        }

        public string ToXml()
        {
            return _tableDeploymentItemConfigBuilder.ToXml();
        }

        internal TableDeploymentItemConfigBuilder ToConfigBuilder()
        {
            return _tableDeploymentItemConfigBuilder;
        }


        /// <summary>
        /// VBScriptRuntime matches this name against the keys of the deployment configuration, so
        /// callers must send "TableCollection" to reach this builder.
        /// </summary>
        public string Name => "TableCollection";

        public string Description => "Provides access to a document data as a table looking collection(a list of lists of values)";
        public string TableName {
            get => _tableDeploymentItemConfigBuilder.TableName;
            set => _tableDeploymentItemConfigBuilder.TableName = value;
        }

        public string RowXPath {
            get => _tableDeploymentItemConfigBuilder.RowXPath;
            set => _tableDeploymentItemConfigBuilder.RowXPath = value;
        }

        public List<string> ColumnXPaths => _tableDeploymentItemConfigBuilder.ColumnXPaths;
    }
}
