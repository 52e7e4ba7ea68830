// Stand-in for InControl (a paid Unity asset), written from its callers in src/: MenuKeyboardProfile,
// GameKeyboardProfile, MainMenuController, PlayerController, TradeController, StashController and GameController.
using UnityEngine;

namespace InControl
{
	/// <summary>
	/// One control of a device: its value this update and whether it was just pressed or released.
	/// </summary>
	public class InputControl
	{
		/// <summary>
		/// A control counts as pressed when its magnitude is above this.
		/// </summary>
		private const float PressThreshold = 0.5f;

		private float m_value;
		private bool m_isPressed;
		private bool m_wasPressed;
		private bool m_wasReleased;

		public float Value { get { return m_value; } }
		public bool IsPressed { get { return m_isPressed; } }

		/// <summary>
		/// True only on the update where the control went from not pressed to pressed.
		/// </summary>
		public bool WasPressed { get { return m_wasPressed; } }

		/// <summary>
		/// True only on the update where the control went from pressed to not pressed.
		/// </summary>
		public bool WasReleased { get { return m_wasReleased; } }

		/// <summary>
		/// Takes this update's value. Returns true when the value differs from the last update's.
		/// </summary>
		internal bool UpdateWithValue(float value)
		{
			bool changed = value != m_value;
			bool wasPressedBefore = m_isPressed;

			m_value = value;
			m_isPressed = Mathf.Abs(value) > PressThreshold;
			m_wasPressed = m_isPressed && !wasPressedBefore;
			m_wasReleased = !m_isPressed && wasPressedBefore;
			return changed;
		}
	}
}
