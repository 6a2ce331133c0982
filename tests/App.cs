using System;
using System.IO;
using System.Linq;
using UnityPlayer;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace LaserDialsTests
{
    // The app started the README's way, in a fresh world with its own data folder; commands typed to the player.
    public sealed class App
    {
        /// <summary>
        /// Indexed by the digit character minus '0', so Keys takes only the characters 0 to 9 and
        /// '.'.
        /// </summary>
        static readonly string[] DigitNames = { "Zero", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine" };

        readonly StringWriter output = new StringWriter();
        public string DataPath { get; private set; }
        public Player Player { get; private set; }

        public App(string dataPath = null)
        {
            // A null path makes a fresh temporary folder; Restart passes the old one in, so saved
            // data outlives the player.
            this.DataPath = dataPath ?? Directory.CreateTempSubdirectory("laserdials").FullName;
            // Set before the Player is created, so that player uses this app's data folder.
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", this.DataPath);
            // Everything the player prints builds up here for the life of this app; error output
            // is thrown away.
            Console.SetOut(this.output);
            Console.SetError(TextWriter.Null);
            this.Player = new Player();
        }

        // Runs the commands (one a line) and returns what the player printed for them.
        public string Run(params string[] commands)
        {
            // Only output written after this point belongs to these commands.
            int start = this.output.GetStringBuilder().Length;
            // A command may carry several lines, as Keys returns them; each line is trimmed and
            // run in order.
            foreach (string line in commands.SelectMany(c => c.Split('\n')))
            {
                this.Player.Execute(line.Trim());
            }
            return this.output.ToString().Substring(start);
        }

        public Shown Show()
        {
            return new Shown(this.Run("show"));
        }

        // Quits this app and starts it again on the same data folder.
        public App Restart()
        {
            this.Player.Run(new StringReader(string.Empty));
            return new App(this.DataPath);
        }

        public static string Keys(string number)
        {
            // Keys("400.5") gives five taps, one a line: Four, Zero, Zero, Point, Five.
            return string.Join("\n", number.Select(c => c == '.' ? "tap NumpadButtonPointPressed" : "tap NumpadButton" + DigitNames[c - '0'] + "Pressed"));
        }

        // First run: the pair 0042 connects and millimetres are chosen.
        public static App Connected()
        {
            App app = new App();
            app.Run("wait 6", "tap LengthUnitMMFirstTime", "wait 1");
            return app;
        }

        // Distances entered (S2M, C2M, M2F, F2F in mm), the lasers adjusted and PUMP7 named: on Review.
        public static App AtReview(string s2m = "500", string c2m = "200", string m2f = "300", string f2f = "400")
        {
            App app = Connected();
            app.Run("tap StartMeasurementOnClick", "wait 4", Keys(s2m), "tap NumpadButtonDonePressed", "wait 3",
                Keys(c2m), "tap NumpadButtonDonePressed", "wait 1", Keys(m2f), "tap NumpadButtonDonePressed", "wait 1",
                Keys(f2f), "tap NumpadButtonDonePressed", "wait 1", "type PUMP7", "wait 4");
            return app;
        }

        // Dial readings with the spots (M S) at 9, 12 and 3 o'clock: on Result.
        public string ReadDials(string at9, string at12, string at3, string rotate9 = null, string rotate12 = null, string rotate3 = null)
        {
            string[] spots = { at9, at12, at3 };
            string[] angles = { rotate9, rotate12, rotate3 };
            string printed = this.Run("tap StartDialReadingButtonOnClick", "wait 4");
            for (int i = 0; i < 3; i++)
            {
                // Each spot is "M S" with one space between, M's value first.
                string[] ms = spots[i].Split(' ');
                // With no angle, a zero wait takes the rotation's place, so the shaft stays where
                // it was.
                printed += this.Run("spot M " + ms[0], "spot S " + ms[1], angles[i] == null ? "wait 0" : "rotate " + angles[i], "wait 2", "tap TakeSample", "wait 6");
            }
            return printed;
        }
    }

    // What one `show` printed.
    public sealed class Shown
    {
        readonly string[] lines;

        public Shown(string printed)
        {
            // Carriage returns are dropped so prefixes and values match whichever line endings the
            // player writes.
            this.lines = printed.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        }

        public string Screen { get { return this.Value("screen: "); } }

        public string Label(string field)
        {
            return this.Value("label " + field + ": ");
        }

        public string Sprite(string field)
        {
            return this.Value("sprite " + field + ": ");
        }

        public bool Active(string field)
        {
            // Matches whole names on the space-separated active line; without such a line this
            // throws.
            return this.Value("active: ").Split(' ').Contains(field);
        }

        string Value(string prefix)
        {
            // The last matching line wins; a field that was not printed gives null, which tests
            // assert on.
            string line = this.lines.LastOrDefault(l => l.StartsWith(prefix));
            return line == null ? null : line.Substring(prefix.Length);
        }
    }
}
