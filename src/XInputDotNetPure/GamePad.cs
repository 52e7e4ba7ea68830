using System;
using System.Runtime.InteropServices;

namespace XInputDotNetPure
{
	/// <summary>
	/// Interface of controller state.
	/// </summary>
	public class GamePad
	{
		/// <summary>
		/// Get the current state of the specified controller.
		/// </summary>
		/// <param name="playerIndex">Player index of the controller you want to access.</param>
		/// <returns>Current state of the controller.</returns>
		public static GamePadState GetState(PlayerIndex playerIndex)
		{
			// Sticks use the independent-axes dead zone unless a caller picks another type.
			return GetState(playerIndex, GamePadDeadZone.IndependentAxes);
		}

		/// <summary>
		/// Get the current state of the specified controller with specific dead zone type.
		/// </summary>
		/// <param name="playerIndex">Player index of the controller you want to access.</param>
		/// <param name="deadZone">Dead zone type to apply to the stick position values.</param>
		/// <returns>Current state of the controller with applied dead zone type.</returns>
		public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZone)
		{
			// The native call writes into an unmanaged buffer sized exactly for RawState.
			IntPtr statePtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(GamePadState.RawState)));
			uint result = Imports.XInputGamePadGetState((uint)playerIndex, statePtr);
			// The struct must be copied out before the buffer is freed on the next line.
			var rawState = (GamePadState.RawState)Marshal.PtrToStructure(statePtr, typeof(GamePadState.RawState));
			Marshal.FreeHGlobal(statePtr);
			// Only a zero result from the native call counts as success. The raw state is passed
			// on either way.
			return new GamePadState((result == 0u), rawState, deadZone);
		}

		/// <summary>
		/// Set vibration property of the specified controller with given values.
		/// </summary>
		/// <param name="playerIndex">Player index of the controller you want to access.</param>
		/// <param name="leftMotor">Desired speed of the left motor from <c>0.0</c> to <c>1.0</c>.</param>
		/// <param name="rightMotor">Desired speed of the right motor from <c>0.0</c> to <c>1.0</c>.</param>
		public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
		{
			// The player index is passed to the native call as an unsigned number.
			Imports.XInputGamePadSetState((uint)playerIndex, leftMotor, rightMotor);
		}
	}
}
