/*
 * Covers typing the four distances and the machine name, the Review labels in mm and inch, the
 * numpad's edit rules, and the ways back to Review and to Start. App.Keys turns each character
 * into a digit or point tap, and Done moves on only when the entry is a valid distance.
 */
using Xunit;

namespace LaserDialsTests
{
    public class DistanceEntryTests
    {
        [Fact]
        public void DistancesAreEnteredThenReviewedInMmAndInch()
        {
            App app = App.Connected();
            Assert.Contains("screen: S2M", app.Run("tap StartMeasurementOnClick", "wait 4"));
            // Each Done with its wait moves one screen on: S2M, C2M, M2F, F2F, then MachineName.
            string printed = app.Run(App.Keys("500"), "tap NumpadButtonDonePressed", "wait 3",
                App.Keys("200"), "tap NumpadButtonDonePressed", "wait 1",
                App.Keys("300"), "tap NumpadButtonDonePressed", "wait 1",
                App.Keys("400.5"), "tap NumpadButtonDonePressed", "wait 1");
            Assert.Contains("screen: C2M", printed);
            Assert.Contains("screen: M2F", printed);
            Assert.Contains("screen: F2F", printed);
            Assert.Contains("screen: MachineName", printed);

            // Typing the name with wait 1 lands on Review, and the name is stored in the model.
            Assert.Contains("screen: Review", app.Run("type PUMP7", "wait 1"));
            Shown review = app.Show();
            Assert.Equal("500 mm", review.Label("S2MLabel"));
            Assert.Equal("200 mm", review.Label("C2MLabel"));
            Assert.Equal("300 mm", review.Label("M2FLabel"));
            Assert.Equal("400.5 mm", review.Label("F2FLabel"));
            Assert.Equal("PUMP7", app.Player.Model.MachineName);

            app.Run("tap SettingsMenuOnClick", "tap LengthUnitINCH");
            Shown inch = app.Show();
            // Inch divides by 25.4 and keeps two decimals: 500 mm gives 19.69 in, and 400.5 mm
            // gives 15.768, shown as 15.77 in.
            Assert.Equal("19.69 in", inch.Label("S2MLabel"));
            Assert.Equal("7.87 in", inch.Label("C2MLabel"));
            Assert.Equal("11.81 in", inch.Label("M2FLabel"));
            Assert.Equal("15.77 in", inch.Label("F2FLabel"));
        }

        [Fact]
        public void NumpadEditsTheEntryAndOffersOkOnlyForAValidDistance()
        {
            App app = App.Connected();
            app.Run("tap StartMeasurementOnClick", "wait 4");
            Shown empty = app.Show();
            // On an empty S2M entry the sign key is disabled and Ok is hidden.
            Assert.True(empty.Active("numpadPosNegDisabled"));
            Assert.False(empty.Active("checkmarkButton"));

            app.Run(App.Keys("0"));
            Assert.False(app.Show().Active("checkmarkButton"));
            // A lone 0 is not a valid distance; the second point tap is ignored, so 0, point,
            // point, 5 reads 0.5 and offers Ok.
            app.Run("tap NumpadButtonPointPressed", "tap NumpadButtonPointPressed", App.Keys("5"));
            Shown decimalEntry = app.Show();
            Assert.Equal("0.5", decimalEntry.Label("numberDisplayLabel"));
            Assert.True(decimalEntry.Active("checkmarkButton"));

            // Negating makes the S2M entry invalid again, so Ok hides for -0.5.
            app.Run("tap NumpadButtonPosNegPressed");
            Shown negative = app.Show();
            Assert.Equal("-0.5", negative.Label("numberDisplayLabel"));
            Assert.False(negative.Active("checkmarkButton"));

            // Two backspaces drop the 5 and the point, leaving -0; C empties the entry so no label
            // line is printed, and Done on an empty entry changes no screen.
            app.Run("tap NumpadButtonBackPressed", "tap NumpadButtonBackPressed");
            Assert.Equal("-0", app.Show().Label("numberDisplayLabel"));
            app.Run("tap NumpadButtonCPressed");
            Assert.Null(app.Show().Label("numberDisplayLabel"));
            Assert.DoesNotContain("screen:", app.Run("tap NumpadButtonDonePressed"));

            // Unlike S2M, C2M enables the sign key and accepts -100.
            app.Run(App.Keys("800"), "tap NumpadButtonDonePressed", "wait 3", App.Keys("100"), "tap NumpadButtonPosNegPressed");
            Shown c2m = app.Show();
            Assert.Equal("-100", c2m.Label("numberDisplayLabel"));
            Assert.False(c2m.Active("numpadPosNegDisabled"));
            Assert.True(c2m.Active("checkmarkButton"));

            // back on a measured screen, the first digit replaces the old entry and the first edit keeps it
            app.Run("tap NumpadButtonDonePressed", "wait 1", "tap ReturnToReview", "wait 1", "tap StartMeasurementOnClick", "wait 4");
            Assert.Equal("800", app.Show().Label("numberDisplayLabel"));
            app.Run(App.Keys("75"));
            Assert.Equal("75", app.Show().Label("numberDisplayLabel"));
            // Leave after typing 75 and come back, and Backspace trims the kept 75 to 7 instead of
            // replacing it.
            app.Run("tap ReturnToReview", "wait 1", "tap StartMeasurementOnClick", "wait 4", "tap NumpadButtonBackPressed");
            Assert.Equal("7", app.Show().Label("numberDisplayLabel"));
        }

        [Fact]
        public void ReturnToReviewAndReturnToStart()
        {
            App app = App.AtReview();
            app.Run("tap StartDialReadingButtonOnClick", "wait 4");
            Assert.Contains("screen: Review", app.Run("tap ReturnToReview", "wait 1"));
            Assert.Equal("500 mm", app.Show().Label("S2MLabel"));

            // ReturnToStart clears all four distances, which show as dashes.
            Assert.Contains("screen: Start", app.Run("tap ReturnToStart", "wait 1"));
            Shown start = app.Show();
            Assert.Equal("-----", start.Label("S2MLabel"));
            Assert.Equal("-----", start.Label("C2MLabel"));
            Assert.Equal("-----", start.Label("M2FLabel"));
            Assert.Equal("-----", start.Label("F2FLabel"));
        }
    }
}
