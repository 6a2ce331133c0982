using UnityEngine;

namespace AnimationOrTween
{
	// Trigger condition -- when something happens (per collider)
	public enum Trigger
	{
		/// <summary>
		/// Values are implicit from 0, so inserting a member renumbers every member after it.
		/// </summary>
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
	    OnActivate,
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,
	    OnSelect,
		OnSelectTrue,
		OnSelectFalse,
	}

	// Tween direction -- dictates what happens if the tween is currently playing but we want it the other way around.
	public enum Direction
	{
		Reverse	= -1,	// This tween is currently playing, and we want it to play in the opposite direction
		Toggle	= 0,	// This tween is currently playing, and we want it to stop
		Forward	= 1,	// This tween is currently playing, and we want it to keep playing in the same direction
	}

	// Enable condition -- whether an object should be enabled or not
	public enum EnableCondition
	{
		DoNothing,
		EnableThenPlay,
	}

	// Disable condition -- whether an object should be disabled or not
	public enum DisableCondition
	{
		/// <summary>
		/// -1 and 1 match the signs of Direction.Reverse and Direction.Forward.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable		=  0,
		DisableAfterForward =  1,
	}
}
