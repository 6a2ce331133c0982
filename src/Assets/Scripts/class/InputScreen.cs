public class InputScreen : DisplayScreen
{
    // Set when the screen is shown: the first numpad key then replaces the previous entry.
    public bool willClearEntryIfNumpadButtonIsPressed;

    public InputScreen(DisplayScreenId id, UnityEngine.Vector3 cameraPosition) : base(id, cameraPosition)
    {
    }
}
