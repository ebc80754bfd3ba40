using CalMAN_Workflow;
using Xunit;

namespace CalTests
{
    public class Cal003ChartTests
    {
        [Fact]
        public void BlackBodyLocusPassesThroughKnownTemperatures()
        {
            double x, y;
            StaticBlackBody.Planckian_xy(6500, out x, out y);
            Assert.Equal(0.3135, x, 3);
            Assert.Equal(0.3237, y, 3);
            StaticBlackBody.Planckian_xy(2000, out x, out y);
            Assert.Equal(0.5269, x, 3);
            Assert.Equal(0.4133, y, 3);

            // u'v' of the first point (1667 K) follows from its xy.
            StaticBlackBody.Planckian_xy(1667, out x, out y);
            double d = -2 * x + 12 * y + 3;
            Assert.Equal(4 * x / d, StaticBlackBody.BlackBodyData_uv[0].X, 4);
            Assert.Equal(9 * y / d, StaticBlackBody.BlackBodyData_uv[0].Y, 4);
        }
    }
}
