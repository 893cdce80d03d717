// Saves (jobs 10 to 14): one run through the host for each job, then the rules they rest on.
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Result = GameState.MergeResult;

/// <summary>
/// Each test's Session data folder stands for local storage and the sibling .cloud folder for the
/// cloud; the Cloud helper writes files there as another device would, and the assertions read the
/// files back after the host has run.
/// </summary>
public class SaveTests
{
	// DateTime.ToBinary of 2024-01-01 and 2024-06-01 UTC, as a save holds them.
	const string Old = "5250082658427387904", New = "5250213986427387904";
	/// <summary>
	/// Options for a signed-in Android run; taking only the first two drops --signed-in for a
	/// signed-out one.
	/// </summary>
	static readonly string[] Android = { "--platform", "Android", "--signed-in" };

	// JSON in single quotes, with OLD and NEW for the two times.
	static string Json(string json) { return json.Replace('\'', '"').Replace("OLD", Old).Replace("NEW", New); }

	// A GameState as Unity writes it (its list fields present), with these fields.
	static string State(string fields) { return Json("{'levelStatesKeys':[],'levelStatesValues':[]," + fields + "}"); }

	/// <summary>
	/// Cloud files sit in the folder named after the data folder plus .cloud, which Session.Dispose
	/// also deletes.
	/// </summary>
	static string CloudPath(Session session, string name) { return session.Data + ".cloud/" + name; }

	// A saved game in the cloud folder, as another device wrote it: one profile and its progress.
	static void Cloud(Session session, string name, string profile, string state)
	{
		Directory.CreateDirectory(session.Data + ".cloud");
		// The profile entry's modified time is NEW, so it is newer than any local one; the
		// profile's GameState goes into the parallel gameStatesKeys and gameStatesValues arrays.
		File.WriteAllText(CloudPath(session, name), Json("{'profilesState':{'profiles':[{'id':'" + profile + "','modifiedEncoded':NEW}]},'gameStatesKeys':['" + profile + "'],'gameStatesValues':[") + state + "]}");
	}

	/// <summary>
	/// Writes the whole config file, so any other setting in it is lost; cloudSave is the JSON
	/// literal true or false.
	/// </summary>
	static void Config(Session session, string cloudSave) { File.WriteAllText(Path.Combine(session.Data, "config"), "{\"cloudSave\":" + cloudSave + "}"); }

	/// <summary>
	/// A local profile_1 with only level 0 completed, the starting side for most synchronisation
	/// tests.
	/// </summary>
	static Session Level0() { return new Session().Save("profile_1", "\"completedLevels\":[0]"); }

	// Both the local progress and the cloud's copy hold these completed levels.
	static void Synchronised(Session session, string completed)
	{
		// Compares the text of both files, so the array must match in order too: [0,1] and [1,0]
		// differ.
		foreach (var text in new[] { session.File("profile_1", "progress"), File.ReadAllText(CloudPath(session, "autosave")) }) Assert.Contains("\"completedLevels\":" + completed, text);
	}

	/// <summary>
	/// Opens profile_1 and loads its progress directly, so the rule tests can call Progress without
	/// clicking through menus.
	/// </summary>
	static Progress Load()
	{
		Object.FindObjectOfType<Profiles>().Open("profile_1");
		var progress = Object.FindObjectOfType<Progress>();
		progress.Load();
		return progress;
	}

	[Fact]
	public void AnOldSaveIsMigratedAndItsPerLevelFilesAbsorbed()
	{
		// An older save: completedSecondaryLevels and savedLevelHashes present, attemptedLevels
		// null, and a per-level file alongside for hash a only.
		using (var session = new Session().Save("profile_1", "\"completedLevels\":[0,1],\"completedSecondaryLevels\":[2],\"attemptedLevels\":null,\"savedLevelHashes\":[\"a\",\"b\"]"))
		{
			string levels = Path.Combine(session.Data, "profile_1", "levels");
			Directory.CreateDirectory(levels);
			File.WriteAllText(Path.Combine(levels, "a"), Json("{'id':5,'tracks':[],'modifiedEncoded':OLD}"));
			session.Start().Run("wait 1", "click Slot 1", "wait 4");
			string saved = session.File("profile_1", "progress");
			// attemptedLevels comes out as completed levels 0 and 1 plus secondary level 2.
			Assert.Contains("\"attemptedLevels\":[0,1,2]", saved);
			// Only hash a, which has a file, becomes a level state key, and the levels folder is
			// deleted once absorbed.
			Assert.Contains("\"levelStatesKeys\":[\"a\"]", saved);
			Assert.False(Directory.Exists(levels));
		}
	}

