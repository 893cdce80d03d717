// Runs the host in this process as README starts it, on a fresh data folder, and keeps what it prints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Session : IDisposable
{
	public readonly List<string> Log = new List<string>();
	public readonly string Data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
	public GameHost Host;

	public Session(params string[] options)
	{
		Start(options);
	}

	/// <summary>Starts (or restarts) the host on the same data folder.</summary>
	public void Start(params string[] options)
	{
		Engine.Output = Log.Add;
		Host = new GameHost(new[] { "--data", Data }.Concat(options).ToArray());
		Host.Start();
	}

	public void Run(params string[] commands)
	{
		foreach (var command in commands) Host.Run(command);
		Assert.Empty(Engine.Exceptions);
	}

	public bool Printed(string text) { return Log.Any(line => line.Contains(text)); }

	public static T Find<T>(string name) { return GameObject.Find(name).GetComponent<T>(); }

	public void Dispose()
	{
		Engine.Output = Console.WriteLine;
		foreach (var folder in new[] { Data, Data + ".cloud" })
			if (Directory.Exists(folder)) Directory.Delete(folder, true);
	}
}
