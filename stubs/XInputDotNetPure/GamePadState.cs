// Stand-in for the rest of XInputDotNet (XInputDotNetPure, a Unity plugin over the native XInputInterface
// library), written from its caller in src/: XInputDotNetPure/GamePad.cs.
using System.Runtime.InteropServices;

namespace XInputDotNetPure
{
	/// <summary>
	/// A pad's state as read from the device, kept as handed over.
	/// </summary>
	public struct GamePadState
	{
		/// <summary>
		/// Laid out as XInput's XINPUT_STATE, so the device can write it through a pointer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RawState
		{
			public uint dwPacketNumber;
			public GamePad Gamepad;

			/// <summary>
			/// Laid out as XInput's XINPUT_GAMEPAD.
			/// </summary>
			[StructLayout(LayoutKind.Sequential)]
			public struct GamePad
			{
				public ushort wButtons;
				public byte bLeftTrigger;
				public byte bRightTrigger;
				public short sThumbLX;
				public short sThumbLY;
				public short sThumbRX;
				public short sThumbRY;
			}
		}

		private bool m_isConnected;
		private RawState m_rawState;
		private GamePadDeadZone m_deadZone;

		public GamePadState(bool isConnected, RawState rawState, GamePadDeadZone deadZone)
		{
			m_isConnected = isConnected;
			m_rawState = rawState;
			m_deadZone = deadZone;
		}

		/// <summary>
		/// True when the device reported the pad as there.
		/// </summary>
		public bool IsConnected
		{
			get { return m_isConnected; }
		}
	}
}
