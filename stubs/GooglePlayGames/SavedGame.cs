// Stand-in for the Google Play Games plugin: the saved game API (client, metadata, conflicts, status, updates).
namespace GooglePlayGames.BasicApi.SavedGame
{
	/// <summary>
	/// Here the values count from 0; the plugin gives Success 1 and negative values to the errors.
	/// </summary>
	public enum SavedGameRequestStatus { Success, TimeoutError, InternalError, AuthenticationError, BadInputError }

	public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData,
		ISavedGameMetadata unmerged, byte[] unmergedData);

	/// <summary>
	/// Holds only three calls; the plugin's client can also fetch all saved games, delete them and
	/// show a selection UI.
	/// </summary>
	public interface ISavedGameClient
	{
		void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict,
			ConflictCallback conflictCallback, System.Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);
		void ReadBinaryData(ISavedGameMetadata metadata, System.Action<SavedGameRequestStatus, byte[]> completedCallback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
			System.Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
	}

	public interface ISavedGameMetadata
	{
		bool IsOpen { get; }
		string Filename { get; }
		string Description { get; }
	}

	public interface IConflictResolver
	{
		void ChooseMetadata(ISavedGameMetadata chosenMetadata);
	}

	public struct SavedGameMetadataUpdate
	{
		public bool IsDescriptionUpdated { get; private set; }
		public string UpdatedDescription { get; private set; }

		public class Builder
		{
			bool descriptionUpdated;
			string description;

			public Builder WithUpdatedDescription(string description)
			{
				this.description = description;
				descriptionUpdated = true;
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return new SavedGameMetadataUpdate { IsDescriptionUpdated = descriptionUpdated, UpdatedDescription = description };
			}
		}
	}
}
