/*
 * Drives the App through scripted "wait n" and "tap handler" commands, then inspects the snapshot
 * returned by Show. Restart yields a new App in which only settings that were stored survive. The
 * tests check that the unit is asked for only on the first run and that a settings change survives
 * a restart only after CloseSettings.
 */
using Xunit;

namespace LaserDialsTests
{
    public class StartTests
    {
        [Fact]
        public void FirstRunAsksForTheUnitOnceAndKeepsIt()
        {
            App app = new App();
            app.Run("wait 2");
            Shown first = app.Show();
            Assert.Equal("Start", first.Screen);
            Assert.Equal("version 1.2.0", first.Label("versionLabel"));
            // On the first run, the settings panel opens by itself so the length unit can be
            // chosen.
            Assert.True(first.Active("settingsPanel"));

            app.Run("tap LengthUnitINCHFirstTime", "wait 1");
            Assert.False(app.Show().Active("settingsPanel"));

            app = app.Restart();
            // On the second start, "wait 2" reaches the Start screen again without the panel
            // opening.
            app.Run("wait 2", "tap SettingsMenuOnClick", "wait 1");
            Shown second = app.Show();
            Assert.Equal("Start", second.Screen);
            Assert.False(second.Active("settingsPanel"));
            Assert.True(second.Active("inchCheckmark"));
            Assert.False(second.Active("mmCheckmark"));
        }

        [Fact]
        public void SettingsFlipAndAreKeptAfterClose()
        {
            App app = App.Connected();
            app.Run("tap SettingsMenuOnClick", "tap AutosaveClicked", "tap inclinometerClicked", "tap LengthUnitINCH");
            Shown flipped = app.Show();
            Assert.True(flipped.Active("autosaveCheckMark"));
            Assert.True(flipped.Active("inclinometerCheckMark"));
            Assert.True(flipped.Active("inchCheckmark"));
            Assert.False(flipped.Active("mmCheckmark"));
            app.Run("tap LengthUnitMM");
            Assert.True(app.Show().Active("mmCheckmark"));
            // The final state being kept is inch, not the mm chosen in between.
            app.Run("tap LengthUnitINCH", "tap CloseSettings", "wait 1");

            app = app.Restart();
            app.Run("wait 2", "tap SettingsMenuOnClick");
            Shown kept = app.Show();
            Assert.True(kept.Active("autosaveCheckMark"));
            Assert.True(kept.Active("inclinometerCheckMark"));
            Assert.True(kept.Active("inchCheckmark"));
        }

        [Fact]
        public void SettingsNotClosedAreNotKept()
        {
            App app = App.Connected();
            // The panel is left open here, with no tap on CloseSettings, so the autosave change is
            // lost on restart.
            app.Run("tap SettingsMenuOnClick", "tap AutosaveClicked", "wait 1");
            app = app.Restart();
            app.Run("wait 2", "tap SettingsMenuOnClick");
            Assert.False(app.Show().Active("autosaveCheckMark"));
        }
    }
}
