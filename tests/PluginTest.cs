using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GSGOCore.Tests
{
    /// <summary>The plug-in is loaded and started once per run through the host driver, as the game does.</summary>
    public abstract class PluginTest
    {
        protected PluginTest() => Host.Start();
    }
}
