// Stand-in for the host framework's configuration contracts (the framework itself can't be had here).
namespace CloudStairsFramework.Domain.Configuration
{
    public interface IConfigurationBuilder
    {
        void FromXml(string configurationXml);

        string ToXml();
    }

    public interface INamedConfigurationBuilder : IConfigurationBuilder
    {
        string Name { get; }

        string Description { get; }
    }
}
