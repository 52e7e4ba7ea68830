// Stand-in for InControl (a paid Unity asset), written from its callers in src/: MenuKeyboardProfile,
// GameKeyboardProfile, MainMenuController, PlayerController, TradeController, StashController and GameController.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace InControl
{
	/// <summary>
	/// The scene object that runs InputManager: sets it up with the named profiles when enabled, updates
	/// its devices each frame, and resets it when disabled or destroyed. Made first in a scene, so its
	/// Update runs before the other scripts'.
	/// </summary>
	public class InControlManager : MonoBehaviour
	{
		/// <summary>
		/// Class names of the profiles to attach a device for, e.g. "MenuKeyboardProfile".
		/// </summary>
		public List<string> customProfiles = new List<string>();

		void OnEnable()
		{
			InputManager.Setup();

			if (customProfiles == null)
			{
				return;
			}

			foreach (string profileName in customProfiles)
			{
				Type profileType = FindType(profileName);
				if (profileType == null || !typeof(UnityInputDeviceProfile).IsAssignableFrom(profileType))
				{
					Debug.Log("InControlManager: no profile class named " + profileName);
					continue;
				}

				UnityInputDeviceProfile profile = (UnityInputDeviceProfile)Activator.CreateInstance(profileType);
				if (profile.IsSupportedOnThisPlatform)
				{
					InputManager.AttachDevice(new UnityInputDevice(profile));
				}
			}
		}

		void Update()
		{
			InputManager.Update();
		}

		void OnDisable()
		{
			InputManager.Reset();
		}

		void OnDestroy()
		{
			InputManager.Reset();
		}

		/// <summary>
		/// The named type from any loaded assembly, or null.
		/// </summary>
		private static Type FindType(string typeName)
		{
			if (string.IsNullOrEmpty(typeName))
			{
				return null;
			}

			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(typeName, false);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}
	}
}
