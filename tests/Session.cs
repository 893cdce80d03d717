// Runs the host in this process as README starts it, on a fresh data folder, and keeps what it prints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Session : IDisposable
{
	public readonly List<string> Log = new List<string>();
	public readonly string Data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
	public GameHost Host;

	/// <summary>Starts (or starts again) the host on this session's data folder.</summary>
	public Session Start(params string[] options)
	{
		Engine.Output = Log.Add;
		Host = new GameHost(new[] { "--data", Data }.Concat(options).ToArray());
		Host.Start();
		return this;
	}

	/// <summary>Writes a profile's progress file (GameState fields), as an earlier run would have.</summary>
	public Session Save(string profile, string fields, bool playing = false)
	{
		Directory.CreateDirectory(Path.Combine(Data, profile));
		System.IO.File.WriteAllText(Path.Combine(Data, profile, "progress"), "{\"id\":5,\"playing\":" + (playing ? "true" : "false") + ",\"levelStatesKeys\":[],\"levelStatesValues\":[]," + fields + "}");
		return this;
	}

	public Session Run(params string[] commands)
	{
		foreach (var command in commands) Host.Run(command);
		Assert.Empty(Engine.Exceptions);
		return this;
	}

	public bool Printed(string text) { return Log.Any(line => line.Contains(text)); }
	public string File(params string[] path) { return System.IO.File.ReadAllText(Path.Combine(new[] { Data }.Concat(path).ToArray())); }
	public static T Find<T>(string name) { return GameObject.Find(name).GetComponent<T>(); }
	public static bool Loaded(string scene) { return SceneManager.GetSceneByName(scene).isLoaded; }

	public void Dispose()
	{
		Engine.Output = Console.WriteLine;
		foreach (var folder in new[] { Data, Data + ".cloud" })
			if (Directory.Exists(folder)) Directory.Delete(folder, true);
	}
}
