/*
 * Checks the tolerance classes, shim sizes and shim arrows that LaserDials computes from readings
 * set straight into it, plus the live alignment arrows driven through the app. Measured writes the
 * distances and the three non-public measure points of a fresh player, so the getters run without
 * any screen.
 */
using System.Reflection;
using Xunit;

namespace LaserDialsTests
{
    // The rules behind the result, shims and alignment screens. Distances s2m 516, c2m 8, m2f 92, f2f 100
    // make the vertical angle d12 / 500 and the offset MY12 (readings at 9 and 3 o'clock zero), so the
    // feet stand at offset + 100 angle and offset + 200 angle.
    public class RulesTests
    {
        /// <summary>
        /// Example: offset 0.15 and angle -0.0012 set SY at 12 o'clock to 0.15 + 0.6 = 0.75, so d12
        /// = -0.6 and the vertical angle is -0.6 / 500 = -0.0012. MR and SR both take -90, 0 and
        /// 90.
        /// </summary>
        static LaserDials Measured(float offset, float angle, bool inch = false)
        {
            LaserDials laserDials = new App().Player.LaserDials;
            laserDials.s2m = 516f;
            laserDials.c2m = 8f;
            laserDials.m2f = 92f;
            laserDials.f2f = 100f;
            float[][] points = { new[] { 0f, -90f, 0f }, new[] { offset, 0f, offset - 500f * angle }, new[] { 0f, 90f, 0f } };
            // Measurepoints is a non-public instance field reached by reflection, and each
            // element's MY, MR, SY and SR are set by name.
            System.Array measurepoints = (System.Array)typeof(LaserDials).GetField("Measurepoints", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(laserDials);
            for (int i = 0; i < 3; i++)
            {
                object point = measurepoints.GetValue(i);
                point.GetType().GetField("MY").SetValue(point, points[i][0]);
                point.GetType().GetField("MR").SetValue(point, points[i][1]);
                point.GetType().GetField("SY").SetValue(point, points[i][2]);
                point.GetType().GetField("SR").SetValue(point, points[i][1]);
            }
            laserDials.inch = inch;
            return laserDials;
        }

        [Theory]
        [InlineData(0.09f, 0.0007f, 1, 1)]
        [InlineData(0.15f, -0.0012f, 2, -2)]
        [InlineData(-0.25f, 0.0017f, -3, 3)]
        public void ToleranceClassesAreGreenYellowRedWithTheSign(float offset, float angle, int offsetClass, int angleClass)
        {
            // Classes 1, 2 and 3 mean green, yellow and red and carry the sign: offset 0.09 is
            // green, 0.15 is yellow and -0.25 is red negative.
            LaserDials laserDials = Measured(offset, angle);
            Assert.Equal(offsetClass, laserDials.getVertOffsTol());
            Assert.Equal(angleClass, laserDials.getVertAngTol());
        }

        [Fact]
        public void NoMeasurementHasNoToleranceClass()
        {
            LaserDials laserDials = new App().Player.LaserDials;
            // With no readings set, the classes read 0.
            Assert.Equal(0, laserDials.getVertAngTol());
            Assert.Equal(0, laserDials.getHoriOffsTol());
        }

        [Theory]
        [InlineData(0.12f, false, "0.10")]
        [InlineData(0.13f, false, "0.15")]
        [InlineData(0.18f, false, "0.20")]
        [InlineData(-0.13f, false, "0.15")]
        [InlineData(0.13f, true, "5")]
        [InlineData(0.30f, true, "12")]
        public void ShimsAreRoundedToHalfTenthsOfAMmOrWholeMils(float foot, bool inch, string shim)
        {
            // With angle 0 both feet equal the offset. Mm rounds the size to 0.05 and drops the
            // sign (-0.13 → 0.15). Inch rounds to whole thousandths: 0.13 / 25.4 × 1000 = 5.1 → 5,
            // and 0.30 → 11.8 → 12.
            LaserDials laserDials = Measured(foot, 0f, inch);
            Assert.Equal(shim, laserDials.getShim1());
            Assert.Equal(shim, laserDials.getShim2());
        }

        // 1/-1: small add/remove, 2/-2: large add/remove
        [Theory]
        [InlineData(0.05f, 0f, -1, -1)]
        [InlineData(-0.05f, 0f, 1, 1)]
        [InlineData(0.15f, 0f, -2, -2)]
        [InlineData(0.05f, 0.004f, -2, -2)]
        [InlineData(-0.05f, -0.004f, 2, 2)]
        [InlineData(-0.09f, 0.0012f, -1, -2)]
        [InlineData(0.15f, -0.0006f, -2, -1)]
        public void ShimArrowsFollowTheClassesAndTheFeet(float offset, float angle, int front, int rear)
        {
            // Positive feet get remove arrows and negative feet get add arrows; with offset -0.09
            // and angle 0.0012 the feet are 0.03 and 0.15, a small and a large remove.
            LaserDials laserDials = Measured(offset, angle);
            Assert.Equal(front, laserDials.getShimArrow1());
            Assert.Equal(rear, laserDials.getShimArrow2());
        }

        [Fact]
        public void AlignmentArrowsFollowTheMotorLive()
        {
            App app = App.AtReview();
            app.ReadDials("0 0", "0 0", "0 0");
            app.Run("tap ShimsButtonPressed", "tap AdjustMotorButton", "wait 1");
            // M at m: angle m/500, offset 0.6 m, feet at 1.6 m and 2.4 m
            string[][] cases = {
                new[] { "0.1", "leftDownSmall", "rightDownSmall" },
                new[] { "0.3", "leftDownMid", "rightDownMid" },
                new[] { "-0.5", "leftUpMid", "rightUpBig" },
                new[] { "1", "leftDownMid", "rightDownBig" },
            };
            foreach (string[] c in cases)
            {
                // M at 0.3 puts the feet at 0.48 and 0.72, at -0.5 they are -0.8 and -1.2, and at
                // 1 they are 1.6 and 2.4.
                app.Run("spot M " + c[0], "wait 2");
                Shown shown = app.Show();
                Assert.True(shown.Active(c[1]), c[0] + " " + c[1]);
                Assert.True(shown.Active(c[2]), c[0] + " " + c[2]);
            }
            // A dark M detector clears the arrows that M at 1 had set.
            app.Run("spot M 9", "wait 2");
            Shown dark = app.Show();
            Assert.False(dark.Active("leftDownMid"));
            Assert.False(dark.Active("rightDownBig"));
        }
    }
}
