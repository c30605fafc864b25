using System.Xml.Serialization;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces
{
    /// <summary>
    /// The user groups that users.xml holds, written there by name.
    /// </summary>
    public enum UserGroup
    {
        Administrator,
        Operator,
        Installer
    }

    /// <summary>
    /// None and Control are the frame's lock mode (Control unlocks it); Simple and Advanced are
    /// the configuration view's mode. None is the value of a profile that was never set.
    /// </summary>
    public enum AccessMode
    {
        None,
        Control,
        Simple,
        Advanced
    }

    public enum ApplicationMode
    {
    }

    public interface IUserProfile
    {
        string Name { get; set; }
        string Password { get; set; }
        UserGroup Group { get; set; }
        AccessMode AccessMode { get; set; }
        bool IsAuthenticated { get; set; }
    }

    /// <summary>
    /// The user as users.xml stores it. Group comes from the enclosing group element and
    /// IsAuthenticated holds for this session only, so neither is written.
    /// </summary>
    public class UserProfile : IUserProfile
    {
        public string Name { get; set; }
        public string Password { get; set; }
        [XmlIgnore]
        public UserGroup Group { get; set; }
        public AccessMode AccessMode { get; set; }
        [XmlIgnore]
        public bool IsAuthenticated { get; set; }
    }

    public interface ICurrentUser
    {
        IUserProfile Profile { get; set; }
    }
}
