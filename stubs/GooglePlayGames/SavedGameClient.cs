// Stand-in for the Google Play Games plugin: the saved game client. A saved game named N is the file N in
// the cloud folder (its description in N.description); another device's copy in conflict is N.conflict.
using System;
using System.IO;
using UnityEngine;

namespace GooglePlayGames.BasicApi.SavedGame
{
	internal class SavedGameClient : ISavedGameClient
	{
		class Metadata : ISavedGameMetadata
		{
			public bool IsOpen { get; set; }
			public string Filename { get; set; }
			public string Description { get; set; }

			public override string ToString()
			{
				return string.Format("[Saved game {0}: \"{1}\", open {2}]", Filename, Description, IsOpen);
			}
		}

		class Resolver : IConflictResolver
		{
			public Action<ISavedGameMetadata> choose;

			public void ChooseMetadata(ISavedGameMetadata chosenMetadata)
			{
				choose(chosenMetadata);
			}
		}

		readonly PlayGamesLocalUser user;

		internal SavedGameClient(PlayGamesLocalUser user)
		{
			this.user = user;
		}

		static string PathOf(string filename)
		{
			return Path.Combine(PlayGamesPlatform.Folder, filename);
		}

		static Metadata Describe(string filename, string path, bool open)
		{
			string description = File.Exists(path + ".description") ? File.ReadAllText(path + ".description") : "";
			return new Metadata { Filename = filename, Description = description, IsOpen = open };
		}

		static void Move(string from, string to)
		{
			if (File.Exists(from)) File.Move(from, to, true);
			else File.Delete(to);
		}

		/// <summary>
		/// The source argument is ignored here; the plugin uses it to choose between its cache and
		/// the network.
		/// </summary>
		public void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict,
			ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
		{
			Engine.Post(() =>
			{
				PlayGamesPlatform.Log("Open saved game " + filename);
				if (!user.authenticated)
				{
					completedCallback(SavedGameRequestStatus.AuthenticationError, null);
					return;
				}
				// This stub does not check the filename before using it as a path; the plugin
				// answers BadInputError for a name with characters or a length outside its allowed
				// set.
				string path = PathOf(filename), other = path + ".conflict";
				Directory.CreateDirectory(PlayGamesPlatform.Folder);
				if (!File.Exists(path)) File.WriteAllBytes(path, new byte[0]);
				if (!File.Exists(other))
				{
					completedCallback(SavedGameRequestStatus.Success, Describe(filename, path, true));
					return;
				}
				PlayGamesPlatform.Log("Saved game " + filename + " is in conflict");
				Metadata original = Describe(filename, path, false), unmerged = Describe(filename, other, false);
				bool resolved = false;
				Resolver resolver = new Resolver();
				resolver.choose = chosen =>
				{
					if (resolved) return;
					resolved = true;
					if (chosen == unmerged)
					{
						Move(other + ".description", path + ".description");
						Move(other, path);
					}
					File.Delete(other);
					File.Delete(other + ".description");
					PlayGamesPlatform.Log("Conflict resolved with the " + (chosen == unmerged ? "other device's copy" : "original"));
					Engine.Post(() => completedCallback(SavedGameRequestStatus.Success, Describe(filename, path, true)));
				};
				conflictCallback(resolver, original, prefetchDataOnConflict ? File.ReadAllBytes(path) : null,
					unmerged, prefetchDataOnConflict ? File.ReadAllBytes(other) : null);
			});
		}

		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			Engine.Post(() =>
			{
				Metadata opened = metadata as Metadata;
				if (!user.authenticated) completedCallback(SavedGameRequestStatus.AuthenticationError, null);
				else if (opened == null || !opened.IsOpen) completedCallback(SavedGameRequestStatus.BadInputError, null);
				else completedCallback(SavedGameRequestStatus.Success, File.ReadAllBytes(PathOf(opened.Filename)));
			});
		}

		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			Engine.Post(() =>
			{
				Metadata opened = metadata as Metadata;
				if (!user.authenticated)
				{
					callback(SavedGameRequestStatus.AuthenticationError, null);
					return;
				}
				if (opened == null || !opened.IsOpen || updatedBinaryData == null)
				{
					callback(SavedGameRequestStatus.BadInputError, null);
					return;
				}
				string path = PathOf(opened.Filename);
				File.WriteAllBytes(path, updatedBinaryData);
				if (updateForMetadata.IsDescriptionUpdated) File.WriteAllText(path + ".description", updateForMetadata.UpdatedDescription ?? "");
				// Committing closes the opened saved game; it must be opened again for the next change.
				opened.IsOpen = false;
				PlayGamesPlatform.Log("Committed saved game " + opened.Filename);
				callback(SavedGameRequestStatus.Success, Describe(opened.Filename, path, false));
			});
		}
	}
}
