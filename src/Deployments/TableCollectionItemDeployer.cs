/*
 * Converts each row of a table's data into a nested ComCollection and registers the outer
 * collection with the script control under the table's name.
 */
using System.Linq;
using MSScriptControl;
using VBScriptEnvironment.ComObjects.ComCollections;
using CloudStairsFramework.Domain.DocumentDeployment;

namespace VBScriptEnvironment.Deployments
{
    public class TableCollectionItemDeployer
    {
        readonly ScriptControl _scriptControl;

        public TableCollectionItemDeployer(ScriptControl scriptControl)
        {
            _scriptControl = scriptControl;
        }

        public void Deploy(TableDeploymentItemData tableItemData)
        {
            var comCollection = new ComCollection(tableItemData.TableData
                .Select(row => new ComCollection(row)));

            // Passing false adds the collection as one named object instead of merging its members
            // into the script's global namespace.
            _scriptControl.AddObject(tableItemData.TableName, comCollection, false);
        }
    }
}
