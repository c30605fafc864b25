/*
 * Logs the current user out through one shared authenticator: BeginLogout clears the authenticated
 * flag on the profile that CurrentUserRetriever holds, then raises OnLogoutCompleteEvent, so its
 * handlers have run before BeginLogout returns.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    public delegate void OnLogoutComplete();

    public interface IAuthenticator
    {
        event OnLogoutComplete OnLogoutCompleteEvent;
        void BeginLogout();
    }

    /// <summary>
    /// Hands out the one authenticator; logging out ends the current user's authentication.
    /// </summary>
    public class AuthenticatorRetriever
    {
        private static readonly IAuthenticator _authenticator = new FrameAuthenticator();

        public static IAuthenticator Authenticator
        {
            get { return _authenticator; }
        }

        private class FrameAuthenticator : IAuthenticator
        {
            public event OnLogoutComplete OnLogoutCompleteEvent;

            public void BeginLogout()
            {
                var profile = CurrentUserRetriever.Instance.CurrentUser.Profile;
                // Before a profile is set there is no flag to clear, but the event is still
                // raised.
                if (profile != null)
                {
                    profile.IsAuthenticated = false;
                }
                if (OnLogoutCompleteEvent != null)
                {
                    OnLogoutCompleteEvent();
                }
            }
        }
    }
}
