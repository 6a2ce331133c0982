/*
 * Checks how the laser pair connects, reports its batteries, switches to the other pair, adjusts
 * its lasers and reacts to a unit switched off, Bluetooth switched off and a dark detector. Each
 * test starts a fresh App, either bare, at Connected or at AtReview, then alternates waits with
 * `show` snapshots. Assertions read a snapshot's labels, sprites and active list, and some also
 * read the player's LaserDials or the static LaserWorld units.
 */
using System.Linq;
using Xunit;

namespace LaserDialsTests
{
    public class BluetoothTests
    {
        [Fact]
        public void ThePairIsFoundAndConnectsByItselfAndShowsItsBatteries()
        {
            App app = new App();
            // No tap is needed: on a first run, after wait 6, pair 0042 is found and connected on
            // its own, with its checkmark shown and both battery sprites at level 5.
            app.Run("wait 6");
            Shown shown = app.Show();
            Assert.Equal("0042", shown.Label("D1Text"));
            Assert.True(shown.Active("D1Checkmark"));
            Assert.Equal("dials-kit-bt-bat_5", shown.Sprite("D1MBatterySprite"));
            Assert.Equal("dials-kit-bt-bat_5", shown.Sprite("D1SBatterySprite"));
        }

        [Fact]
        public void SettingsDisconnectThePairListBothPairsAndConnectTheOther()
        {
            App app = App.Connected();
            // Tapping the connected D1 row from settings disconnects it; after wait 6 the list
            // holds both pairs, 0042 as D1 and 0117 as D2, and no sensor is connected.
            app.Run("tap SettingsMenuOnClick", "wait 1", "tap ConnectDisconnectDevice D1", "wait 6");
            Shown listed = app.Show();
            Assert.False(app.Player.LaserDials.sensorsConnected());
            Assert.Equal("0042", listed.Label("D1Text"));
            Assert.Equal("0117", listed.Label("D2Text"));
            Assert.False(listed.Active("D1Checkmark"));

            app.Run("tap ConnectDisconnectDevice D2", "wait 5");
            Shown connected = app.Show();
            Assert.True(connected.Active("D2Checkmark"));
            Assert.Equal("0117", app.Player.LaserDials.getConnectedName());
            // LaserWorld.units is static and holds the world's units; after the switch, every unit
            // of 0117 is connected and none of 0042 is.
            Assert.True(LaserWorld.units.Where(u => u.Pair == "0117").All(u => u.connected));
            Assert.DoesNotContain(LaserWorld.units, u => u.Pair == "0042" && u.connected);
        }

        [Fact]
        public void LasersAreAdjustedAndTheValuesFollowTheSpots()
        {
            App app = App.AtReview();
            foreach (LaserUnit unit in LaserWorld.units.Where(u => u.Pair == "0042"))
            {
                // The adjustment done on the way to Review has to bring pot50k * (pot10k + 1) / 10
                // into 1820..2020 for each unit of the connected pair.
                Assert.InRange(unit.pot50k * (unit.pot10k + 1) / 10, 1820, 2020);
            }
            Assert.Equal("+0.00", app.Show().Label("SValueLabel"));
            // S's value takes the opposite sign of its spot (S at 1 shows -1.00), while M's keeps
            // it (0.5 shows +0.50).
            app.Run("spot S 1", "spot M 0.5", "wait 3");
            Shown mm = app.Show();
            Assert.Equal("-1.00", mm.Label("SValueLabel"));
            Assert.Equal("+0.50", mm.Label("MValueLabel"));

            // Inch shows thousandths with one decimal: S at 1 mm gives -1000 / 25.4 = -39.4, and M
            // at -0.254 mm gives -10.0.
            app.Run("tap SettingsMenuOnClick", "tap LengthUnitINCH", "tap CloseSettings", "spot M -0.254", "wait 3");
            Shown inch = app.Show();
            Assert.Equal("-39.4", inch.Label("SValueLabel"));
            Assert.Equal("-10.0", inch.Label("MValueLabel"));

            // the beam off M's detector while adjusting: the adjustment times out, so no values follow
            App dark = App.Connected();
            // M's beam is dark before the first distance is confirmed, so wait 30 outlasts the
            // adjustment; measuring stays false, and relighting M at 0.5 no longer reaches
            // MValueLabel.
            dark.Run("spot M 9", "tap StartMeasurementOnClick", "wait 4", App.Keys("500"), "tap NumpadButtonDonePressed", "wait 30", "spot M 0.5", "wait 3");
            Assert.False(dark.Player.LaserDials.measuring);
            Assert.NotEqual("+0.50", dark.Show().Label("MValueLabel"));
        }

