/*
 * Feeds framed reply strings to LaserDialsSensor.rxHandler and checks both the returned tag string
 * and the fields and display getters that the reply updates. Every reply goes through Reply, which
 * sets waitingforresponse first. Without that flag the handler answers "NW" instead of parsing, as
 * the last test shows. The Y tests send a calibration table before any reading, and every Y value
 * asserted is read through that table.
 */
using System;
using System.Linq;
using Xunit;

namespace LaserDialsTests
{
    // LaserDialsSensor's parsing of the units' replies and its linearisation.
    public class SensorReplyTests
    {
        static string Hex(int value)
        {
            // Casting to short and then to ushort gives the 16-bit two's complement. For example,
            // -16000 becomes 0xc180, written "c180", and 1000 is written "03e8".
            return ((ushort)(short)value).ToString("x4");
        }

        static string Reply(LaserDialsSensor sensor, string payload)
        {
            sensor.waitingforresponse = true;
            // The payload sits between this sensor's address and the fixed trailing fields of the
            // frame.
            return sensor.rxHandler("<0:" + sensor.sensorAddress + ":" + payload + ":1234:>>");
        }

        // a calibration table of 19 (raw, micrometre) points from -4500 to 4500 with the given slope
        static string Table(double slope)
        {
            // For i = 0..18 the raw value is -4500 + 500i and its partner is raw*slope, rounded.
            // With slope 2.0, i = 0 gives the pair (-4500, -9000) and i = 18 gives (4500, 9000).
            var values = Enumerable.Range(0, 19).SelectMany(i => new[] { -4500 + 500 * i, (int)Math.Round((-4500 + 500 * i) * slope) });
            // Two zeros are appended after the 38 table values, so the list holds 40 hex words in
            // all.
            return "Y.CALIBFACTORS=[" + string.Join(",", values.Concat(new[] { 0, 0 }).Select(Hex)) + "]";
        }

        [Fact]
        public void YReadingsAreLinearisedThroughTheCalibrationTable()
        {
            LaserDialsSensor m = new LaserDialsSensor("2");
            // A calibration table reply is answered with "C,".
            Assert.Equal("C,", Reply(m, Table(2.0)));

            // -(X2-X1)*4225/(X1+X2) = -(700-1000)*4225/1700 = 745 raw, doubled by the table
            Assert.Equal("Y,LH,".Length, Reply(m, "Y1.RAW=03e8,Y2.RAW=02bc").Length);
            Assert.True(m.laserhit);
            // 745 raw doubled is 1490, which reads as 1.490 here.
            Assert.Equal(1.490f, m.getY(), 3);
            Assert.Equal("+1.49", m.getYdisp(false));
            // 1.49 / 25.4 * 1000 is about 58.7.
            Assert.Equal("+58.7", m.getYdisp(true));

            LaserDialsSensor s = new LaserDialsSensor("1");
            Reply(s, Table(1.0));
            Reply(s, "Y1.RAW=03e8,Y2.RAW=02bc");
            // The same frame on address "1" with slope 1.0 reads -0.75, so the sign is reversed
            // against address "2".
            Assert.Equal("-0.75", s.getYdisp(false));
            // setYoffset makes the current reading the zero point.
            s.setYoffset();
            Assert.Equal("+0.00", s.getYdisp(false));
        }

        [Fact]
        public void DarkAndOverflowingBeamsAreNoValidReading()
        {
            LaserDialsSensor m = new LaserDialsSensor("2");
            Reply(m, Table(1.0));
            Assert.Contains("LH,", Reply(m, "Y1.RAW=0400,Y2.RAW=0400"));
            // "LH," appears on the first hit but not on an identical repeat.
            Assert.DoesNotContain("LH,", Reply(m, "Y1.RAW=0400,Y2.RAW=0400"));

            // Both beams at 0x0100 count as dark, so laserhit turns false and the display shows
            // dashes.
            Assert.Equal("LH,Y,", Reply(m, "Y1.RAW=0100,Y2.RAW=0100"));
            Assert.False(m.laserhit);
            Assert.Equal("-----", m.getYdisp(false));

            // Beams at 0x0600 still count as a hit, but the reading is flagged as overflow.
            Assert.Equal("LH,Y,", Reply(m, "Y1.RAW=0600,Y2.RAW=0600"));
            Assert.True(m.laserhit);
            Assert.True(m.laserOverflow);

            // the average takes the valid readings only
            Reply(m, "Y1.RAW=0400,Y2.RAW=0400");
            // Equal Y1 and Y2 give -(X2-X1) = 0, so each valid reading is 0.
            Assert.Equal(0f, m.getAverageYraw(4), 3);
        }

