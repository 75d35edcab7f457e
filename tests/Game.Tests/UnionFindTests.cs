using com.drarezo.utilities;
using Xunit;

namespace Game.Tests
{
    public class UnionFindTests
    {
        // The game's own disjoint sets (used to join districts) keep the summed weight at the root.
        [Fact]
        public void UnionFindJoinsSetsAndSumsWeights()
        {
            var a = new UnionFindNode(1f);
            var b = new UnionFindNode(2f);
            var c = new UnionFindNode(4f);
            Assert.True(a.Union(b));
            Assert.False(b.Union(a));
            Assert.True(c.Union(a));
            Assert.True(c.IsUnionedWith(b));
            Assert.Equal(7f, a.Find().Weight);
        }
    }
}
