// Stand-in for the Unity player and this app's scene (scenes are not written): it builds the scene the
// app's code expects, runs frames and takes typed commands for taps, waits, typing and the physical world.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace UnityPlayer
{
    public class Player
    {
        // The popups that slide in and out with a TweenOffset.
        static readonly string[] SlidingPopups = { "noHitPopup", "noBTPopup", "lowBatteryPopup" };

        public global::Main Main { get; private set; }
        public Model Model { get; private set; }
        public LaserDials LaserDials { get; private set; }
        DisplayScreen shownScreen;

        public Player()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            Engine.Reset();
            EvnelioBluetooth.Reset();
            ScreenshotManager.ScreenShotNumber = 0;
            Engine.LoadScene(this.CreateScene);
        }

        void CreateScene()
        {
            GameObject cameraObject = new GameObject("Main Camera");
            cameraObject.AddComponent<Camera>();
            this.Main = cameraObject.AddComponent<global::Main>();
            this.Model = cameraObject.AddComponent<Model>();
            cameraObject.AddComponent<MatrixBlender>();
            cameraObject.AddComponent<OffAxisProjection>();
            this.LaserDials = new GameObject("LaserDials").AddComponent<LaserDials>();

            foreach (FieldInfo field in typeof(global::Main).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.FieldType == typeof(GameObject))
                {
                    field.SetValue(this.Main, Widget(field.Name));
                }
                else if (field.FieldType == typeof(UIButton))
                {
                    field.SetValue(this.Main, Widget(field.Name).GetComponent<UIButton>());
                }
                else if (field.FieldType == typeof(UILabel))
                {
                    GameObject label = new GameObject(field.Name);
                    field.SetValue(this.Main, label.AddComponent<UILabel>());
                    label.AddComponent<TweenAlpha>();
                }
                else if (field.FieldType == typeof(Transform))
                {
                    field.SetValue(this.Main, new GameObject(field.Name).transform);
                }
                else if (field.FieldType == typeof(Material))
                {
                    field.SetValue(this.Main, new Material());
                }
                else if (field.FieldType == typeof(LaserDials))
                {
                    field.SetValue(this.Main, this.LaserDials);
                }
                else if (field.FieldType == typeof(GameObject[]))
                {
                    field.SetValue(this.Main, new GameObject[0]);
                }
            }
        }

        // A panel, popup or button: inactive until the app shows it.
        static GameObject Widget(string name)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<UIButton>();
            go.AddComponent<BoxCollider>();
            go.AddComponent<UISprite>();
            go.AddComponent<TweenAlpha>();
            if (System.Array.IndexOf(SlidingPopups, name) >= 0)
            {
                go.AddComponent<TweenOffset>();
            }
            go.SetActive(false);
            return go;
        }

        public void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line == "quit")
                {
                    break;
                }
                this.Execute(line);
            }
            System.Console.WriteLine("> quit");
            Engine.Broadcast("OnApplicationQuit");
        }

        public void Execute(string line)
        {
            System.Console.WriteLine("> " + line);
            string[] words = line.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            try
            {
                this.Command(words, line);
            }
            catch (System.Exception e) when (e is System.FormatException || e is System.IndexOutOfRangeException)
            {
                System.Console.WriteLine("bad command: " + line);
            }
            this.ReportScreen();
        }

        void Command(string[] words, string line)
        {
            switch (words[0])
            {
                case "tap":
                    this.Tap(words[1], words.Length > 2 ? words[2] : null);
                    break;
                case "wait":
                    int frames = (int)System.Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / Engine.FrameTime);
                    for (int i = 0; i < frames; i++)
                    {
                        Engine.Frame();
                        this.ReportScreen();
                    }
                    break;
                case "type":
                    if (TouchScreenKeyboard.current != null)
                    {
                        TouchScreenKeyboard.current.text = line.Substring(line.IndexOf("type") + 4).Trim();
                        TouchScreenKeyboard.current.done = true;
                    }
                    break;
                case "spot":
                    LaserWorld.SetSpot(Role(words[1]), float.Parse(words[2], CultureInfo.InvariantCulture));
                    break;
                case "rotate":
                    LaserWorld.angle = float.Parse(words[1], CultureInfo.InvariantCulture);
                    break;
                case "battery":
                    foreach (LaserUnit unit in LaserWorld.units.FindAll(u => u.role == Role(words[1])))
                    {
                        unit.battery = int.Parse(words[2]);
                        unit.charging = System.Array.IndexOf(words, "charging") > 2;
                        unit.batteryWarning = System.Array.IndexOf(words, "warning") > 2;
                    }
                    break;
                case "unit":
                    EvnelioBluetooth.SetUnitPower(Role(words[1]), OnOff(words[2]));
                    break;
                case "bluetooth":
                    EvnelioBluetooth.SetBluetooth(OnOff(words[1]));
                    break;
                case "pause":
                    Engine.Broadcast("OnApplicationPause", true);
                    break;
                case "resume":
                    Engine.Broadcast("OnApplicationPause", false);
                    break;
                case "show":
                    this.Show();
                    break;
                default:
                    System.Console.WriteLine("unknown command: " + line);
                    break;
            }
        }

        static string Role(string word)
        {
            if (word != "M" && word != "S") throw new System.FormatException();
            return word;
        }

        static bool OnOff(string word)
        {
            if (word != "on" && word != "off") throw new System.FormatException();
            return word == "on";
        }

        void Tap(string methodName, string fieldName)
        {
            MethodInfo method = typeof(global::Main).GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
            if (method == null)
            {
                System.Console.WriteLine("no button calls " + methodName);
                return;
            }
            object[] args = new object[method.GetParameters().Length];
            if (args.Length == 1)
            {
                FieldInfo field = typeof(global::Main).GetField(fieldName ?? string.Empty);
                if (field == null)
                {
                    System.Console.WriteLine("no object " + fieldName);
                    return;
                }
                args[0] = field.GetValue(this.Main);
            }
            try
            {
                method.Invoke(this.Main, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log("Exception in Main." + methodName + ": " + e.InnerException);
            }
        }

        void ReportScreen()
        {
            if (this.Model.ActiveScreen != this.shownScreen)
            {
                this.shownScreen = this.Model.ActiveScreen;
                System.Console.WriteLine("screen: " + this.shownScreen.Id);
            }
        }

        public void Show()
        {
            System.Console.WriteLine("screen: " + (this.Model.ActiveScreen == null ? "none" : this.Model.ActiveScreen.Id.ToString()));
            FieldInfo[] fields = typeof(global::Main).GetFields(BindingFlags.Public | BindingFlags.Instance);
            List<string> shown = new List<string>();
            foreach (FieldInfo field in fields)
            {
                UILabel label = field.GetValue(this.Main) as UILabel;
                if (label != null && !string.IsNullOrEmpty(label.text))
                {
                    System.Console.WriteLine("label " + field.Name + ": " + label.text);
                }
            }
            foreach (FieldInfo field in fields)
            {
                GameObject go = field.GetValue(this.Main) as GameObject;
                if (go == null) continue;
                UISprite sprite = go.GetComponent<UISprite>();
                if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName))
                {
                    System.Console.WriteLine("sprite " + field.Name + ": " + sprite.spriteName);
                }
                if (IsShown(go))
                {
                    shown.Add(field.Name);
                }
            }
            System.Console.WriteLine("active: " + string.Join(" ", shown));
        }

        // Active, not faded to alpha 0 and not slid back by its TweenOffset.
        public static bool IsShown(GameObject go)
        {
            UIWidget widget = go.GetComponent<UIWidget>();
            TweenOffset offset = go.GetComponent<TweenOffset>();
            return go.activeSelf && (widget == null || widget.alpha > 0f) && (offset == null || offset.tweenFactor > 0f);
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            TextReader input = args.Length > 0 ? File.OpenText(args[0]) : System.Console.In;
            new Player().Run(input);
        }
    }
}
