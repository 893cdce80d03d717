// The start: builds the main scene, runs frames and reads typed commands, one a line.
using System;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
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
