// Stand-in for the rest of XInputDotNet (XInputDotNetPure, a Unity plugin over the native XInputInterface
// library), written from its caller in src/: XInputDotNetPure/GamePad.cs.
namespace XInputDotNetPure
{
	/// <summary>
	/// Which of the four pads; passed to the device as its number from 0.
	/// </summary>
	public enum PlayerIndex
	{
		One = 0,
		Two,
		Three,
		Four
	}
}
