/// <summary>
/// A screen's identity and the camera position used for it, plus a Target object assigned from
/// outside.
/// </summary>
public class DisplayScreen
{
    public DisplayScreenId Id { get; private set; }
    public UnityEngine.Vector3 CameraPosition { get; private set; }
    public UnityEngine.GameObject Target { get; set; }

    public DisplayScreen(DisplayScreenId id, UnityEngine.Vector3 cameraPosition)
    {
        this.Id = id;
        this.CameraPosition = cameraPosition;
    }
}
