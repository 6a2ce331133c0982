/*
 * Walks the dial-reading, result, shims, alignment and soft-foot screens with AtReview's
 * distances, and checks the shown values against the formulas in the class comment. Spots move
 * with `spot` and the shaft with `rotate`, each followed by a wait so the sensor loop sees them
 * before a sample or a `show`. A TakeSample followed by its wait moves one clock position on. Some
 * tests turn on inclinometers in settings, which ties the sample buttons, alignment and soft foot
 * to the rotate angle. Most tests end by checking the way back to Review.
 */
using System.Linq;
using Xunit;

namespace LaserDialsTests
{
    // s2m 500, c2m 200, m2f 300, f2f 400 mm. With the readings at -90, 0 and 90 degrees, d = MY - SY:
    // vertical angle (-d9 + 2 d12 - d3) / (2 (s2m - 16)), offset -angle (c2m - 8) + (-MY9 + 2 MY12 - MY3) / 2;
    // horizontal angle (d3 - d9) / (2 (s2m - 16)), offset -angle (c2m - 8) + (MY3 - MY9) / 2;
    // feet at offset + angle * (c2m + m2f) and offset + angle * (c2m + m2f + f2f).
    public class MeasuringTests
    {
        [Fact]
        public void DialReadingsGiveTheResultInMmAndInch()
        {
            App app = App.AtReview();
            Assert.Contains("screen: Dials9oclock", app.Run("tap StartDialReadingButtonOnClick", "wait 4"));
            // Without inclinometers, the 9 o'clock sample button is offered at once.
            Assert.True(app.Show().Active("SampleButton9"));
            app.Run("spot M 0.2", "spot S -0.1", "wait 2", "tap TakeSample");
            // The spinner shows while the sample is taken, and the next clock screen follows
            // within wait 4.
            Assert.True(app.Show().Active("activitySpinner"));
            Assert.Contains("screen: Dials12oclock", app.Run("wait 4"));
            app.Run("spot M 0.4", "spot S 0.1", "wait 4");
            Assert.True(app.Show().Active("SampleButton12"));
            app.Run("tap TakeSample");
            Assert.Contains("screen: Dials3oclock", app.Run("wait 4"));
            app.Run("spot M 0.3", "spot S 0.3", "wait 4", "tap TakeSample");
            Assert.Contains("screen: Result", app.Run("wait 4"));

            // vertical angle 0.3/968 = 0.00031, offset 0.0905; horizontal angle -0.00031, offset 0.1095
            Shown mm = app.Show();
            // Angles are mm per 100 mm: 0.00031 × 100 = 0.031, shown as +0.03. Offsets are in mm:
            // 0.0905 shows as +0.09 and 0.1095 as +0.11.
            Assert.Equal("+0.03", mm.Label("angleVerticalLabel"));
            Assert.Equal("+0.09", mm.Label("offsetVerticalLabel"));
            Assert.Equal("-0.03", mm.Label("angleHorizontalLabel"));
            Assert.Equal("+0.11", mm.Label("offsetHorizontalLabel"));
            // The feet sit 500 and 900 mm out. Vertically, 0.0905 + 0.155 = 0.2455 → +0.25 and
            // 0.0905 + 0.279 = 0.3695 → +0.37. Horizontally, 0.1095 - 0.155 → -0.05 and 0.1095 -
            // 0.279 → -0.17.
            Assert.Equal("+0.25", mm.Label("frontVerticalLabel"));
            Assert.Equal("+0.37", mm.Label("rearVerticalLabel"));
            Assert.Equal("-0.05", mm.Label("frontHorizontalLabel"));
            Assert.Equal("-0.17", mm.Label("rearHorizontalLabel"));
            Assert.Equal("/100", mm.Label("verticalAngleDivision"));
            // All values are green except the horizontal offset 0.1095, which is yellow; only the
            // vertical checkmark shows, and the shims button is the yellow one.
            Assert.True(mm.Active("angleVerticalGreen") && mm.Active("angleVerticalGreenPositive"));
            Assert.True(mm.Active("offsetVerticalGreen") && mm.Active("offsetVerticalGreenPositive"));
            Assert.True(mm.Active("angleHorizontalGreen") && mm.Active("angleHorizontalGreenNegative"));
            Assert.True(mm.Active("offsetHorizontalYellow") && mm.Active("offsetHorizontalWhitePositive"));
            Assert.True(mm.Active("verticalCheckmark"));
            Assert.False(mm.Active("horizontalCheckmark"));
            Assert.True(mm.Active("yellowShimsButton"));
            Assert.False(mm.Active("whiteShimsButton"));

            app.Run("tap SettingsMenuOnClick", "tap LengthUnitINCH", "tap CloseSettings");
            Shown inch = app.Show();
            // Inch shows angles in thousandths per inch, and offsets and feet in thousandths:
            // 0.0905 / 25.4 × 1000 = 3.56 → +3.6, and the feet 9.67, 14.55, -1.79 and -6.67 round
            // to whole numbers.
            Assert.Equal("+0.3", inch.Label("angleVerticalLabel"));
            Assert.Equal("+3.6", inch.Label("offsetVerticalLabel"));
            Assert.Equal("-0.3", inch.Label("angleHorizontalLabel"));
            Assert.Equal("+4.3", inch.Label("offsetHorizontalLabel"));
            Assert.Equal("+10", inch.Label("frontVerticalLabel"));
            Assert.Equal("+15", inch.Label("rearVerticalLabel"));
            Assert.Equal("-2", inch.Label("frontHorizontalLabel"));
            Assert.Equal("-7", inch.Label("rearHorizontalLabel"));
            Assert.Equal("/1", inch.Label("horizontalAngleDivision"));

            Assert.Contains("screen: Review", app.Run("tap ReturnToReview", "wait 1"));
        }