	[Fact]
	public void ACloudCopyThatDisownsTheLocalSaveReplacesIt()
	{
		using (var session = new Session().Save("profile_1", "\"completedLevels\":[0,1,2]"))
		{
			// The cloud state lists 5, the id Session.Save gives every local save, in its ignored
			// list, so it disowns the local copy.
			Cloud(session, "autosave", "profile_1", State("'id':7,'ignored':[5],'completedLevels':[0]"));
			session.Start(Android).Run("wait 1", "click Slot 1", "wait 4");
			// The file must begin with the cloud's id and ignored list and hold only level 0, so
			// the local [0,1,2] was dropped rather than merged.
			Assert.Matches("^{\"id\":7,\"ignored\":\\[5\\].*\"completedLevels\":\\[0\\],", session.File("profile_1", "progress"));
		}
	}

	[Fact]
	public void AtSignInTheSavedGameAndAnotherDevicesCopyAreMergedIn()
	{
		using (var session = Level0())
		{
			Cloud(session, "autosave", "profile_1", State("'id':5,'completedLevels':[1]"));
			Cloud(session, "autosave.conflict", "profile_2", State("'id':9,'completedLevels':[2]"));
			// Signing in merges the autosave into profile_1 and takes profile_2 from the
			// conflicting copy, then consumes the conflict file and writes the result back.
			session.Start(Android).Run("wait 1", "click Slot 1", "wait 4");
			Assert.False(File.Exists(CloudPath(session, "autosave.conflict")));
			Assert.Contains("\"completedLevels\":[0,1]", session.File("profile_1", "progress"));
			Assert.Contains("profile_2", session.File("profiles"));
			// profile_2's progress is written back to the autosave as well.
			Assert.Contains("\"completedLevels\":[2]", File.ReadAllText(CloudPath(session, "autosave")));
		}
	}

	[Fact]
	public void ASavedGameThatCannotBeReadIsNotOverwritten()
	{
		using (var session = Level0())
		{
			Directory.CreateDirectory(session.Data + ".cloud");
			// The same key profile_1 appears twice with different states; pause and resume must
			// then leave the file byte for byte unchanged.
			string cloud = Json("{'gameStatesKeys':['profile_1','profile_1'],'gameStatesValues':[") + State("'id':5,'completedLevels':[1]") + "," + State("'id':5,'completedLevels':[2]") + "]}";
			File.WriteAllText(CloudPath(session, "autosave"), cloud);
			session.Start(Android).Run("wait 1", "click Slot 1", "wait 4", "pause", "resume", "wait 1");
			Assert.Equal(cloud, File.ReadAllText(CloudPath(session, "autosave")));
		}
	}

	[Fact]
	public void OnResumeTheProgressIsMergedAndWrittenBack()
	{
		using (var session = Level0().Start(Android).Run("wait 1", "click Slot 1", "wait 4", "pause"))
		{
			// The cloud copy appears only while paused, so only the resume can pick it up.
			Cloud(session, "autosave", "profile_1", State("'id':5,'completedLevels':[1]"));
			session.Run("resume", "wait 1");
			Synchronised(session, "[0,1]");
		}
	}

