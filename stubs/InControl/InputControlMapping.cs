// Stand-in for InControl (a paid Unity asset), written from its callers in src/: MenuKeyboardProfile,
// GameKeyboardProfile, MainMenuController, PlayerController, TradeController, StashController and GameController.
namespace InControl
{
	/// <summary>
	/// Ties one source of input to one control of a device.
	/// </summary>
	public class InputControlMapping
	{
		/// <summary>
		/// A readable name for the mapping.
		/// </summary>
		public string Handle;

		/// <summary>
		/// The control this mapping drives. Several mappings may share a target.
		/// </summary>
		public InputControlType Target;

		/// <summary>
		/// Where the value comes from.
		/// </summary>
		public InputControlSource Source;
	}
}
