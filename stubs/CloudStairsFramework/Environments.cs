// Stand-in for the host framework's environment contracts (the framework itself can't be had here).
using System.Collections.Generic;
using CloudStairsFramework.Domain.Configuration;
using CloudStairsFramework.Domain.Runtime;

namespace CloudStairsFramework.Domain.Environments
{
    public interface IEnvironmentFactory
    {
        IConfigurationBuilder RuntimeConfigBuilder();

        IConfigurationBuilder OnPremisesConfigBuilder();

        IEnvironmentRuntime Runtime();

        IEnumerable<INamedConfigurationBuilder> DocumentDeploymentItemConfigBuilders();
    }
}
