/*
 * Runs one VBScript business task for each Run call, each time in a new script control.
 * SetSettings must be called first, because it loads the template script and the on-premises
 * values that Run reads. Run adds the script's Sub and Function blocks as code and wraps the
 * remaining lines in a resource template. It then registers the Events and WScript objects, the
 * document tables and the variables, calls the template's Result procedure, and returns that
 * procedure's value serialized as text. Events and echo output from the script reach callers
 * through OnEventProduced and OnDebugOutputProduced.
 */
using CloudStairsFramework.Domain.Data;
using CloudStairsFramework.Domain.Environments;
using CloudStairsFramework.Domain.Runtime;
using MSScriptControl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using CloudStairsFramework.Domain.Configuration;
using VBScriptEnvironment.ComObjects;
using VBScriptEnvironment.ComObjects.ScriptObjects.TaskEvents;
using VBScriptEnvironment.ComObjects.ScriptObjects.WScript;
using VBScriptEnvironment.Deployments;
using VBScriptEnvironment.Properties;
using VBScriptEnvironment.Scripting;

namespace VBScriptEnvironment
{
    public class VBScriptRuntime: IEnvironmentRuntime, IDebugOutputProducer, IEventProducer
    {
        private VBScriptRuntimeConfigBuilder _templateSettings = null;
        
        private VBScriptOnPremisesConfigBuilder _onPremisesSettings = null;

        /// <summary>
        /// These objects are shared by every Run call on this instance, so the constructor's
        /// subscriptions forward output from each run.
        /// </summary>
        WScriptReplacement _wscript = new WScriptReplacement();

        TaskEventAggregator _taskEvents = new TaskEventAggregator();

        public VBScriptRuntime()
        {
            _taskEvents.OnEvent += (businessEvent) =>
            {
                OnEventProduced?.Invoke(businessEvent);
            };
            // Echo values are joined with no separator, so Echo "a", 1 produces "a1"; the text is
            // built only when a subscriber is attached.
            _wscript.OnEcho += (objs) => {
                if (OnDebugOutputProduced != null)
                {
                    var str = string.Join("", objs.Select(o => o.ToString()));
                    OnDebugOutputProduced(str);
                }
            };

            _deploymentItemHandlers.Add(
                () => new TableCollectionItemConfigBuilder(),
                (itemConfig, scriptControl) =>
                    new TableCollectionItemRuntime(
                        (TableCollectionItemConfigBuilder)itemConfig,
                        new TableCollectionItemDeployer(scriptControl))
                );
        }

        /// <summary>
        /// Each key is a factory whose builder's Name identifies a deployment type, and each value
        /// builds a runtime from a loaded builder and the current script control.
        /// </summary>
        private readonly Dictionary<Func<INamedConfigurationBuilder>, Func<INamedConfigurationBuilder, ScriptControl, TableCollectionItemRuntime>> _deploymentItemHandlers =
            new Dictionary<Func<INamedConfigurationBuilder>, Func<INamedConfigurationBuilder, ScriptControl, TableCollectionItemRuntime>>();

        public void Initialize()
        {
            //nothing to do
        }

        /// <summary>
        /// The body is empty, so the text lambdas passed in are never evaluated.
        /// </summary>
        void Log(Func<string> text)
        {
        }

        public string Run(
            string inputDocument,
            IDictionary<string, IEnumerable<string>> deploymentConfigs = null,
            IDictionary<string, object> inputVariables = null,
            IDictionary<string, object> inputInitVariables = null)
        {
            var scriptControl = new ScriptControl();

            var businessTaskScript = _templateSettings.VbScript;

            scriptControl.Language = "vbscript";
            scriptControl.AllowUI = false;
            // A timeout of -1 lets the script run with no time limit.
            scriptControl.Timeout = -1;

            SubroutineExtractor subroutineExtractor = new SubroutineExtractor();
            // The initial value of businessTaskScript is replaced here by the script without its
            // Sub and Function blocks; each block is added as its own top-level code, while the
            // remaining lines go into the template.
            var functionScripts = subroutineExtractor.ExtractFunctions(_templateSettings.VbScript, out businessTaskScript);
Log(()=>"functionScripts");
            foreach (var functionScript in functionScripts)
            {
                    Log(() => "'" + functionScript + "'");
                scriptControl.AddCode(functionScript);
            }

            // The remaining lines replace the template's %BODY% marker, and the template must
            // define the Result procedure that Run calls below.
            var businessTaskVBScript = Resources.BusinessTaskLogicTemplate.Replace("%BODY%", businessTaskScript);
Log(()=> "businessTaskVBScript: '"+ businessTaskVBScript + "'");
            object result;
            scriptControl.AddCode(businessTaskVBScript);

            DeployStandardScriptObjects(scriptControl);
            DeployInputDocument(inputDocument, deploymentConfigs, scriptControl);
            DeployInputVariables(inputVariables, scriptControl);
            // On-premises values go in through the same path as the input variables; null settings
            // or null Data add nothing.
            DeployInputVariables(_onPremisesSettings?.Data, scriptControl);
            Log(()=> "businessTaskVBScript: '" + businessTaskVBScript + "'");
            result = scriptControl.Run("Result", new object[] { });
Log(()=>"Done");
            return SerializeOutput(result);
        }

