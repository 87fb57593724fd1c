using Xunit;

namespace zallaLia.Tests.Core
{
    /// <summary>
    /// Tests that set up the static Mvx container and the file store's root run one at a time.
    /// </summary>
    [CollectionDefinition("Mvx", DisableParallelization = true)]
    public class MvxCollection
    {
    }
}
