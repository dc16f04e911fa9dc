/*
 * Applies one table configuration to an XML document: it builds the table data from the document
 * with the configured builder, then hands that data to the deployer for registration.
 */
using CloudStairsFramework.Domain.DocumentDeployment;
using CloudStairsFramework.Domain.DocumentDeployment.Table;

namespace VBScriptEnvironment.Deployments
{
    class TableCollectionItemRuntime
    {
        readonly TableCollectionItemConfigBuilder _tableItemConfig;

        readonly TableCollectionItemDeployer _deployer;

        internal TableCollectionItemRuntime(TableCollectionItemConfigBuilder tableItemConfig,
            TableCollectionItemDeployer deployer)
        {
            _tableItemConfig = tableItemConfig;
            _deployer = deployer;
        }
        
        public void Deploy(string xmlDocumentAsString)
        {
            // FromXml must already have loaded the configuration, since the table name and XPaths
            // come from the wrapped builder.
            TableDeploymentItemData tableItemData = new TableDeploymentItemBuilder(_tableItemConfig.ToConfigBuilder()).ToDeploymentItemData(xmlDocumentAsString);

            _deployer.Deploy(tableItemData);
        }
    }
}
