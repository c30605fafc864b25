/*
 * Keeps the user list in memory and synchronises it with a file on the frame through asynchronous
 * DeviceManager requests. LoadUsers sends a get request. Its callback deserializes the reply,
 * copies each group's name onto its users and replaces the list under a lock. When the read gives
 * nothing, the callback installs two default users and saves them back. SaveUsers serializes the
 * list under the same lock and sends a put request. Both callbacks report through events, and
 * GetUser searches the current list by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    public class UserProfileManager
    {
        /// <summary>
        /// Handlers receive true once the list has been replaced, whether by loaded or by default
        /// users, and false when the transfer reports Error.
        /// </summary>
        public delegate void OnLoadUsers(bool result);
        private OnLoadUsers _onLoadUsers;
        public event OnLoadUsers OnLoadUsersEvent
        {
            add { _onLoadUsers += value; }
            remove { _onLoadUsers -= value; }
        }

        public delegate void OnSaveUsers(bool result);
        private OnSaveUsers _onSaveUsers;
        public event OnSaveUsers OnSaveUsersEvent
        {
            add { _onSaveUsers += value; }
            remove { _onSaveUsers -= value; }
        }

        /// <summary>
        /// Created on first read of Instance. The constructor is public, so separate instances with
        /// their own lists can still exist.
        /// </summary>
        private static UserProfileManager _instance;
        public static UserProfileManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UserProfileManager();
                }
                return _instance;
            }
        }

        public UserProfileManager()
        {
            _userGroups = new Users();
        }

        /// <summary>
        /// Starts as an empty Users from the constructor and is replaced whole by the load
        /// callback. It is read and serialized only inside _access.
        /// </summary>
        private Users _userGroups { get; set; }
        private readonly object _access = new object();

        /// <summary>
        /// Returns at once, and the result arrives later in OnLoadUsersCallback. An exception while
        /// building or sending the request is swallowed, so no event is raised in that case.
        /// </summary>
        public void LoadUsers()
        {
            try
            {
                FileTransferObject fto = new FileTransferObject();
                // SaveUsers writes to the same path, so the two must stay equal.
                fto.Filename = "/user/users.xml";

                RequestArguments ra = new RequestArguments(HostFrameInfo.Instance.FrameUri, RequestType.VelranexFtpGet, fto);
                RequestContext rc = new RequestContext(ra, OnLoadUsersCallback, this);
                DeviceManager.Instance.Request(rc);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only a FileTransferObject is handled. An error reports false. Any state other than Error,
        /// Complete or Failed returns without raising anything.
        /// </summary>
        private void OnLoadUsersCallback(RequestArguments ra, object obj, object token)
        {
            // The check compares exact types, so a derived transfer type is ignored as well.
            if (obj == null ||
                obj.GetType() != typeof(FileTransferObject))
            {
                return;
            }

            FileTransferObject fto = obj as FileTransferObject;
            if (fto.State == TransferState.Error)
            {
                if (_onLoadUsers != null)
                {
                    _onLoadUsers(false);
                }
                return;
            }

            Users users = null;
            if (fto.State == TransferState.Complete)
            {
                users = UsersDeserialzer.Execute(fto.FileData, fto.FileSize);
                if (users != null)
                {
                    // Every profile is stamped with its enclosing group's Name, so after a load
                    // u.Group matches the group it sits in, whatever the file held for it.
                    foreach (XmlUserGroup group in users.Groups)
                    {
                        foreach (UserProfile u in group.Users)
                        {
                            u.Group = group.Name;
                        }
                    }
                }
            }
            else if (fto.State != TransferState.Failed)
            {
                return;
            }

            // A file the frame does not have (the transfer fails; no connection is Error above),
            // empty file data or a zero size leaves users null, so the defaults replace the list.
            lock (_access)
            {
                _userGroups = users;

                if (_userGroups == null)
                {
                    _userGroups = CreateDefaultUsers();
                    // SaveUsers takes _access again on the same thread, which Monitor allows, and
                    // writes the defaults back to the frame.
                    SaveUsers();
                }
            }

            // Raised outside the lock, and true even when the defaults were installed.
            if (_onLoadUsers != null)
            {
                _onLoadUsers(true);
            }
        }

        public void SaveUsers()
        {
            try
            {
                byte[] fileData = null;
                lock (_access)
                {
                    // An empty list is never written. A save before any load sends nothing,
                    // because the constructor's Users has zero groups.
                    if (_userGroups == null || _userGroups.Groups.Count == 0)
                    {
                        return;
                    }
                    // Serializing inside the lock captures one consistent list, and the slow
                    // transfer then runs without holding it.
                    fileData = UsersSerialzer.Execute(_userGroups);
                    if (fileData == null)
                    {
                        return;
                    }
                }

                FileTransferObject fto = new FileTransferObject();
                fto.Filename = "/user/users.xml";
                fto.FileData = fileData;
                fto.FileSize = fileData.Length;

                RequestArguments ra = new RequestArguments(HostFrameInfo.Instance.FrameUri, RequestType.VelranexFtpPut, fto);
                RequestContext rc = new RequestContext(ra, OnSaveUsersCallback, this);
                DeviceManager.Instance.Request(rc);
            }
            catch
            {
            }
        }

        private void OnSaveUsersCallback(RequestArguments ra, object obj, object token)
        {
            if (obj == null ||
                obj.GetType() != typeof(FileTransferObject))
            {
                return;
            }

            var fto = obj as FileTransferObject;
            // These three states report false to save handlers.
            if (fto.State == TransferState.Cancelled ||
                fto.State == TransferState.Error ||
                fto.State == TransferState.Fail)
            {
                if (_onSaveUsers != null)
                {
                    _onSaveUsers(false);
                }
                return;
            }

            // Only Complete reports success. Any other state raises nothing.
            if (fto.State == TransferState.Complete)
            {
                if (_onSaveUsers != null)
                {
                    _onSaveUsers(true);
                }
            }
        }

        /// <summary>
        /// Names are compared lowercased with the invariant culture, so "administrator" finds
        /// "Administrator". Groups are searched in list order and the first match wins, and the
        /// method returns null when none matches. A null userName throws, as does a stored profile
        /// with a null Name.
        /// </summary>
        public UserProfile GetUser(string userName)
        {
            lock (_access)
            {
                foreach (var group in _userGroups.Groups)
                {
                    var user = group.Users.Where(u => u.Name.ToLowerInvariant() == userName.ToLowerInvariant()).FirstOrDefault();
                    if (user != null)
                    {
                        return user;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds an Administrator group and an Operator group with one user each. Group is set on
        /// each profile directly because these users skip the stamping done after a load.
        /// </summary>
        private Users CreateDefaultUsers()
        {
            Users users = new Users();

            users.Groups = new List<XmlUserGroup>();

            XmlUserGroup admins = new XmlUserGroup();
            admins.Users = new List<UserProfile>();
            admins.Name = UserGroup.Administrator;
            users.Groups.Add(admins);

            UserProfile admin = new UserProfile();
            admin.Name = "Administrator";
            admin.Password = "";
            admin.Group = UserGroup.Administrator;
            admins.Users.Add(admin);

            XmlUserGroup operators = new XmlUserGroup();
            operators.Users = new List<UserProfile>();
            operators.Name = UserGroup.Operator;
            users.Groups.Add(operators);

            UserProfile oper = new UserProfile();
            oper.Name = "Operator";
            oper.Password = "";
            oper.Group = UserGroup.Operator;
            operators.Users.Add(oper);

            return users;
        }
    }
}
