/*
 * Holds the one current user of the process, whose Profile can be replaced and raises a property
 * change each time it is set; AuthenticatorRetriever reads that profile to clear its authenticated
 * flag on logout.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    /// <summary>
    /// Hands out the one user of this application; the login shell sets its profile.
    /// </summary>
    public class CurrentUserRetriever
    {
        private static readonly CurrentUserRetriever _instance = new CurrentUserRetriever();
        /// <summary>
        /// Created along with the retriever, so every caller gets the same user object and bindings
        /// to it follow each profile change.
        /// </summary>
        private readonly ICurrentUser _currentUser = new LoggedOnUser();

        public static CurrentUserRetriever Instance
        {
            get { return _instance; }
        }

        public ICurrentUser CurrentUser
        {
            get { return _currentUser; }
        }

        private class LoggedOnUser : NotifyPropertyChangedBase, ICurrentUser
        {
            private IUserProfile _profile;

            public IUserProfile Profile
            {
                get { return _profile; }
                set
                {
                    _profile = value;
                    NotifyPropertyChanged("Profile");
                }
            }
        }
    }
}
