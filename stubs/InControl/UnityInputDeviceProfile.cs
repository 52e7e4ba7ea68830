// Stand-in for InControl (a paid Unity asset), written from its callers in src/: MenuKeyboardProfile,
// GameKeyboardProfile, MainMenuController, PlayerController, TradeController, StashController and GameController.
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace InControl
{
	/// <summary>
	/// Describes a device: its mappings, the platforms it works on, and how analog values are scaled.
	/// Subclasses fill it in their constructor.
	/// </summary>
	public class UnityInputDeviceProfile
	{
		public string Name { get; protected set; }
		public string Meta { get; protected set; }

		/// <summary>
		/// The platforms the profile works on: "Windows", "Mac" or "Linux".
		/// </summary>
		public string[] SupportedPlatforms { get; protected set; }

		/// <summary>
		/// Analog values are multiplied by this after the dead zones.
		/// </summary>
		public float Sensitivity { get; protected set; }

		/// <summary>
		/// Analog magnitudes below this read as 0.
		/// </summary>
		public float LowerDeadZone { get; protected set; }

		/// <summary>
		/// Analog magnitudes from here up read as 1.
		/// </summary>
		public float UpperDeadZone { get; protected set; }

		public InputControlMapping[] ButtonMappings { get; protected set; }
		public InputControlMapping[] AnalogMappings { get; protected set; }

		public UnityInputDeviceProfile()
		{
			Name = "";
			Meta = "";
			SupportedPlatforms = new string[0];
			Sensitivity = 1.0f;
			LowerDeadZone = 0.0f;
			UpperDeadZone = 1.0f;
			ButtonMappings = new InputControlMapping[0];
			AnalogMappings = new InputControlMapping[0];
		}

		/// <summary>
		/// True when SupportedPlatforms names the operating system this runs on.
		/// </summary>
		public bool IsSupportedOnThisPlatform
		{
			get
			{
				string platform = CurrentPlatform();
				if (platform == null || SupportedPlatforms == null)
				{
					return false;
				}
				return Array.IndexOf(SupportedPlatforms, platform) >= 0;
			}
		}

		/// <summary>
		/// A button source reading 1 while any of the keys is held.
		/// </summary>
		protected static InputControlSource KeyCodeButton(params KeyCode[] keys)
		{
			return new KeyCodeButtonSource(keys);
		}

		/// <summary>
		/// An axis source reading -1 for the negative key and +1 for the positive one.
		/// </summary>
		protected static InputControlSource KeyCodeAxis(KeyCode negative, KeyCode positive)
		{
			return new KeyCodeAxisSource(negative, positive);
		}

		/// <summary>
		/// Passes an analog value through the dead zones, keeping its sign, then scales it by
		/// Sensitivity, clamped to -1..1.
		/// </summary>
		internal float ProcessAnalogValue(float value)
		{
			float magnitude = Mathf.Abs(value);
			if (magnitude < LowerDeadZone)
			{
				return 0.0f;
			}

			float range = UpperDeadZone - LowerDeadZone;
			float scaled = range > 0.0f ? Mathf.Clamp((magnitude - LowerDeadZone) / range, 0.0f, 1.0f) : 1.0f;
			return Mathf.Clamp(Mathf.Sign(value) * scaled * Sensitivity, -1.0f, 1.0f);
		}

		private static string CurrentPlatform()
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				return "Windows";
			}
			if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
			{
				return "Mac";
			}
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				return "Linux";
			}
			return null;
		}
	}
}