        [field: NonSerialized]
        public event Action<string> OnDebugOutputProduced;
        
        /// <summary>
        /// Each call replaces both builders with new ones, and blank XML leaves the matching
        /// builder at its defaults.
        /// </summary>
        public void SetSettings(string templateSettings, string onPremisesSettings)
        {
            _templateSettings = new VBScriptRuntimeConfigBuilder();
            _onPremisesSettings = new VBScriptOnPremisesConfigBuilder();

            if (!string.IsNullOrWhiteSpace(templateSettings))
            {
                _templateSettings.FromXml(templateSettings);
            }

            if (!string.IsNullOrWhiteSpace(onPremisesSettings))
            {
                _onPremisesSettings.FromXml(onPremisesSettings);
            }
        }
        
        /// <summary>
        /// Writes the value with NetDataContractSerializer, which records .NET type names, then
        /// rewinds the stream and reads it back as text.
        /// </summary>
        private static string SerializeOutput(object res)
        {
            var ser = new NetDataContractSerializer();
            using (MemoryStream stream = new MemoryStream())
            {
                ser.WriteObject(stream, res);
                stream.Seek(0, SeekOrigin.Begin);
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        [field: NonSerialized]
        public event Action<BusinessEvent> OnEventProduced;
        
        private void DeployStandardScriptObjects(ScriptControl scriptControl)
        {
            scriptControl.AddObject("Events", _taskEvents, false);
            scriptControl.AddObject("WScript", _wscript, false);
        }

        private static void DeployInputVariables(IDictionary<string, object> inputVariables, ScriptControl scriptControl)
        {
            if (inputVariables != null)
            {
                foreach (var inputVariable in inputVariables)
                {
                    object value = inputVariable.Value;
                    // Strings are passed wrapped in ComStringWrapper, and every other value,
                    // including null, goes to AddObject as it is.
                    if (value is string)
                    {
                        value = new ComStringWrapper((string)value);
                    }
                    scriptControl.AddObject(inputVariable.Key, value, false);
                }
            }
        }
        private void DeployInputDocument(string inputDocument, IDictionary<string, IEnumerable<string>> deploymentConfigs, ScriptControl scriptControl)
        {
            if (deploymentConfigs != null)
            {
                foreach (var deployment in deploymentConfigs)
                {
                    // Each handler's key is invoked to read its builder's Name; when none matches,
                    // FirstOrDefault returns the default pair, whose null Key raises the
                    // exception.
                    var itemHandlerTuple = _deploymentItemHandlers.Where(pair => pair.Key().Name == deployment.Key).FirstOrDefault();
                    if (itemHandlerTuple.Key == null)
                    {
                        throw new ApplicationException($"Unsupported deployment type: {deployment.Key}");
                    }

                    // Every configuration string gets its own builder and runtime, so
                    // {"TableCollection": [xml1, xml2]} registers two tables from the same
                    // document.
                    foreach (var deploymentItemConfig in deployment.Value)
                    {
                        var deploymentItemConfigBuilder = itemHandlerTuple.Key();
                        deploymentItemConfigBuilder.FromXml(deploymentItemConfig);
                        var itemDeployer = itemHandlerTuple.Value(deploymentItemConfigBuilder, scriptControl);
                        itemDeployer.Deploy(inputDocument);
                    }
                }
            }
        }
    }
}
