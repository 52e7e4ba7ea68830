// Stand-in for InControl (a paid Unity asset), written from its callers in src/: MenuKeyboardProfile,
// GameKeyboardProfile, MainMenuController, PlayerController, TradeController, StashController and GameController.
using System;
using System.Collections.Generic;

namespace InControl
{
	/// <summary>
	/// Holds the attached devices and the one last used. Set up, updated and reset by InControlManager.
	/// </summary>
	public static class InputManager
	{
		private static List<InputDevice> s_devices = new List<InputDevice>();
		private static InputDevice s_activeDevice = InputDevice.Null;

		/// <summary>
		/// Raised with the new device when ActiveDevice changes.
		/// </summary>
		public static event Action<InputDevice> OnActiveDeviceChanged;

		/// <summary>
		/// The device last used: the first attached at setup, then whichever device had a control change
		/// in an update. InputDevice.Null when there is none.
		/// </summary>
		public static InputDevice ActiveDevice
		{
			get { return s_activeDevice; }
		}

		/// <summary>
		/// Starts afresh with no devices.
		/// </summary>
		internal static void Setup()
		{
			Reset();
		}

		/// <summary>
		/// Adds a device. The first one becomes the active device.
		/// </summary>
		internal static void AttachDevice(InputDevice device)
		{
			if (device == null || s_devices.Contains(device))
			{
				return;
			}
			s_devices.Add(device);
			if (s_activeDevice == InputDevice.Null)
			{
				SetActiveDevice(device);
			}
		}

		/// <summary>
		/// Updates every device once. The active device moves to a device whose controls changed,
		/// unless the active device's changed too.
		/// </summary>
		internal static void Update()
		{
			InputDevice changedDevice = null;
			bool activeChanged = false;
			foreach (InputDevice device in s_devices)
			{
				if (device.Update())
				{
					if (device == s_activeDevice)
					{
						activeChanged = true;
					}
					else if (changedDevice == null)
					{
						changedDevice = device;
					}
				}
			}

			if (changedDevice != null && !activeChanged)
			{
				SetActiveDevice(changedDevice);
			}
		}

		/// <summary>
		/// Clears the devices, puts ActiveDevice back to Null and drops every OnActiveDeviceChanged
		/// subscriber (the scripts that subscribed went with their scene).
		/// </summary>
		internal static void Reset()
		{
			s_devices.Clear();
			s_activeDevice = InputDevice.Null;
			OnActiveDeviceChanged = null;
		}

		private static void SetActiveDevice(InputDevice device)
		{
			if (device == s_activeDevice)
			{
				return;
			}
			s_activeDevice = device;
			if (OnActiveDeviceChanged != null)
			{
				OnActiveDeviceChanged(device);
			}
		}
	}
}
