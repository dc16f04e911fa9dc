/*
 * Entry point the framework uses to obtain this environment's pieces: new builders for the script
 * template and the on-premises settings, a new runtime, and the document deployment item builders,
 * of which there is only the table collection builder.
 */
using System.Collections.Generic;
using CloudStairsFramework.Domain.Configuration;
using CloudStairsFramework.Domain.Environments;
using CloudStairsFramework.Domain.Runtime;
using VBScriptEnvironment.Deployments;

namespace VBScriptEnvironment
{
    public class VBScriptFactory : IEnvironmentFactory
    {
        public IConfigurationBuilder RuntimeConfigBuilder()
        {
            return new VBScriptRuntimeConfigBuilder();
        }

        public IConfigurationBuilder OnPremisesConfigBuilder()
        {
            return new VBScriptOnPremisesConfigBuilder();
        }

        public IEnvironmentRuntime Runtime()
        {
            return new VBScriptRuntime();
        }

        public IEnumerable<INamedConfigurationBuilder> DocumentDeploymentItemConfigBuilders()
        {
            return new List<INamedConfigurationBuilder>
            { 
                new TableCollectionItemConfigBuilder()
            };
        }
    }
}
