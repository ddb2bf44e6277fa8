// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms: no social platform is active, so the local
// user is never signed in and has no id.
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		private static readonly ILocalUser user = new NoLocalUser();

		public static ILocalUser localUser { get { return user; } }

		private sealed class NoLocalUser : ILocalUser
		{
			public bool authenticated { get { return false; } }
			public string id { get { return ""; } }
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
	}
}
