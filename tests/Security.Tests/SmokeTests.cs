using Xunit;

namespace Security.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void ContractVersionIsReadable()
        {
            Assert.NotNull(typeof(IRFSContracts.IRFSContract).Assembly.GetName().Version);
        }
    }
}
