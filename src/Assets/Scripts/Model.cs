/// <summary>
/// Holds the app's navigation state and user settings: a fixed array of screens indexed by
/// DisplayScreenId, the active screen, and the length unit, autosave and inclinometer flags loaded
/// from PersistentUserPreferences in Awake. Setting ActiveScreen wraps the change in
/// MainController's ActiveScreenWillChange and ActiveScreenDidChange calls and records the old
/// screen as PreviousScreen, so MainController must be assigned before Start shows the start
/// screen. Numpad presses edit the active distance screen's text, and OK parses it with the
/// invariant culture, stores it in millimetres and moves on. Inches appear only on the way in and
/// out.
/// </summary>
public class Model : UnityEngine.MonoBehaviour
{
    public const string ALBUM_NAME = "LaserDials";
    const double MM_PER_INCH = 25.4;

    public MainController MainController { get; set; }
    public bool InclinometersOn { get; set; }
    public bool Autosave { get; set; }
    public string MachineName { get; set; }
    /// <summary>
    /// Set when OK is accepted on the C2M screen; nothing in this class clears it.
    /// </summary>
    public bool c2mEntered;

    MenuScreen startScreen;
    public DistanceInputScreen distanceS2MScreen;
    public DistanceInputScreen distanceC2MScreen;
    public DistanceInputScreen distanceM2FScreen;
    public DistanceInputScreen distanceF2FScreen;
    MenuScreen machineNameScreen;
    public MenuScreen reviewScreen;
    public DisplayScreen softfootScreen;

    // Every screen, in the order of DisplayScreenId: MoveToNextScreen walks this list.
    DisplayScreen[] screens;
    DisplayScreen activeScreen;
    LengthUnit displayLengthUnit;

    /// <summary>
    /// Setting the unit refreshes the GUI at once but does not store it; SaveSettingsToUserProfile
    /// writes it to preferences.
    /// </summary>
    public LengthUnit DisplayLenghtUnit
    {
        get { return this.displayLengthUnit; }
        set
        {
            this.displayLengthUnit = value;
            this.MainController.RefreshGUI();
        }
    }

    /// <summary>
    /// Read from preferences on every access; this class never sets it.
    /// </summary>
    public bool FirstTimeAppIsRunning
    {
        get { return PersistentUserPreferences.getFirstTimeAppIsRunning(); }
    }

    public DisplayScreen PreviousScreen { get; private set; }

    public DisplayScreen ActiveScreen
    {
        get { return this.activeScreen; }
        set
        {
            // The controller is told before the field changes, so ActiveScreenWillChange still
            // sees the old screen as ActiveScreen; assigning the screen that is already active
            // still fires both calls and makes PreviousScreen equal to it.
            DisplayScreen oldScreen = this.activeScreen;
            this.MainController.ActiveScreenWillChange(oldScreen);
            this.PreviousScreen = oldScreen;
            this.activeScreen = value;
            this.MainController.ActiveScreenDidChange(value);
        }
    }

