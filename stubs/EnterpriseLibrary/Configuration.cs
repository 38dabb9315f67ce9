// Stand-in for Enterprise Library's configuration source (Microsoft.Practices.EnterpriseLibrary.Common),
// which NuGet does not serve. It carries only what DRAVEZA and DIBCOM call: the log settings come
// from the running program's own config through System.Diagnostics.Trace, so the source holds none.
namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public interface IConfigurationSource
    {
    }

    public static class ConfigurationSourceFactory
    {
        public static IConfigurationSource Create()
        {
            return new SystemConfigurationSource();
        }

        private class SystemConfigurationSource : IConfigurationSource
        {
        }
    }
}
