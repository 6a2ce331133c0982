// Stand-in for the physical world of the app: the phone's Bluetooth radio and two pairs of laser units
// (0042 and 0117), each pair an M unit (LASERDIAL2xxxx, address 2) and an S unit (LASERDIAL1xxxx,
// address 1). A unit's detector is lit by its partner's laser (on/off, 50k and 10k pots) where the
// player's `spot` puts the beam; its inclinometer reads the shaft angle set by `rotate`.
using System.Collections.Generic;

public class LaserUnit
{
    public string name;
    public string role;
    public bool on = true;
    public bool connected;
    public bool laserOn;
    public int pot50k = 255;
    public int pot10k = 99;
    public int battery = 100;
    public bool charging;
    public bool batteryWarning;

    public string Pair { get { return this.name.Substring(10); } }
    public string Address { get { return this.role == "M" ? "2" : "1"; } }

    // Light that reaches the partner's detector: X1+X2 as the detector reports it.
    public int Intensity { get { return this.on && this.laserOn ? this.pot50k * (this.pot10k + 1) / 10 : 0; } }
}

public static class LaserWorld
{
    public const float DetectorHalfWidthMm = 4f;

    public static List<LaserUnit> units;
    public static bool bluetoothOn;
    public static float angle;
    static Dictionary<string, float> spots;

    static LaserWorld()
    {
        Reset();
    }

    public static void Reset()
    {
        units = new List<LaserUnit>();
        foreach (string pair in new[] { "0042", "0117" })
        {
            units.Add(new LaserUnit { name = "LASERDIAL2" + pair, role = "M" });
            units.Add(new LaserUnit { name = "LASERDIAL1" + pair, role = "S" });
        }
        bluetoothOn = true;
        angle = 0f;
        spots = new Dictionary<string, float> { { "M", 0f }, { "S", 0f } };
    }

    public static LaserUnit Find(string name)
    {
        return units.Find(u => u.name == name);
    }

    public static void SetSpot(string role, float mm)
    {
        spots[role] = mm;
    }

    // The unit's reply to a command, or Nok for one it does not know.
    public static string Reply(LaserUnit unit, string command)
    {
        if (command == "G(Y.RAW)")
        {
            LaserUnit partner = units.Find(u => u != unit && u.Pair == unit.Pair);
            float spot = spots[unit.role];
            int[] halves = Halves(System.Math.Abs(spot) > DetectorHalfWidthMm ? 0 : partner.Intensity, spot);
            return "Y1.RAW=" + Hex(halves[0]) + ",Y2.RAW=" + Hex(halves[1]);
        }
        if (command == "G(R.RAW)")
        {
            // the inclinometer axes: address 2 reads atan2 = -90 - angle, address 1 reads 90 + angle
            double a = (unit.role == "M" ? -90.0 - angle : 90.0 + angle) * System.Math.PI / 180.0;
            return "RX.RAW=" + Hex((int)System.Math.Round(16000 * System.Math.Cos(a))) + ",RY.RAW=" + Hex((int)System.Math.Round(16000 * System.Math.Sin(a)));
        }
        if (command == "G(Battery)")
        {
            int raw = (int)System.Math.Ceiling(unit.battery * 65535 / 100.0);
            return "Battery=" + Hex(raw) + ",STATUS=0x" + (unit.charging ? "1" : "0") + (unit.batteryWarning ? "1" : "0");
        }
        if (command == "G(Y.CALIBFACTORS)")
        {
            // pairs (raw, micrometres) from -4500 to 4500: the linearised value maps 1:1
            List<string> table = new List<string>();
            for (int x = -4500; x <= 4500; x += 500)
            {
                table.Add(Hex(x));
                table.Add(Hex(x));
            }
            table.Add(Hex(0));
            table.Add(Hex(0));
            return "Y.CALIBFACTORS=[" + string.Join(",", table) + "]";
        }
        if (command == "S(Laser.On)" || command == "S(Laser.Off)")
        {
            unit.laserOn = command == "S(Laser.On)";
            return "Ok";
        }
        if (command.StartsWith("S(Laser.POW[0") && command.EndsWith("])"))
        {
            int value = System.Convert.ToInt32(command.Substring(15, command.Length - 17), 16);
            if (command[13] == '0') unit.pot50k = value;
            else unit.pot10k = value;
            return "Ok";
        }
        return "Nok";
    }

    // X1 and X2 for a beam spot mm off centre: the detector's -(X2-X1)*4225/(X1+X2) is the spot in
    // micrometres. X1+X2 stays within a few counts of the light that falls on the detector.
    static int[] Halves(int light, float spot)
    {
        if (light == 0) return new[] { 0, 0 };
        int target = (int)System.Math.Round(spot * 1000);
        int[] best = null;
        long bestError = long.MaxValue;
        for (int noise = 0; noise <= 16 && bestError > 0; noise++)
        {
            int sum = light + ((noise % 2 == 0) ? noise / 2 : -(noise + 1) / 2);
            int ideal = (int)System.Math.Round((sum + target * (double)sum / 4225.0) / 2.0);
            for (int x1 = System.Math.Max(0, ideal - 2); x1 <= System.Math.Min(sum, ideal + 2); x1++)
            {
                long error = System.Math.Abs(-((long)(sum - 2 * x1) * 4225L / sum) - target);
                if (error < bestError)
                {
                    best = new[] { x1, sum - x1 };
                    bestError = error;
                }
            }
        }
        return best;
    }

    static string Hex(int value)
    {
        return ((ushort)(short)value).ToString("x4");
    }
}
