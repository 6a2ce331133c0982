/// <summary>
/// A distance screen's typed text, its value in millimetres (NaN until accepted), and whether OK
/// accepted it.
/// </summary>
public class DistanceInputScreen : InputScreen
{
    public double DistanceMm = double.NaN;
    public string DistanceString;
    public bool measurementTaken;

    public DistanceInputScreen(DisplayScreenId id, UnityEngine.Vector3 cameraPosition) : base(id, cameraPosition)
    {
    }
}