    void Awake()
    {
        this.startScreen = new MenuScreen(DisplayScreenId.Start, new UnityEngine.Vector3(0f, 12f, -45f));
        this.distanceS2MScreen = new DistanceInputScreen(DisplayScreenId.S2M, new UnityEngine.Vector3(-6f, 3f, -12f));
        this.distanceC2MScreen = new DistanceInputScreen(DisplayScreenId.C2M, new UnityEngine.Vector3(-2f, 3f, -12f));
        this.distanceM2FScreen = new DistanceInputScreen(DisplayScreenId.M2F, new UnityEngine.Vector3(4f, 3f, -12f));
        this.distanceF2FScreen = new DistanceInputScreen(DisplayScreenId.F2F, new UnityEngine.Vector3(9f, 3f, -12f));
        this.machineNameScreen = new MenuScreen(DisplayScreenId.MachineName, new UnityEngine.Vector3(0f, 12f, -45f));
        this.reviewScreen = new MenuScreen(DisplayScreenId.Review, new UnityEngine.Vector3(0f, 12f, -45f));
        this.softfootScreen = new DisplayScreen(DisplayScreenId.Softfoot, new UnityEngine.Vector3(8f, 5f, -30f));

        // Array position must equal the DisplayScreenId value, because MoveToNextScreen and
        // StartDialReadings index this array by casting the id.
        this.screens = new DisplayScreen[] {
            this.startScreen,
            this.distanceS2MScreen,
            this.distanceC2MScreen,
            this.distanceM2FScreen,
            this.distanceF2FScreen,
            this.machineNameScreen,
            this.reviewScreen,
            new DisplayScreen(DisplayScreenId.Dials9oclock, new UnityEngine.Vector3(0f, 8f, -30f)),
            new DisplayScreen(DisplayScreenId.Dials12oclock, new UnityEngine.Vector3(0f, 8f, -30f)),
            new DisplayScreen(DisplayScreenId.Dials3oclock, new UnityEngine.Vector3(0f, 8f, -30f)),
            new DisplayScreen(DisplayScreenId.Result, new UnityEngine.Vector3(0f, 12f, -45f)),
            new DisplayScreen(DisplayScreenId.Shims, new UnityEngine.Vector3(0f, 12f, -45f)),
            new DisplayScreen(DisplayScreenId.Alignment, new UnityEngine.Vector3(0f, 12f, -45f)),
            this.softfootScreen,
        };

        this.MachineName = string.Empty;
        // The backing field is set instead of the property, whose setter calls
        // MainController.RefreshGUI and would need MainController already assigned during Awake.
        this.displayLengthUnit = PersistentUserPreferences.getLengthUnit();
        this.Autosave = PersistentUserPreferences.getAutosave();
        this.InclinometersOn = PersistentUserPreferences.getInclinometersOn();
    }

    void Start()
    {
        this.ActiveScreen = this.startScreen;
        this.MainController.ModelDidFinishAwake();
    }

    public void SaveSettingsToUserProfile()
    {
        PersistentUserPreferences.setLengthUnit(this.DisplayLenghtUnit);
        PersistentUserPreferences.setAutosave(this.Autosave);
        PersistentUserPreferences.setInclinometersOn(this.InclinometersOn);
    }

    public void MoveToNextScreen()
    {
        // Softfoot sits after Alignment but leads back to review; any screen before Alignment
        // steps to the next array entry, e.g. S2M to C2M, and Alignment itself stays put.
        if (this.ActiveScreen.Id == DisplayScreenId.Softfoot)
        {
            this.ActiveScreen = this.reviewScreen;
        }
        else if (this.ActiveScreen.Id < DisplayScreenId.Alignment)
        {
            this.ActiveScreen = this.screens[(int)this.ActiveScreen.Id + 1];
        }
    }

    public void StartMeasurement()
    {
        // Only the start and review screens can begin a measurement; elsewhere the call does
        // nothing.
        if (this.ActiveScreen.Id == DisplayScreenId.Start || this.ActiveScreen.Id == DisplayScreenId.Review)
        {
            this.ActiveScreen = this.distanceS2MScreen;
        }
    }

    public void StartDialReadings()
    {
        this.ActiveScreen = this.screens[(int)DisplayScreenId.Dials9oclock];
    }

    public void ReturnToReview()
    {
        this.ActiveScreen = this.reviewScreen;
    }

    public void ReturnToStart()
    {
        this.ActiveScreen = this.startScreen;
    }