        [Fact]
        public void AnglesAreDecodedPerSensorAddress()
        {
            LaserDialsSensor m = new LaserDialsSensor("2");
            LaserDialsSensor s = new LaserDialsSensor("1");
            // atan2(ry, rx) = 180 reads 90 degrees (3 o'clock) for both addresses
            Assert.Equal("R,", Reply(m, "RX.RAW=" + Hex(-16000) + ",RY.RAW=0000"));
            Assert.Equal("R,", Reply(s, "RX.RAW=" + Hex(-16000) + ",RY.RAW=0000"));
            Assert.Equal(90f, m.getR(), 2);
            Assert.Equal(90f, s.getR(), 2);
            Assert.Equal("090.00", m.getRdisp());

            // atan2 = -90 for M reads 0 (12 o'clock); atan2 = 90 for S reads 0 too
            Reply(m, "RX.RAW=0000,RY.RAW=" + Hex(-16000));
            Reply(s, "RX.RAW=0000,RY.RAW=" + Hex(16000));
            Assert.Equal(0f, m.getR(), 2);
            Assert.Equal(0f, s.getR(), 2);

            // atan2 = 0 reads -90 (9 o'clock) for both
            Reply(m, "RX.RAW=" + Hex(16000) + ",RY.RAW=0000");
            Reply(s, "RX.RAW=" + Hex(16000) + ",RY.RAW=0000");
            Assert.Equal(-90f, m.getR(), 2);
            Assert.Equal(-90f, s.getR(), 2);
        }

        [Fact]
        public void BatteryIsReadWithAndWithoutItsStatus()
        {
            LaserDialsSensor m = new LaserDialsSensor("2");
            // 0x8000 out of 0xffff is 50 %, and STATUS bit 0x10 sets charging.
            Assert.Equal("B,", Reply(m, "Battery=8000,STATUS=0x10"));
            Assert.Equal(50, m.batterylevel);
            Assert.True(m.charging);
            Assert.False(m.batterywarning);

            // Bit 0x01 sets batterywarning.
            Reply(m, "Battery=ffff,STATUS=0x01");
            Assert.Equal(100, m.batterylevel);
            Assert.False(m.charging);
            Assert.True(m.batterywarning);

            Reply(m, "Battery=4ccd,STATUS=0x11");
            Assert.True(m.charging && m.batterywarning);

            // When a reply has no STATUS field, both flags keep their previous values.
            Reply(m, "Battery=3333");
            Assert.Equal(20, m.batterylevel);
            Assert.True(m.charging && m.batterywarning);

            // below 1 % the last level stands
            Reply(m, "Battery=0100,STATUS=0x00");
            Assert.Equal(20, m.batterylevel);
            Assert.False(m.charging || m.batterywarning);
        }

        [Fact]
        public void OkNokAndRepliesNobodyWaitsFor()
        {
            LaserDialsSensor m = new LaserDialsSensor("2");
            Assert.Equal("Ok,", Reply(m, "Ok"));
            Assert.Equal("Nok,", Reply(m, "Nok"));
            // Each Ok or Nok answer clears waitingforresponse.
            Assert.False(m.waitingforresponse);
            Assert.Equal("NW", m.rxHandler("<0:2:Ok:1234:>>"));
            // A payload that cannot be parsed as hex yields an empty string.
            Assert.Equal(string.Empty, Reply(m, "Y1.RAW=zz,Y2.RAW=0000"));
        }
    }
}