        [Fact]
        public void ALowBatteryBringsItsPopup()
        {
            App app = App.Connected();
            // A level of 20 counts as low: the popup shows M at big sprite 1 and S still at 5, and
            // M's small D1 sprite drops to 1 as well.
            app.Run("battery M 20", "wait 20");
            Shown low = app.Show();
            Assert.True(low.Active("lowBatteryPopup"));
            Assert.Equal("dials-kit-bt-bat-big_1", low.Sprite("popupMBattery"));
            Assert.Equal("dials-kit-bt-bat-big_5", low.Sprite("popupSBattery"));
            Assert.Equal("dials-kit-bt-bat_1", low.Sprite("D1MBatterySprite"));

            app.Run("tap DismissBatteryPopup", "wait 1");
            Assert.False(app.Show().Active("lowBatteryPopup"));
        }

        [Fact]
        public void TheBatteryWarningFlagCountsAsLowWhateverTheLevel()
        {
            App app = App.Connected();
            // S reports 90 and charging, yet its warning flag alone puts S at the lowest big
            // sprite, and checkCharging reports true.
            app.Run("battery S 90 charging warning", "wait 20");
            Shown low = app.Show();
            Assert.True(low.Active("lowBatteryPopup"));
            Assert.Equal("dials-kit-bt-bat-big_1", low.Sprite("popupSBattery"));
            Assert.True(app.Player.LaserDials.checkCharging());
        }

        [Fact]
        public void AUnitSwitchedOffBringsTheBluetoothPopupUntilItReconnects()
        {
            App app = App.AtReview();
            // M's red light and the popup show within wait 2; once M is back on, wait 8 is enough
            // to reconnect and close the popup.
            app.Run("unit M off", "wait 2");
            Shown lost = app.Show();
            Assert.True(lost.Active("noBTPopup"));
            Assert.True(lost.Active("M_red"));

            app.Run("wait 5", "unit M on", "wait 8");
            Assert.True(app.Player.LaserDials.sensorsConnected());
            Assert.False(app.Show().Active("noBTPopup"));
        }

        [Fact]
        public void BluetoothOffBringsThePopupAndBluetoothOnReconnects()
        {
            App app = App.AtReview();
            app.Run("bluetooth off", "wait 2");
            Assert.True(app.Show().Active("noBTPopup"));
            Assert.False(app.Player.LaserDials.sensorsConnected());

            app.Run("bluetooth on", "wait 8");
            Assert.True(app.Player.LaserDials.sensorsConnected());
            Assert.False(app.Show().Active("noBTPopup"));
        }

        [Fact]
        public void ABeamOffTheDetectorTurnsTheLightRedAndStopsDialReadings()
        {
            App app = App.AtReview();
            // M at 9 is off its detector: only M's light turns red, S stays green and M's value
            // shows as dashes.
            app.Run("spot M 9", "wait 3");
            Shown dark = app.Show();
            Assert.True(dark.Active("M_red"));
            Assert.True(dark.Active("S_green"));
            Assert.Equal("-----", dark.Label("MValueLabel"));

            // With a dark detector the dial reading prints no screen change; noHitPopup slides in
            // instead, its y matching the TweenOffset's offset to three places, and it is back at
            // y 0 once dismissed.
            Assert.DoesNotContain("screen:", app.Run("tap StartDialReadingButtonOnClick", "wait 1"));
            TweenOffset slide = app.Player.Main.noHitPopup.GetComponent<TweenOffset>();
            Assert.True(app.Show().Active("noHitPopup"));
            Assert.Equal(slide.offset.y, app.Player.Main.noHitPopup.transform.position.y, 3);

            app.Run("tap DismissNoHitPopup", "wait 1");
            Assert.False(app.Show().Active("noHitPopup"));
            Assert.Equal(0f, app.Player.Main.noHitPopup.transform.position.y, 3);
        }
    }
}
