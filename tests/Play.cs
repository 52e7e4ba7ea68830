// Test helpers: load a scene through the example's own code and reach into the scripts' state.
using System.Reflection;
using UnityEngine;
using Xunit;

// The scripts keep singletons and pools in statics, as in Unity: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
	/// <summary>
	/// Loads PrototypeLevel afresh, as the menu's Play does, and runs its first frames.
	/// </summary>
	public static void Level()
	{
		Time.timeScale = 1.0f;
		Scenes.Register();
		Runner.Load("PrototypeLevel");
		Runner.Frames(0.1f);
	}

	/// <summary>
	/// Loads PrototypeLevel and ends the tutorial at once, so the street session runs.
	/// </summary>
	public static void Street()
	{
		Level();
		GameController.SetTutorialState(GameController.TutorialState.Finished);
		Runner.Frames(0.1f);
	}

	/// <summary>
	/// Candy dropped at a point (just above the player when none is given), as a house or a
	/// bullied character drops it.
	/// </summary>
	public static DroppedCandy Drop(CandyType type, Vector3? at = null)
	{
		DroppedCandy candy = DroppedCandy.Spawn(type, at ?? PlayerController.Instance.transform.position + Vector3.up * 0.5f);
		candy.Initialize(type);
		return candy;
	}

	/// <summary>
	/// A script's private field.
	/// </summary>
	public static T Get<T>(object target, string field)
	{
		return (T)Find(target, field).GetValue(target);
	}

	public static void Set(object target, string field, object value)
	{
		Find(target, field).SetValue(target, value);
	}

	private static FieldInfo Find(object target, string field)
	{
		for (System.Type t = target.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (f != null)
				return f;
		}
		throw new System.MissingFieldException(target.GetType().Name, field);
	}
}
