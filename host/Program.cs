// The start: builds the main scene, runs frames and reads typed commands, one a line.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		// A restart by the configuration tool keeps the options the host was started with (the machine, the save folder).
		var started = Environment.GetEnvironmentVariable("GAME_HOST_OPTIONS");
		if (!string.IsNullOrEmpty(started)) args = started.Split('\n').Concat(args).ToArray();
		Environment.SetEnvironmentVariable("GAME_HOST_OPTIONS", string.Join("\n", args.Where(a => a != "-show-screen-selector")));
		var host = new GameHost(args);
		host.Start();
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			host.Run(line);
		}
		return 0;
	}
}
