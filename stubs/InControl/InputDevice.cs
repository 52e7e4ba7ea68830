// Stand-in for InControl (a paid Unity asset), written from its callers in src/: MenuKeyboardProfile,
// GameKeyboardProfile, MainMenuController, PlayerController, TradeController, StashController and GameController.
using UnityEngine;

namespace InControl
{
	/// <summary>
	/// A device's controls. The base device has no input; subclasses fill the raw values each update.
	/// </summary>
	public class InputDevice
	{
		/// <summary>
		/// A device with no input, for when no device exists.
		/// </summary>
		public static readonly InputDevice Null = new InputDevice("None");

		private InputControl[] m_controls;
		private TwoAxisInputControl m_direction = new TwoAxisInputControl();
		private float[] m_values;

		public string Name { get; protected set; }

		public InputControl Action1 { get { return m_controls[(int)InputControlType.Action1]; } }
		public InputControl Action2 { get { return m_controls[(int)InputControlType.Action2]; } }
		public InputControl Action3 { get { return m_controls[(int)InputControlType.Action3]; } }
		public InputControl Action4 { get { return m_controls[(int)InputControlType.Action4]; } }

		/// <summary>
		/// Follows the DPad while any DPad control is pressed, else the left stick.
		/// </summary>
		public TwoAxisInputControl Direction { get { return m_direction; } }

		public InputDevice(string name)
		{
			Name = name;
			m_controls = new InputControl[(int)InputControlType.Count];
			for (int i = 0; i < m_controls.Length; i++)
			{
				m_controls[i] = new InputControl();
			}
			m_values = new float[(int)InputControlType.Count];
		}

		/// <summary>
		/// Reads the device once and moves every control on. Returns true when any control changed.
		/// </summary>
		internal bool Update()
		{
			for (int i = 0; i < m_values.Length; i++)
			{
				m_values[i] = 0.0f;
			}
			ReadValues(m_values);

			bool changed = false;
			for (int i = 0; i < m_controls.Length; i++)
			{
				changed |= m_controls[i].UpdateWithValue(m_values[i]);
			}

			InputControl up = m_controls[(int)InputControlType.DPadUp];
			InputControl down = m_controls[(int)InputControlType.DPadDown];
			InputControl left = m_controls[(int)InputControlType.DPadLeft];
			InputControl right = m_controls[(int)InputControlType.DPadRight];
			float x;
			float y;
			if (up.IsPressed || down.IsPressed || left.IsPressed || right.IsPressed)
			{
				x = right.Value - left.Value;
				y = up.Value - down.Value;
			}
			else
			{
				x = m_controls[(int)InputControlType.LeftStickX].Value;
				y = m_controls[(int)InputControlType.LeftStickY].Value;
			}
			changed |= m_direction.UpdateWithAxes(Mathf.Clamp(x, -1.0f, 1.0f), Mathf.Clamp(y, -1.0f, 1.0f));
			return changed;
		}

		/// <summary>
		/// Fills this update's raw values, indexed by InputControlType. They start at 0.
		/// </summary>
		protected virtual void ReadValues(float[] values)
		{
		}
	}
}
