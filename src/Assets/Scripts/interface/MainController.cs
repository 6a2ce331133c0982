using UnityEngine;

/// <summary>
/// An implementer must provide all four callbacks; the interface holds no state.
/// </summary>
public interface MainController {

    // Description: This function is called when there is a new active screen.
    // This should be used to prepare screen so its correctly aligned and formated when displayed.
	void ActiveScreenWillChange(DisplayScreen screen);

    // Description: This function is called when the active screen is removed.
    // This should be used to update the global model with data from the active screne.
    // It is important that no other manager touches the model while its active.
	void ActiveScreenDidChange(DisplayScreen screen);

    /*
     * This function is called when the model has finished its awake.
     * All components able to run some code after the controller has awoke, can have an object that can be registered to the controller,
     * and be informed when the model is awake.
     */
    void ModelDidFinishAwake();

    void RefreshGUI();
}
