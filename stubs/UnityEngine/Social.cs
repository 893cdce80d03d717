// Stand-in for the engine's UnityEngine.Social: the active social platform and its local user.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		static ISocialPlatform active;

		public static ISocialPlatform Active
		{
			get { return active ?? (active = new Local()); }
			set { active = value; }
		}

		public static ILocalUser localUser { get { return Active.localUser; } }
	}
}

namespace UnityEngine.SocialPlatforms
{
	// The platform in use until another is activated: no service behind it, so nothing succeeds.
	internal class Local : ISocialPlatform, ILocalUser
	{
		public ILocalUser localUser { get { return this; } }
		public bool authenticated { get { return false; } }

		public void Authenticate(Action<bool> callback)
		{
			Engine.Post(() => callback(false));
		}

		public void ReportProgress(string id, double progress, Action<bool> callback)
		{
			Engine.Post(() => callback(false));
		}

		public void ShowAchievementsUI()
		{
		}
	}
}
