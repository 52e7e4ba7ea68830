// The start: runs the game from the main menu with keys read from standard input.
public static class Program
{
	public static void Main()
	{
		Runner.Start();
		Runner.Run(System.Console.In);
	}
}