        [Fact]
        public void WithInclinometersTheSampleButtonWaitsForThePosition()
        {
            App app = App.AtReview();
            app.Run("tap SettingsMenuOnClick", "tap inclinometerClicked", "tap CloseSettings", "wait 1");
            app.Run("tap StartDialReadingButtonOnClick", "wait 4");
            Shown at12 = app.Show();
            // With inclinometers the button waits for the shaft near -90: ccw9 shows at first, at
            // -100 the arrow turns to cw9, and -88 is accepted.
            Assert.False(at12.Active("SampleButton9"));
            Assert.True(at12.Active("ccw9"));
            app.Run("rotate -100", "wait 1");
            Assert.True(app.Show().Active("cw9"));
            app.Run("rotate -88", "wait 1");
            Assert.True(app.Show().Active("SampleButton9"));
            app.Run("spot M 0.2", "spot S 0.2", "wait 2", "tap TakeSample", "wait 4");

            // At 20 degrees the shaft is past 12, so ccw12 shows and the sample button stays
            // hidden.
            app.Run("rotate 20", "wait 1");
            Shown past12 = app.Show();
            Assert.True(past12.Active("ccw12"));
            Assert.False(past12.Active("SampleButton12"));
            // the reading at 180 counts as 180: d12 enters with cos 180 = -1 and sin 180 = 0
            app.Run("rotate 180", "spot M 0", "spot S 0", "wait 2");
            Assert.True(app.Show().Active("SampleButton12"));
            // At 70, short of 3 o'clock, the arrow is cw3; at 90 the last sample completes the
            // Result.
            app.Run("tap TakeSample", "wait 4", "rotate 70", "wait 1");
            Assert.True(app.Show().Active("cw3"));
            app.Run("rotate 90", "spot M 0.2", "spot S 0", "wait 2", "tap TakeSample", "wait 4");

            // 9: d 0; 180: d 0; 3: d 0.2. With sines -1, 0, 1 and cosines 0, -1, 0 the vertical angle is
            // (d9 - 2 d180 + d3) / (2 (s2m - 16)) = +0.2/968 (read as 0 degrees it would be -0.2/968),
            // the horizontal angle (d3 - d9) / (2 (s2m - 16)) = +0.2/968.
            Shown result = app.Show();
            Assert.Equal("Result", result.Screen);
            Assert.Equal("+0.02", result.Label("angleVerticalLabel"));
            Assert.Equal("+0.02", result.Label("angleHorizontalLabel"));

            // Going through the shims screen and then ReturnToReview also leads back to Review.
            Assert.Contains("screen: Review", app.Run("tap ShimsButtonPressed", "wait 1", "tap ReturnToReview", "wait 1"));
        }

