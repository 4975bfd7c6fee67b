using Xunit;

namespace wvSuite.Tests
{
    /// <summary>Tests that use the stand-in database run one at a time.</summary>
    [CollectionDefinition("db", DisableParallelization = true)]
    public class DbCollection { }
}
