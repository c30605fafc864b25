using System;
using System.IO;
using System.Net;
using System.Threading;
using Frame;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.VelranexFtp;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    // The steps the configuration tab (access mode) and the frame view (lock mode) take: the
    // current user's profile changed, the users saved on the frame, then loaded again.
    public class AccessModeTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "access-" + Guid.NewGuid().ToString("N"));
        private readonly FrameStandIn _frame;

        public AccessModeTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "user"));
            _frame = new FrameStandIn(IPAddress.Loopback, _folder, 8080);
            _frame.Start();
            DeviceManager.Instance.Adapters[DeviceManager.DeviceType.VelranexFtp] = new VelranexFtpAdapter();
            HostFrameInfo.Instance.FrameUri = "127.0.0.1";
        }

        public void Dispose()
        {
            DeviceManager.Instance.Adapters.Clear();
            _frame.Dispose();
            Directory.Delete(_folder, true);
        }

        internal static bool Run(Action<UserProfileManager.OnLoadUsers> add, Action<UserProfileManager.OnLoadUsers> remove, Action start)
        {
            bool result = false;
            var done = new ManualResetEventSlim();
            UserProfileManager.OnLoadUsers handler = r => { result = r; done.Set(); };
            add(handler);
            start();
            Assert.True(done.Wait(5000), "no result");
            remove(handler);
            return result;
        }

        internal static bool Load()
        {
            var m = UserProfileManager.Instance;
            return Run(h => m.OnLoadUsersEvent += h, h => m.OnLoadUsersEvent -= h, m.LoadUsers);
        }

        internal static bool Save()
        {
            var m = UserProfileManager.Instance;
            return Run(h => m.OnSaveUsersEvent += new UserProfileManager.OnSaveUsers(h), h => m.OnSaveUsersEvent -= new UserProfileManager.OnSaveUsers(h), m.SaveUsers);
        }

        internal static void WriteUsers(string folder, params UserProfile[] users)
        {
            var groups = new Users { Groups = new System.Collections.Generic.List<XmlUserGroup>() };
            foreach (UserProfile u in users)
                groups.Groups.Add(new XmlUserGroup { Name = u.Group, Users = new System.Collections.Generic.List<UserProfile> { u } });
            File.WriteAllBytes(Path.Combine(folder, "user", "users.xml"), UsersSerialzer.Execute(groups));
        }

        [Fact]
        public void AccessModeAndLockModeAreSavedWithTheUsersAndReadBack()
        {
            WriteUsers(_folder, new UserProfile { Name = "Administrator", Password = "", Group = UserGroup.Administrator });
            Assert.True(Load());
            ICurrentUser current = CurrentUserRetriever.Instance.CurrentUser;
            current.Profile = UserProfileManager.Instance.GetUser("Administrator");

            current.Profile.AccessMode = AccessMode.Advanced;
            Assert.True(Save());
            Assert.True(Load());
            Assert.Equal(AccessMode.Advanced, UserProfileManager.Instance.GetUser("Administrator").AccessMode);

            // The lock button flips the reloaded profile between None and Control (any other mode
            // becomes None).
            foreach (AccessMode expected in new[] { AccessMode.None, AccessMode.Control })
            {
                IUserProfile user = UserProfileManager.Instance.GetUser(current.Profile.Name);
                user.AccessMode = current.Profile.AccessMode == AccessMode.None ? AccessMode.Control : AccessMode.None;
                current.Profile = user;
                Assert.True(Save());
                Assert.True(Load());
                Assert.Equal(expected, UserProfileManager.Instance.GetUser("administrator").AccessMode);
            }
        }
    }
}
