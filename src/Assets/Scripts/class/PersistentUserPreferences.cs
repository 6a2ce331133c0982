/// <summary>
/// Reads and writes the app's settings in Unity PlayerPrefs, each under its own key, storing
/// booleans as 1 or 0 and the length unit as its enum value. Defaults apply when a key was never
/// written: UNKNOWN unit, first run true, autosave and inclinometers off. Only a stored 1 reads as
/// true, so any other integer gives false.
/// </summary>
public static class PersistentUserPreferences
{
    const string LENGTH_UNIT_KEY = "LengthUnit";
    const string FIRST_TIME_KEY = "FirstTimeAppIsRunning";
    const string AUTOSAVE_KEY = "Autosave";
    const string INCLINOMETERS_KEY = "InclinometersOn";

    public static LengthUnit getLengthUnit()
    {
        return (LengthUnit)UnityEngine.PlayerPrefs.GetInt(LENGTH_UNIT_KEY, (int)LengthUnit.UNKNOWN);
    }

    public static void setLengthUnit(LengthUnit unit)
    {
        UnityEngine.PlayerPrefs.SetInt(LENGTH_UNIT_KEY, (int)unit);
    }

    public static bool getFirstTimeAppIsRunning()
    {
        return UnityEngine.PlayerPrefs.GetInt(FIRST_TIME_KEY, 1) == 1;
    }

    public static void setFirstTimeAppIsRunning(bool firstTime)
    {
        UnityEngine.PlayerPrefs.SetInt(FIRST_TIME_KEY, firstTime ? 1 : 0);
    }

    public static bool getAutosave()
    {
        return UnityEngine.PlayerPrefs.GetInt(AUTOSAVE_KEY, 0) == 1;
    }

    public static void setAutosave(bool autosave)
    {
        UnityEngine.PlayerPrefs.SetInt(AUTOSAVE_KEY, autosave ? 1 : 0);
    }

    public static bool getInclinometersOn()
    {
        return UnityEngine.PlayerPrefs.GetInt(INCLINOMETERS_KEY, 0) == 1;
    }

    public static void setInclinometersOn(bool inclinometersOn)
    {
        UnityEngine.PlayerPrefs.SetInt(INCLINOMETERS_KEY, inclinometersOn ? 1 : 0);
    }
}