    public void processNumpadButtonPressed(NumpadButton button)
    {
        // Null when the active screen takes no distance entry.
        DistanceInputScreen screen = this.ActiveScreen as DistanceInputScreen;

        if (button == NumpadButton.OK)
        {
            if (screen == null)
            {
                this.MoveToNextScreen();
            }
            else if (this.shouldDisplayNumpadOKButton())
            {
                double entry = double.Parse(screen.DistanceString, System.Globalization.CultureInfo.InvariantCulture);
                // Stored in millimetres: an imperial entry of 2.5 becomes 63.5; any other unit,
                // UNKNOWN included, is taken as millimetres already.
                screen.DistanceMm = (this.DisplayLenghtUnit == LengthUnit.IMPERIAL) ? entry * MM_PER_INCH : entry;
                screen.measurementTaken = true;
                if (screen.Id == DisplayScreenId.C2M)
                {
                    this.c2mEntered = true;
                }
                this.MoveToNextScreen();
            }
            return;
        }

        if (screen == null)
        {
            return;
        }

        string entryString = screen.DistanceString ?? string.Empty;
        // The flag is dropped on the next key; if that key is a digit (any button up to NINE) the
        // old text is discarded first, so typing replaces the shown value while C, backspace,
        // point and sign edit it.
        if (screen.willClearEntryIfNumpadButtonIsPressed)
        {
            screen.willClearEntryIfNumpadButtonIsPressed = false;
            if (button <= NumpadButton.NINE)
            {
                entryString = string.Empty;
            }
        }

        switch (button)
        {
            case NumpadButton.C:
                entryString = string.Empty;
                break;
            case NumpadButton.BACKSPACE:
                if (entryString.Length > 0)
                {
                    entryString = entryString.Substring(0, entryString.Length - 1);
                }
                break;
            case NumpadButton.POINT:
                if (!entryString.Contains("."))
                {
                    // A point is added only once; an empty entry becomes "0." and a lone minus
                    // becomes "-0.".
                    entryString = ((entryString.Length == 0 || entryString == "-") ? entryString + "0" : entryString) + ".";
                }
                break;
            case NumpadButton.POSITIVE_NEGATIVE:
                // Toggles a leading minus even on an empty entry, which becomes "-".
                entryString = entryString.StartsWith("-") ? entryString.Substring(1) : "-" + entryString;
                break;
            default:
                // Any other button appends its enum value as text, so a button whose value is 7
                // appends "7".
                entryString += ((int)button).ToString();
                break;
        }

        screen.DistanceString = entryString;
        this.MainController.RefreshGUI();
    }

    public string getDistanceString()
    {
        DistanceInputScreen screen = this.ActiveScreen as DistanceInputScreen;
        return (screen == null || screen.DistanceString == null) ? string.Empty : screen.DistanceString;
    }

    public bool shouldDisplayNumpadOKButton()
    {
        DistanceInputScreen screen = this.ActiveScreen as DistanceInputScreen;
        double entry;
        // Null, "" and "-" fail to parse, so OK stays hidden; "5." and "-0." parse.
        if (screen == null || !double.TryParse(screen.DistanceString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out entry))
        {
            return false;
        }
        // Only S2M demands a positive value; other distances may be zero or negative, e.g. -12 on
        // C2M is accepted.
        return screen.Id != DisplayScreenId.S2M || entry > 0;
    }

    public float formatDistanceNumerical(double mm)
    {
        // 25.4 mm gives 1 in imperial; any other unit returns the millimetres unchanged, narrowed
        // to float.
        if (this.DisplayLenghtUnit == LengthUnit.IMPERIAL)
        {
            return (float)(mm / MM_PER_INCH);
        }
        return (float)mm;
    }

    public string measuredDistanceDisplay(DistanceInputScreen screen)
    {
        if (!screen.measurementTaken)
        {
            // Dashes until OK has been accepted on that screen, before which DistanceMm is still
            // NaN.
            return "-----";
        }
        // Imperial shows two decimals, metric at most one, using the current culture's separator:
        // 63.5 mm reads "2.50 in" or "63.5 mm", and 100 mm reads "100 mm".
        if (this.DisplayLenghtUnit == LengthUnit.IMPERIAL)
        {
            return this.formatDistanceNumerical(screen.DistanceMm).ToString("0.00") + " in";
        }
        return this.formatDistanceNumerical(screen.DistanceMm).ToString("0.#") + " mm";
    }
}
