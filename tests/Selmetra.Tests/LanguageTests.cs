using Xunit;
namespace Selmetra.Tests
{
    public class PlaceholderTests { [Fact] public void Builds() { Assert.True(true); } }
}
