// Stand-in for the Google Play Games plugin: the platform (sign-in, achievements, saved games), kept in a
// folder that stands for the player's cloud account.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		// The stand-in's own, set by the host: whether the player is signed in on this device.
		public static bool SignedIn;
		// The stand-in's own, set by the host: the folder standing for the player's cloud account (saved
		// games, and the unlocked achievements in the file "achievements"); unset, "cloud" in the data folder.
		public static string CloudFolder;

		public static bool DebugLogEnabled;

		static PlayGamesPlatform instance;

		readonly PlayGamesLocalUser user = new PlayGamesLocalUser();
		readonly SavedGameClient savedGame;

		PlayGamesPlatform(PlayGamesClientConfiguration configuration)
		{
			// As with the plugin, saved games are there only when the configuration enables them.
			savedGame = configuration.EnableSavedGames ? new SavedGameClient(user) : null;
		}

		public static PlayGamesPlatform Instance
		{
			get { return instance ?? (instance = new PlayGamesPlatform(PlayGamesClientConfiguration.DefaultConfiguration)); }
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			instance = new PlayGamesPlatform(configuration);
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			Log("Activated");
			return Instance;
		}

		public ILocalUser localUser { get { return user; } }

		public ISavedGameClient SavedGame { get { return savedGame; } }

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Engine.Post(() =>
			{
				bool success = user.authenticated && !string.IsNullOrEmpty(achievementID) && progress >= 100;
				if (success)
				{
					List<string> unlocked = Unlocked();
					if (!unlocked.Contains(achievementID))
					{
						Directory.CreateDirectory(Folder);
						File.AppendAllText(AchievementsPath, achievementID + "\n");
					}
				}
				Log(string.Format("ReportProgress {0} {1}: {2}", achievementID, progress, success));
				callback(success);
			});
		}

		public void ShowAchievementsUI()
		{
			if (!user.authenticated)
			{
				Debug.LogError("ShowAchievementsUI: the player is not signed in");
				return;
			}
			List<string> unlocked = Unlocked();
			Debug.Log("Achievements unlocked: " + (unlocked.Count == 0 ? "none" : string.Join(", ", unlocked)));
		}

		internal static string Folder
		{
			get { return CloudFolder ?? Path.Combine(Application.persistentDataPath, "cloud"); }
		}

		static string AchievementsPath { get { return Path.Combine(Folder, "achievements"); } }

		static List<string> Unlocked()
		{
			if (!File.Exists(AchievementsPath)) return new List<string>();
			return File.ReadAllLines(AchievementsPath).Where(line => line.Length != 0).ToList();
		}

		internal static void Log(string message)
		{
			if (DebugLogEnabled) Debug.Log("[Play Games] " + message);
		}
	}

	public class PlayGamesLocalUser : ILocalUser
	{
		bool signedIn;

		public bool authenticated { get { return signedIn; } }

		public void Authenticate(Action<bool> callback)
		{
			Engine.Post(() =>
			{
				signedIn = PlayGamesPlatform.SignedIn;
				PlayGamesPlatform.Log("Authenticate: " + signedIn);
				callback(signedIn);
			});
		}
	}
}