	[Fact]
	public void SwitchingCloudSaveOnMergesTheProfilesWithTheCloud()
	{
		using (var session = Level0())
		{
			Config(session, "false");
			Cloud(session, "autosave", "profile_1", State("'id':5,'completedLevels':[1]"));
			// Cloud save starts off in the config; turning it on in the progress menu merges
			// straight away and saves the setting.
			session.Start(Android).Run("wait 1", "click Slot 1", "wait 4", "click Menu Button", "wait 1", "click Open Progress", "wait 1", "click Cloud Save", "wait 1");
			Assert.Contains("\"cloudSave\":true", session.File("config"));
			Synchronised(session, "[0,1]");
		}
	}

	[Fact]
	public void AfterALevelIsJustCompletedTheProgressIsSynchronised()
	{
		using (var session = Level0().Start(Android).Run("wait 1", "click Slot 1", "wait 4", "click Level 3 Icon", "wait 8"))
		{
			// The conflicting copy is placed while the level is still open, and Complete(2)
			// records level 2 directly before leaving it.
			Cloud(session, "autosave.conflict", "profile_1", State("'id':5,'completedLevels':[1]"));
			Object.FindObjectOfType<Progress>().Complete(2);
			session.Run("click Back Button", "wait 1");
			// [0,2,1]: the local list with 2 appended on completion stays first, and the cloud's 1
			// is added after it.
			Synchronised(session, "[0,2,1]");
		}
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void WithCloudSaveOffOrSignedOutNothingIsSynchronised(bool signedIn)
	{
		using (var session = Level0())
		{
			// True pairs a signed-in run with cloud save off; false pairs cloud save on with a
			// signed-out run, so each case lacks exactly one condition.
			Config(session, signedIn ? "false" : "true");
			Cloud(session, "autosave", "profile_1", State("'id':5,'completedLevels':[1]"));
			string cloud = File.ReadAllText(CloudPath(session, "autosave"));
			// Take(3) keeps --signed-in and Take(2) drops it.
			session.Start(Android.Take(signedIn ? 3 : 2).ToArray()).Run("wait 1", "click Slot 1", "wait 4", "pause", "resume", "wait 1");
			Assert.False(session.Printed("GooglePlayGameServices.Open"));
			Assert.Equal(cloud, File.ReadAllText(CloudPath(session, "autosave")));
			Assert.Contains("\"completedLevels\":[0]", session.File("profile_1", "progress"));
		}
	}

	[Theory]
	[InlineData(0, "succeeded: state is already Opening", 1)]
	[InlineData(1, "succeeded: state is already Reading", 1)]
	[InlineData(2, "queued: state is already Saving", 2)]
	public void ASynchronisationAskedForDuringAnotherJoinsItOrRunsAfter(int frames, string why, int saves)
	{
		using (var session = new Session().Start(Android))
		{
			// Each Step advances the host one frame, so the pause and resume request arrives with
			// the start-up synchronisation Opening (0), Reading (1) or Saving (2); the first two
			// join it for one save, the last is queued for a second save.
			for (int i = 0; i < frames; i++) session.Host.Step();
			session.Run("pause", "resume", "wait 1");
			Assert.True(session.Printed("Synchronize " + why));
			Assert.Equal(saves, session.Log.Count(line => line.Contains("OnSave status: Success")));
		}
	}

	[Theory]
	[InlineData("Android")]
	[InlineData("LinuxPlayer")]
	public void PacksAllPacksAndTheFinalSecretAreReportedOnAndroidElseLogged(string platform)
	{
		// Levels 0 to 5 are done and the final level is at stage 3, so completing level 6 and the
		// four-monolith final should complete the third pack, all packs and the final secret.
		using (var session = new Session().Save("profile_1", "\"completedLevels\":[0,1,2,3,4,5],\"finalLevelStage\":3").Start("--platform", platform, "--signed-in").Run("wait 1", "click Slot 1", "wait 4"))
		{
			var progress = Object.FindObjectOfType<Progress>();
			progress.Complete(6);
			progress.CompletedFinalLevelWithFourMonoliths();
			session.Run("wait 1");
			string path = CloudPath(session, "achievements");
			Assert.Equal(platform == "Android", File.Exists(path));
			// On Android the achievements file must list the constant of every field of
			// GooglePlayGameServicesIDs, in declaration order; elsewhere each achievement is only
			// logged by name.
			if (File.Exists(path)) Assert.Equal(typeof(GooglePlayGameServicesIDs).GetFields().Select(f => (string)f.GetRawConstantValue()), File.ReadAllLines(path)); // packs 1-3, all packs, the final secret
			else Assert.All(new[] { "pack_3", "all_packs", "final_level_secret_solution" }, name => Assert.True(session.Printed("Completed achievement achievement_completed_" + name)));
		}
	}

	// The rules.

	[Theory]
	[InlineData("'id':5", null, Result.Ignore, "{'id':5}")]
	[InlineData("'id':5,'ignored':[9],'completedLevels':[0]", "'id':9,'completedLevels':[1]", Result.Ignore, "{'completedLevels':[0]}")]
	[InlineData("'id':5,'ignored':[3],'completedLevels':[0,1]", "'id':9,'ignored':[5],'merged':[7],'lastPlayed':2,'attemptedLevels':[2],'completedLevels':[2],'completedSecondaryLevels':[2],'completedSecrets':[2],'secretsShown':[2],'savedLevelHashes':['h'],'hasPressedEditButton':true,'hasPressedResetButton':true,'finalLevelStage':2,'finalLevelFirstConditionMet':1,'finalLevelSecondConditionMet':2,'unlockAllLevels':true,'levelSelectScale':0.5,'levelStatesKeys':['h'],'hasSeenRateTheGameButton':true,'hideRateTheGameButton':true,'levelStatesValues':[{'id':9}],'playing':false,'modifiedEncoded':NEW",
		Result.Replace, "{'id':9,'ignored':[3,5],'merged':[7],'lastPlayed':2,'attemptedLevels':[2],'completedLevels':[2],'completedSecondaryLevels':[2],'completedSecrets':[2],'secretsShown':[2],'savedLevelHashes':['h'],'hasPressedEditButton':true,'hasPressedResetButton':true,'finalLevelStage':2,'finalLevelFirstConditionMet':1,'finalLevelSecondConditionMet':2,'unlockAllLevels':true,'levelSelectScale':0.5,'levelStatesKeys':['h'],'hasSeenRateTheGameButton':true,'hideRateTheGameButton':true,'levelStatesValues':[9],'playing':true,'modifiedEncoded':0}")]
	[InlineData("'id':9,'merged':[4],'completedLevels':[0,1],'attemptedLevels':[0],'completedSecondaryLevels':[0],'completedSecrets':[0],'secretsShown':[0],'savedLevelHashes':['a']", "'id':5,'merged':[3],'completedLevels':[2,1],'attemptedLevels':[1],'completedSecondaryLevels':[1],'completedSecrets':[1],'secretsShown':[1],'savedLevelHashes':['b']",
		Result.Merge, "{'id':5,'merged':[4,9,3],'completedLevels':[0,1,2],'attemptedLevels':[0,1],'completedSecondaryLevels':[0,1],'completedSecrets':[0,1],'secretsShown':[0,1],'savedLevelHashes':['a','b']}")]
	[InlineData("'lastPlayed':1,'finalLevelStage':1", "'lastPlayed':3,'unlockAllLevels':true,'finalLevelStage':3,'modifiedEncoded':NEW", Result.Merge, "{'lastPlayed':3,'unlockAllLevels':true,'finalLevelStage':3}")]
	[InlineData("'lastPlayed':1,'finalLevelStage':2", "'lastPlayed':3,'unlockAllLevels':true,'finalLevelStage':1", Result.Merge, "{'lastPlayed':1,'unlockAllLevels':false,'finalLevelStage':2}")]
	[InlineData("'finalLevelFirstConditionMet':0,'finalLevelSecondConditionMet':1,'hasSeenRateTheGameButton':true", "'finalLevelFirstConditionMet':2,'finalLevelSecondConditionMet':2,'hideRateTheGameButton':true",
		Result.Merge, "{'finalLevelFirstConditionMet':2,'finalLevelSecondConditionMet':1,'hasSeenRateTheGameButton':true,'hideRateTheGameButton':true}")]
	[InlineData("'ignored':[3],'levelStatesKeys':['a','b','c'],'levelStatesValues':[{'id':1},{'id':1,'modifiedEncoded':NEW},{'id':1}]",
		"'levelStatesKeys':['a','b','c','d'],'levelStatesValues':[{'id':2,'modifiedEncoded':NEW},{'id':2,'modifiedEncoded':NEW},{'id':3,'modifiedEncoded':NEW},{'id':2}]",
		Result.Merge, "{'levelStatesKeys':['a','b','c','d'],'levelStatesValues':[2,1,1,2]}")]
	public void MergeInIgnoresReplacesOrMergesEachFieldByItsRule(string local, string reference, Result result, string expected)
	{
		// Both sides go through State, so each carries the empty level-state arrays; a null
		// reference stands for no cloud copy and is ignored.
		var state = JsonUtility.FromJson<GameState>(State(local));
		// Ignore when the local state lists the reference's id, as 9 in case two; Replace when the
		// reference lists the local id 5, taking its fields but joining both ignored lists into
		// [3,5]; otherwise Merge, which unions the lists and records the local id, giving merged
		// [4,9,3].
		Assert.Equal(result, state.MergeIn(reference == null ? null : JsonUtility.FromJson<GameState>(State(reference))));
		// In a merge, lastPlayed, unlockAllLevels and finalLevelStage come from the reference only
		// when it carries the NEW time; condition 2 replaces an unset 0 but not a set 1; level
		// states take the newer copy per key, except c, whose cloud id 3 the local ignores.
		var merged = JObject.Parse(JsonUtility.ToJson(state));
		foreach (var field in JObject.Parse(Json(expected)).Properties())
		{
			// Level states are compared by their ids alone, which is why expected lists them as
			// bare numbers.
			var actual = field.Name == "levelStatesValues" ? new JArray(merged[field.Name].Select(v => v["id"])) : merged[field.Name]; // the level states by their ids
			Assert.True(JToken.DeepEquals(field.Value, actual), field.Name + " is " + actual);
		}
	}

	[Fact]
	public void AnotherDevicesProfilesAreAddedOrTakenWhenNewer()
	{
		var state = JsonUtility.FromJson<Profiles.ProfilesState>(Json("{'profiles':[{'id':'a','description':'a'},{'id':'b','description':'b','modifiedEncoded':NEW}]}"));
		// MergeIn reports whether anything changed: null changes nothing, and b with the same NEW
		// time keeps its local description.
		Assert.False(state.MergeIn(null));
		Assert.False(state.MergeIn(JsonUtility.FromJson<Profiles.ProfilesState>(Json("{'profiles':[{'id':'b','description':'B','modifiedEncoded':NEW}]}"))));
		// The newer a replaces the untimed local one and c is added, after the local entries.
		Assert.True(state.MergeIn(JsonUtility.FromJson<Profiles.ProfilesState>(Json("{'profiles':[{'id':'a','description':'A','fresh':true,'modifiedEncoded':NEW},{'id':'c','description':'C'}]}"))));
		Assert.Equal("aA True,bb False,cC False", string.Join(",", state.profiles.Select(p => p.id + p.description + " " + p.fresh)));
	}

	[Fact]
	public void StartedInALevelTheProfileInUseOpensAndProfilesPreviewTheMostRecentAndDelete()
	{
		using (var session = new Session())
		{
			Directory.CreateDirectory(session.Data);
			File.WriteAllText(Path.Combine(session.Data, "profiles"), Json("{'profiles':[{'id':'profile_1','fresh':true,'modifiedEncoded':NEW},{'id':'profile_2','fresh':false,'modifiedEncoded':OLD}]}"));
			session.Start("--start-in", "Level 1").Run("wait 1");
			var profiles = Object.FindObjectOfType<Profiles>();
			// Started in a level, profile_2, the one not marked fresh, opens although profile_1
			// was modified more recently.
			Assert.Equal("profile_2", profiles.Current.id);
			Assert.True(profiles.Preview("profile_1").fresh && profiles.Preview("profile_3") == null);
			Assert.Equal("profile_1", profiles.PreviewMostRecentlyModified().id);
			profiles.Open("profile_3");
			Assert.Equal(2, profiles.Count);
			profiles.Delete();
			// Starting again rereads the profiles file, so the single profile left proves Delete
			// reached the disk.
			session.Start();
			profiles = Object.FindObjectOfType<Profiles>();
			Assert.Equal("profile_1", profiles.PreviewMostRecentlyModified().id);
			Assert.Single(profiles.GetAll());
		}
	}

	[Fact]
	public void EachExitCompletesOnceAndTheSecretsUnlockTheFinalLevelsStages()
	{
		using (var session = new Session().Save("profile_1", "\"completedLevels\":[]").Start())
		{
			var progress = Load();
			// Complete and SecondaryComplete return true only the first time a level is done.
			Assert.True(progress.Complete(0) && !progress.Complete(0) && progress.JustCompletedType == DoorExitType.Primary);
			Assert.True(progress.SecondaryComplete(1) && !progress.SecondaryComplete(1) && progress.JustCompleted == 1 && progress.JustCompletedType == DoorExitType.Secondary);
			// Secrets 1 and 3 unlock the two-monolith stage but not the four-monolith one.
			Assert.True(progress.SecretComplete(1) && progress.SecretComplete(3) && progress.JustCompletedSecret);
			Assert.True(progress.HasUnlockedFinalLevelTwoMonoliths() && !progress.HasUnlockedFinalLevelFourMonoliths());
		}
	}

	[Theory]
	[InlineData(0, "ShowedIntroForFinalLevelTwoMonoliths", 1)]
	[InlineData(1, "CompletedFinalLevelWithTwoMonoliths", 2)]
	[InlineData(2, "ShowedIntroForFinalLevelFourMonoliths", 3)]
	[InlineData(3, "CompletedFinalLevelWithFourMonoliths", 4)]
	[InlineData(0, "CompletedFinalLevelWithTwoMonoliths", 0)]
	public void TheFinalLevelsStagesAdvanceOnlyFromTheOneBefore(int from, string step, int to)
	{
		using (var session = new Session().Save("profile_1", "\"finalLevelStage\":" + from).Start())
		{
			var progress = Load();
			// The step is invoked by name through reflection; calling the two-monolith completion
			// from stage 0 leaves it at 0.
			typeof(Progress).GetMethod(step).Invoke(progress, null);
			Assert.Equal(to, (int)progress.State.finalLevelStage);
		}
	}

	[Fact]
	public void ClearStartsAFreshSaveThatIgnoresTheOldOne()
	{
		using (var session = new Session().Save("profile_1", "\"completedLevels\":[0],\"merged\":[3]").Start())
		{
			var progress = Load();
			// old holds the state from before Clear, so it still sees the SetLevel calls.
			var old = progress.State;
			progress.SetLevel("a", new LevelState());
			progress.SetLevel("a", new LevelState());
			// Setting the same hash twice records it once.
			Assert.Equal(new[] { "a" }, old.savedLevelHashes);
			progress.DeleteLevel("a");
			Assert.Null(progress.GetLevel("a"));
			progress.Clear();
			// The fresh state ignores the old id 5 and its merged id 3, with empty lists and
			// lastPlayed -1.
			Assert.Contains("\"ignored\":[5,3],\"merged\":[],\"lastPlayed\":-1,\"attemptedLevels\":[],\"completedLevels\":[]", session.File("profile_1", "progress"));
			Assert.True(Object.FindObjectOfType<Profiles>().Current.fresh);
			// Since id 5 is ignored, merging the old state back in changes nothing.
			Assert.Equal(Result.Ignore, progress.State.MergeIn(old));
		}
	}
}
