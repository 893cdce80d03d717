// Stand-in for the Google Play Games plugin: the client configuration and the data source choice.
namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public static readonly PlayGamesClientConfiguration DefaultConfiguration = new Builder().Build();

		public bool EnableSavedGames { get; private set; }

		public class Builder
		{
			bool enableSavedGames;

			public Builder EnableSavedGames()
			{
				enableSavedGames = true;
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration { EnableSavedGames = enableSavedGames };
			}
		}
	}

	public enum DataSource { ReadCacheOrNetwork, ReadNetworkOnly }
}
