// Stand-in for Unity's Social API (Google Play sign-in): the local player's id is the setting GAME_SOCIAL_ID;
// signing in fails when it is unset or empty. The answer comes on the next frame.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile { string id { get; } string userName { get; } }
    public interface ILocalUser : IUserProfile { bool authenticated { get; } void Authenticate(Action<bool> callback); }
}

namespace UnityEngine
{
    using SocialPlatforms;
    public static class Social
    {
        class LocalUser : ILocalUser
        {
            public string id { get; private set; } = "0";
            public string userName { get; private set; } = "";
            public bool authenticated { get; private set; }
            public void Authenticate(Action<bool> callback)
            {
                string sid = Environment.GetEnvironmentVariable("GAME_SOCIAL_ID");
                authenticated = !string.IsNullOrEmpty(sid);
                if (authenticated) id = userName = sid;
                Phone.Post(() => callback(authenticated));
            }
        }
        static LocalUser user = new LocalUser();
        internal static void Reset() => user = new LocalUser();
        public static ILocalUser localUser => user;
    }
}
