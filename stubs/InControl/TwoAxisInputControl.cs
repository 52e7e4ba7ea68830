// Stand-in for InControl (a paid Unity asset), written from its callers in src/: MenuKeyboardProfile,
// GameKeyboardProfile, MainMenuController, PlayerController, TradeController, StashController and GameController.
using UnityEngine;

namespace InControl
{
	/// <summary>
	/// A direction made of two axes, with each of its four halves as a control of its own.
	/// </summary>
	public class TwoAxisInputControl
	{
		private float m_x;
		private float m_y;
		private InputControl m_up = new InputControl();
		private InputControl m_down = new InputControl();
		private InputControl m_left = new InputControl();
		private InputControl m_right = new InputControl();

		/// <summary>
		/// -1 (left) to 1 (right).
		/// </summary>
		public float X { get { return m_x; } }

		/// <summary>
		/// -1 (down) to 1 (up).
		/// </summary>
		public float Y { get { return m_y; } }

		public InputControl Up { get { return m_up; } }
		public InputControl Down { get { return m_down; } }
		public InputControl Left { get { return m_left; } }
		public InputControl Right { get { return m_right; } }

		/// <summary>
		/// Takes this update's axes. Returns true when either differs from the last update's.
		/// </summary>
		internal bool UpdateWithAxes(float x, float y)
		{
			bool changed = x != m_x || y != m_y;
			m_x = x;
			m_y = y;

			m_up.UpdateWithValue(Mathf.Max(0.0f, y));
			m_down.UpdateWithValue(Mathf.Max(0.0f, -y));
			m_left.UpdateWithValue(Mathf.Max(0.0f, -x));
			m_right.UpdateWithValue(Mathf.Max(0.0f, x));
			return changed;
		}
	}
}
