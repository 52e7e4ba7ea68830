/*
 * An InControl device profile that maps keyboard keys onto the gamepad controls used in gameplay,
 * on Windows, Mac and Linux. Space and E both trigger Action1, Escape triggers Action2, Q triggers
 * Action3 and Tab triggers Action4. WASD and the arrow keys each drive the left stick, with two
 * mappings per axis.
 */
using System;
using UnityEngine;
using InControl;


public class GameKeyboardProfile : UnityInputDeviceProfile
{
	public GameKeyboardProfile()
	{
		Name = "Game Keyboard";
		Meta = "A keyboard combination profile for gameplay";

		SupportedPlatforms = new[]
		{
			"Windows",
			"Mac",
			"Linux"
		};

		// With full sensitivity and no dead zone, key axes keep their full range from -1 to 1.
		Sensitivity = 1.0f;
		LowerDeadZone = 0.0f;
		UpperDeadZone = 1.0f;

		ButtonMappings = new[]
		{
			new InputControlMapping
			{
				Handle = "A Action - Keyboard",
				Target = InputControlType.Action1,
				Source = KeyCodeButton( KeyCode.Space )
			},
                new InputControlMapping
                {
                    Handle = "A Action - Keyboard (Alternative)",
                    Target = InputControlType.Action1,
                    Source = KeyCodeButton(KeyCode.E)
                },
			
			new InputControlMapping
			{
				Handle = "B Action - Keyboard",
				Target = InputControlType.Action2,
				Source = KeyCodeButton( KeyCode.Escape )
			},
				new InputControlMapping
				{
					Handle = "X Action - Keyboard (Alternative)",
					Target = InputControlType.Action3,
					Source = KeyCodeButton( KeyCode.Q )
				},
                new InputControlMapping
                {
                    Handle = "Y Action - Keyboard (Alternative)",
                    Target = InputControlType.Action4,
                    Source = KeyCodeButton(KeyCode.Tab)
                }
		};

		AnalogMappings = new[]
		{
			new InputControlMapping
			{
				// KeyCodeAxis takes the negative key first. On X, A gives -1 and D gives +1; on Y,
				// S gives -1 and W gives +1. The arrow-key mappings follow the same order.
				Handle = "Move X",
				Target = InputControlType.LeftStickX,
				Source = KeyCodeAxis( KeyCode.A, KeyCode.D )
			},
			new InputControlMapping
			{
				Handle = "Move Y",
				Target = InputControlType.LeftStickY,
				Source = KeyCodeAxis( KeyCode.S, KeyCode.W )
			},
			
				new InputControlMapping
				{
					Handle = "Move X Alternate",
					Target = InputControlType.LeftStickX,
					Source = KeyCodeAxis( KeyCode.LeftArrow, KeyCode.RightArrow )
				},
				new InputControlMapping
				{
					Handle = "Move Y Alternate",
					Target = InputControlType.LeftStickY,
					Source = KeyCodeAxis( KeyCode.DownArrow, KeyCode.UpArrow )
				}
		};
	}
}
