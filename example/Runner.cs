// Runs the game as Unity's player does: loads "MainMenu" first, then frames of 1/60 s, holding the keys named by input lines.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A line is "KEY[+KEY...] [SECONDS]" (keys as named in KeyCode, held for the seconds given or one
/// frame, then released for one frame) or "wait SECONDS"; blank lines and '#' comments are skipped.
/// </summary>
public static class Runner
{
	public const float FrameTime = 1.0f / 60.0f;

	/// <summary>
	/// Registers the scenes and loads the first one, as the player does when it starts.
	/// </summary>
	public static void Start()
	{
		Scenes.Register();
		Load("MainMenu");
	}

	/// <summary>
	/// Loads a scene and runs the frame that builds it.
	/// </summary>
	public static void Load(string scene)
	{
		SceneManager.LoadScene(scene);
		Application.RunFrame(FrameTime);
	}

	/// <summary>
	/// Runs frames for the given seconds of game time (before Time.timeScale), at least one,
	/// unless the application has quit.
	/// </summary>
	public static void Frames(float seconds)
	{
		int count = Math.Max(1, (int)Math.Round(seconds / FrameTime));
		for (int i = 0; i < count && !Application.hasQuit; i++)
		{
			Application.RunFrame(FrameTime);
		}
	}

	/// <summary>
	/// Holds the keys for the seconds given (one frame for 0), then runs one frame with them released.
	/// </summary>
	public static void Press(float seconds, params KeyCode[] keys)
	{
		foreach (KeyCode key in keys)
		{
			Input.HoldKey(key);
		}
		Frames(seconds);
		foreach (KeyCode key in keys)
		{
			Input.ReleaseKey(key);
		}
		Frames(0);
	}

	/// <summary>
	/// Runs one input line.
	/// </summary>
	public static void Line(string line)
	{
		string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#"))
		{
			return;
		}

		float seconds = words.Length > 1 ? float.Parse(words[1], CultureInfo.InvariantCulture) : 0;
		if (words[0] == "wait")
		{
			Frames(seconds);
			return;
		}

		string[] names = words[0].Split('+');
		KeyCode[] keys = new KeyCode[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			keys[i] = (KeyCode)Enum.Parse(typeof(KeyCode), names[i], true);
		}
		Press(seconds, keys);
	}

	/// <summary>
	/// Runs the lines of the input until its end or until the application quits.
	/// </summary>
	public static void Run(TextReader input)
	{
		string line;
		while (!Application.hasQuit && (line = input.ReadLine()) != null)
		{
			try
			{
				Line(line);
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
			{
				Console.Error.WriteLine("Bad input line '" + line + "': " + e.Message);
			}
		}
	}
}
