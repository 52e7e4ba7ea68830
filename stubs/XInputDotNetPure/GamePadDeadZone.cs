// Stand-in for the rest of XInputDotNet (XInputDotNetPure, a Unity plugin over the native XInputInterface
// library), written from its caller in src/: XInputDotNetPure/GamePad.cs.
namespace XInputDotNetPure
{
	/// <summary>
	/// How a stick's dead zone is applied.
	/// </summary>
	public enum GamePadDeadZone
	{
		IndependentAxes,
		Circular,
		None
	}
}
