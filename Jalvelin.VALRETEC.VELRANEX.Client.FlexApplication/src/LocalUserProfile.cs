/*
 * Holds a local user's name, password, group, access mode and application mode. Only AccessMode
 * and ApplicationMode raise a property-changed notification when set. Name, Password, Group and
 * IsAuthenticated change silently, so bound views are not refreshed for them.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexApplication
{
    public class LocalUserProfile : NotifyPropertyChangedBase, IUserProfile
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public UserGroup Group { get; set; }
        /// <summary>
        /// A new profile counts as authenticated until this is set to false.
        /// </summary>
        bool _isAuthenticated = true;
        AccessMode _accessMode = AccessMode.None;
        public bool IsAuthenticated
        {
            get { return _isAuthenticated; }
            set { _isAuthenticated = value; }
        }
        public AccessMode AccessMode
        {
            get { return _accessMode; }
            set
            {
                _accessMode = value;
                NotifyPropertyChanged("AccessMode");
            }
        }

        /// <summary>
        /// Keeps the enum's default value until it is assigned.
        /// </summary>
        ApplicationMode _appMode;
        public ApplicationMode ApplicationMode
        {
            get { return _appMode; }
            set
            {
                _appMode = value;
                NotifyPropertyChanged("ApplicationMode");
            }
        }
    }
}
