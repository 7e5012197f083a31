using Xunit;

namespace CompanionInput.Tests
{
    public class BuildTests
    {
        [Fact]
        public void AppAssemblyLoads()
        {
            Assert.NotNull(typeof(VeldaTro.Britenix.Portable.Library.DataConstants).Assembly);
        }
    }
}