        [Fact]
        public void ShimsAndLiveAlignment()
        {
            App app = App.AtReview();
            app.ReadDials("0.2 -0.1", "0.4 0.1", "0.3 0.3");
            Assert.Contains("screen: Shims", app.Run("tap ShimsButtonPressed", "wait 1"));
            // feet at 0.245 and 0.369 mm, both within tolerance: rounded to half tenths, small remove arrows
            Shown shims = app.Show();
            // 0.2455 rounds up to 0.25, and 0.3695 is nearer 0.35 than 0.40, so the rear reads
            // 0.35.
            Assert.Equal("0.25", shims.Label("shimsFrontLabel"));
            Assert.Equal("0.35", shims.Label("shimsRearLabel"));
            Assert.True(shims.Active("shimsArrowFrontRemoveSmall"));
            Assert.True(shims.Active("shimsArrowRearRemoveSmall"));
            Assert.True(shims.Active("shimsCheckmarkCenter"));

            Assert.Contains("screen: Alignment", app.Run("tap AdjustMotorButton", "wait 2"));
            Shown still = app.Show();
            // Alignment opens with the result's horizontal values, angle -0.00031 and offset
            // 0.1095, until a spot moves.
            Assert.Equal("-0.03", still.Label("horiAlignAngleLabel"));
            Assert.Equal("+0.11", still.Label("horiAlignOffsetLabel"));

            // angle (0.5 - 0.3)/500 - 0.155/500 = 0.00009, offset 0.5 - 0.018 - 0.3 + 0.0475 = 0.2295
            app.Run("spot M 0.5", "wait 2");
            Shown moved = app.Show();
            Assert.Equal("+0.01", moved.Label("horiAlignAngleLabel"));
            Assert.Equal("+0.23", moved.Label("horiAlignOffsetLabel"));
            // Live feet: 0.2295 + 0.00009 × 500 = 0.2745 → +0.27 and 0.2295 + 0.00009 × 900 =
            // 0.3105 → +0.31; the offset's background turns red.
            Assert.Equal("+0.27", moved.Label("leftHoriLabel"));
            Assert.Equal("+0.31", moved.Label("rightHoriLabel"));
            Assert.True(moved.Active("horiOffsetBackgroudRed"));
            Assert.True(moved.Active("leftDownMid"));
            Assert.True(moved.Active("rightDownBig"));

            Assert.Contains("screen: Review", app.Run("tap ReturnToReview", "wait 1"));
        }

        [Fact]
        public void AlignmentWithInclinometersWantsTheShaftAt12Or3()
        {
            App app = App.AtReview();
            app.Run("tap SettingsMenuOnClick", "tap inclinometerClicked", "tap CloseSettings", "wait 1");
            app.ReadDials("0 0", "0 0", "0 0", "-90", "0", "90");
            app.Run("tap ShimsButtonPressed", "tap AdjustMotorButton", "wait 2");
            // ReadDials left the shaft at 90, which is 3 o'clock, so no popup shows. At 45 the
            // popup shows and the angle blanks, and at 0, which is 12 o'clock, the popup closes
            // again.
            Assert.False(app.Show().Active("threeClockPopup"));
            app.Run("rotate 45", "wait 2");
            Shown away = app.Show();
            Assert.True(away.Active("threeClockPopup"));
            Assert.Equal("-----", away.Label("horiAlignAngleLabel"));
            app.Run("rotate 0", "wait 2");
            Assert.False(app.Show().Active("threeClockPopup"));
            Assert.Contains("screen: Review", app.Run("tap ReturnToReview", "wait 1"));
        }

