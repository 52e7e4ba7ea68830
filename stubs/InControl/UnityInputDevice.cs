// Stand-in for InControl (a paid Unity asset), written from its callers in src/: MenuKeyboardProfile,
// GameKeyboardProfile, MainMenuController, PlayerController, TradeController, StashController and GameController.
using UnityEngine;

namespace InControl
{
	/// <summary>
	/// A device made from a profile, reading all its mappings once per update.
	/// </summary>
	public class UnityInputDevice : InputDevice
	{
		private UnityInputDeviceProfile m_profile;

		public UnityInputDevice(UnityInputDeviceProfile profile)
			: base(profile.Name)
		{
			m_profile = profile;
		}

		protected override void ReadValues(float[] values)
		{
			ReadMappings(m_profile.ButtonMappings, false, values);
			ReadMappings(m_profile.AnalogMappings, true, values);
		}

		/// <summary>
		/// Where several mappings share a target, the value with the largest magnitude wins.
		/// </summary>
		private void ReadMappings(InputControlMapping[] mappings, bool analog, float[] values)
		{
			if (mappings == null)
			{
				return;
			}

			foreach (InputControlMapping mapping in mappings)
			{
				if (mapping == null || mapping.Source == null)
				{
					continue;
				}
				int target = (int)mapping.Target;
				if (target < 0 || target >= values.Length)
				{
					continue;
				}

				float value = mapping.Source.GetValue();
				if (analog)
				{
					value = m_profile.ProcessAnalogValue(value);
				}

				if (Mathf.Abs(value) > Mathf.Abs(values[target]))
				{
					values[target] = value;
				}
			}
		}
	}
}
