// Stand-in for the rest of XInputDotNet (XInputDotNetPure, a Unity plugin over the native XInputInterface
// library), written from its caller in src/: XInputDotNetPure/GamePad.cs.
using System;
using System.Runtime.InteropServices;

namespace XInputDotNetPure
{
	/// <summary>
	/// Stands in for the native XInputInterface device. No pad is attached on these machines, so every
	/// read reports the pad as not connected over a zeroed state.
	/// </summary>
	public static class Imports
	{
		/// <summary>
		/// The Win32 error XInput returns for a pad that is not there.
		/// </summary>
		private const uint ERROR_DEVICE_NOT_CONNECTED = 1167;

		private const int PadCount = 4;

		/// <summary>
		/// The motor speeds last requested for each pad index.
		/// </summary>
		private static float[] s_leftMotor = new float[PadCount];
		private static float[] s_rightMotor = new float[PadCount];

		/// <summary>
		/// Writes a zeroed state into pState and reports the pad as not connected.
		/// </summary>
		public static uint XInputGamePadGetState(uint playerIndex, IntPtr pState)
		{
			if (pState != IntPtr.Zero)
			{
				Marshal.StructureToPtr(new GamePadState.RawState(), pState, false);
			}
			return ERROR_DEVICE_NOT_CONNECTED;
		}

		/// <summary>
		/// Keeps the requested motor speeds for the pad index.
		/// </summary>
		public static void XInputGamePadSetState(uint playerIndex, float leftMotor, float rightMotor)
		{
			if (playerIndex >= PadCount)
			{
				return;
			}
			s_leftMotor[playerIndex] = leftMotor;
			s_rightMotor[playerIndex] = rightMotor;
		}
	}
}
