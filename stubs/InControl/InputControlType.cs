// Stand-in for InControl (a paid Unity asset), written from its callers in src/: MenuKeyboardProfile,
// GameKeyboardProfile, MainMenuController, PlayerController, TradeController, StashController and GameController.
namespace InControl
{
	/// <summary>
	/// The controls of a device that a mapping can drive.
	/// </summary>
	public enum InputControlType
	{
		Action1,
		Action2,
		Action3,
		Action4,
		DPadUp,
		DPadDown,
		DPadLeft,
		DPadRight,
		LeftStickX,
		LeftStickY,
		Count
	}
}
