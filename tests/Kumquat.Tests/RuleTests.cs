using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kumquat.Tests
{
    public class RuleTests
    {
        [Fact]
        public void BoxesThatOnlyTouchDoNotIntersect()
        {
            var a = new BoundingBox2(Vector2.Zero, Vector2.One);
            Assert.False(a.intersects(a.Translate(new Vector2(1, 0))));
            Assert.False(a.intersects(a.Translate(new Vector2(0, -1))));
            Assert.True(a.intersects(a.Translate(new Vector2(0.99f, 0.5f))));
        }
    }
}
