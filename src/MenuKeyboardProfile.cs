/*
 * An InControl device profile for menu navigation on desktop keyboards. Return selects as Action1
 * and Escape cancels as Action2. W or Up Arrow drives DPadUp, and S or Down Arrow drives DPadDown.
 * This constructor sets no analog mappings.
 */
using UnityEngine;
using InControl;

public class MenuKeyboardProfile : UnityInputDeviceProfile
{
	public MenuKeyboardProfile()
	{
		Name = "Menu Keyboard";
		Meta = "A keyboard combination profile for the main menu";

		SupportedPlatforms = new[]
		{
			"Windows",
			"Mac",
			"Linux"
		};

		// Full sensitivity and no dead zone, as in the gameplay keyboard profile.
		Sensitivity = 1.0f;
		LowerDeadZone = 0.0f;
		UpperDeadZone = 1.0f;

		ButtonMappings = new[]
		{
			new InputControlMapping
			{
				Handle = "Select - Keyboard",
				Target = InputControlType.Action1,
				Source = KeyCodeButton( KeyCode.Return )
			},
			
			new InputControlMapping
			{
				Handle = "Cancel - Keyboard",
				Target = InputControlType.Action2,
				Source = KeyCodeButton( KeyCode.Escape )
			},
					
			new InputControlMapping
			{
				Handle = "DPad Up - Keyboard",
				Target = InputControlType.DPadUp,
				Source = KeyCodeButton( KeyCode.W )
			},
					new InputControlMapping
					{
						Handle = "DPad Up - Keyboard (Alt)",
						Target = InputControlType.DPadUp,
						Source = KeyCodeButton( KeyCode.UpArrow )
					},
					new InputControlMapping
					{
						Handle = "DPad Down - Keyboard",
						Target = InputControlType.DPadDown,
						Source = KeyCodeButton( KeyCode.S )
					},
						new InputControlMapping
						{
							Handle = "DPad Down - Keyboard (Alt)",
							Target = InputControlType.DPadDown,
							Source = KeyCodeButton( KeyCode.DownArrow )
						}
		};

	}
}
