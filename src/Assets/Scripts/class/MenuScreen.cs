public class MenuScreen : DisplayScreen
{
    public MenuScreen(DisplayScreenId id, UnityEngine.Vector3 cameraPosition) : base(id, cameraPosition)
    {
    }
}
