// Stand-in for InControl (a paid Unity asset), written from its callers in src/: MenuKeyboardProfile,
// GameKeyboardProfile, MainMenuController, PlayerController, TradeController, StashController and GameController.
using UnityEngine;

namespace InControl
{
	/// <summary>
	/// A raw input value, read once per update by the device that owns the mapping.
	/// </summary>
	public abstract class InputControlSource
	{
		/// <summary>
		/// The current value, from -1 to 1.
		/// </summary>
		public abstract float GetValue();
	}

	/// <summary>
	/// 1 while any of its keys is held, else 0.
	/// </summary>
	internal class KeyCodeButtonSource : InputControlSource
	{
		private KeyCode[] m_keys;

		public KeyCodeButtonSource(KeyCode[] keys)
		{
			m_keys = keys ?? new KeyCode[0];
		}

		public override float GetValue()
		{
			foreach (KeyCode key in m_keys)
			{
				if (Input.GetKey(key))
				{
					return 1.0f;
				}
			}
			return 0.0f;
		}
	}

	/// <summary>
	/// -1 while the negative key is held, +1 while the positive one is, 0 for both or neither.
	/// </summary>
	internal class KeyCodeAxisSource : InputControlSource
	{
		private KeyCode m_negative;
		private KeyCode m_positive;

		public KeyCodeAxisSource(KeyCode negative, KeyCode positive)
		{
			m_negative = negative;
			m_positive = positive;
		}

		public override float GetValue()
		{
			float value = 0.0f;
			if (Input.GetKey(m_negative))
			{
				value -= 1.0f;
			}
			if (Input.GetKey(m_positive))
			{
				value += 1.0f;
			}
			return value;
		}
	}
}