        [Fact]
        public void SoftFootMeasuresTheFourFeet()
        {
            App app = App.AtReview();
            Assert.Contains("screen: Softfoot", app.Run("tap softfootButtonClicked", "wait 4"));
            Assert.Equal("0.00", app.Show().Label("SoftfootLabel"));
            // 2 * 0.5 mm * f2f 400 / s2m 500
            app.Run("spot S 0.5", "wait 4");
            Assert.Equal("0.80", app.Show().Label("SoftfootLabel"));

            // Each confirm starts the next foot. Foot 2 reads only M's move of 0.25 with S
            // unchanged since it started, giving 2 × 0.25 × 400 / 500 = 0.40. Feet 3 and 4 see no
            // change.
            app.Run("tap confirmSoftfoot", "wait 4", "spot M 0.25", "wait 4", "tap confirmSoftfoot", "wait 5", "tap confirmSoftfoot", "wait 4", "tap confirmSoftfoot", "wait 2");
            Shown overview = app.Show();
            Assert.Equal("0.80", overview.Label("Softfoot1Label"));
            Assert.Equal("0.40", overview.Label("Softfoot2Label"));
            Assert.Equal("0.00", overview.Label("Softfoot3Label"));
            Assert.Equal("0.00", overview.Label("Softfoot4Label"));
            Assert.True(overview.Active("Softfoot4Button"));

            // Remeasure puts the feet back to dashes, and abort still returns to Review with soft
            // foot marked as done.
            app.Run("tap remeasureSoftfoot", "wait 4");
            Assert.Equal("-----", app.Show().Label("Softfoot1Label"));
            Assert.Contains("screen: Review", app.Run("tap abortSoftfootButtonClicked", "wait 5"));
            Assert.True(app.Show().Active("SoftfootDoneSymbol"));
        }

        [Fact]
        public void SoftFootTakesTheSpanBetweenHighestAndLowest()
        {
            App app = App.AtReview();
            app.Run("tap softfootButtonClicked", "wait 4", "spot S 0.5", "wait 4", "spot S -0.5", "wait 4");
            // S swings from +0.5 to -0.5, a span of 1 mm: 2 × 1 × 400 / 500 = 1.60, not the 0.80
            // that either swing alone would give.
            Assert.Equal("1.60", app.Show().Label("SoftfootLabel"));
            app.Run("tap endSoftfootButtonClicked", "wait 5");
            Assert.Equal("Review", app.Show().Screen);
        }

        [Fact]
        public void SoftFootWithInclinometersWantsTheShaftAt12()
        {
            App app = App.AtReview();
            app.Run("tap SettingsMenuOnClick", "tap inclinometerClicked", "tap CloseSettings", "wait 1");
            // With inclinometers soft foot needs the shaft at 12; at 20 the popup shows until it
            // is dismissed.
            app.Run("tap softfootButtonClicked", "wait 4", "rotate 20", "wait 1");
            Assert.True(app.Show().Active("twelveClockPopup"));
            app.Run("tap Dismiss12clockPopup", "wait 1");
            Assert.False(app.Show().Active("twelveClockPopup"));
        }

        [Fact]
        public void InfoOpensTheDialsKitPageAndPauseStopsTheSensorLoop()
        {
            App app = App.AtReview();
            // The info button makes the player print an open-url line.
            Assert.Contains("open url: http://www.dialskit-info.example", app.Run("tap DialsKitInfoButtonClicked"));

            // Pause stops the sensor loop, so M's move to 0.5 leaves +0.00 until resume restarts
            // the loop; after wait 3 the label shows +0.50.
            app.Run("pause", "wait 1");
            Assert.False(app.Player.LaserDials.measuring);
            app.Run("spot M 0.5", "wait 2");
            Assert.Equal("+0.00", app.Show().Label("MValueLabel"));

            app.Run("resume", "wait 3");
            Assert.True(app.Player.LaserDials.measuring);
            Assert.Equal("+0.50", app.Show().Label("MValueLabel"));

            // a resume with no pause before it: one sample moves one screen on
            string sampled = app.Run("resume", "tap StartDialReadingButtonOnClick", "wait 4", "tap TakeSample", "wait 6");
            // The extra resume still leaves one sample worth one step: Dials12oclock follows and
            // Dials3oclock does not.
            Assert.Contains("screen: Dials12oclock", sampled);
            Assert.DoesNotContain("screen: Dials3oclock", sampled);
        }
    }
}
