// Stand-in for the host framework's runtime contracts and its business event (the framework itself
// can't be had here).
using System;
using System.Collections.Generic;

namespace CloudStairsFramework.Domain.Runtime
{
    public interface IEnvironmentRuntime
    {
        void Initialize();

        void SetSettings(string templateSettings, string onPremisesSettings);

        string Run(
            string inputDocument,
            IDictionary<string, IEnumerable<string>> deploymentConfigs = null,
            IDictionary<string, object> inputVariables = null,
            IDictionary<string, object> inputInitVariables = null);
    }

    public interface IDebugOutputProducer
    {
        event Action<string> OnDebugOutputProduced;
    }

    public interface IEventProducer
    {
        event Action<BusinessEvent> OnEventProduced;
    }

    public class BusinessEvent
    {
        public BusinessEvent(string name, string[] data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }

        public string[] Data { get; }
    }
}
