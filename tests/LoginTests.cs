using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.FlexLogonShell;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    // The login shell's rule, against the users UserProfileManager loads from the frame.
    public class LoginTests : FrameFilesTests
    {
        [Fact]
        public void LoginAcceptsOnlyAKnownNameWithItsPassword()
        {
            var admin = new UserProfile { Name = "Administrator", Password = "secret", Group = UserGroup.Administrator };
            var users = new Users { Groups = new List<XmlUserGroup> { new XmlUserGroup { Name = UserGroup.Administrator, Users = new List<UserProfile> { admin } } } };
            File.WriteAllBytes(Path.Combine(_folder, "user", "users.xml"), UsersSerialzer.Execute(users));
            var loaded = new ManualResetEventSlim();
            // Attached before the view model is created, since its construction is what raises the
            // load result waited on below.
            UserProfileManager.OnLoadUsers onLoad = result => loaded.Set();
            UserProfileManager.Instance.OnLoadUsersEvent += onLoad;
            var login = new LoginShellViewModel();
            Assert.True(loaded.Wait(5000));
            // Detached from the singleton so later tests do not set this event.
            UserProfileManager.Instance.OnLoadUsersEvent -= onLoad;

            // Password is still unset here; the name check fails first.
            login.UserName = "Nobody";
            Assert.False(login.Login());
            Assert.Equal("Unknown user name.", login.Message);

            // The lower-case name is accepted, so names match regardless of case, while the
            // password is still checked.
            login.UserName = "administrator";
            login.Password = "wrong";
            Assert.False(login.Login());
            Assert.Equal("Wrong password.", login.Message);

            login.Password = "secret";
            Assert.True(login.Login());
            IUserProfile current = CurrentUserRetriever.Instance.CurrentUser.Profile;
            // The current user carries the stored spelling, not the typed one.
            Assert.Equal("Administrator", current.Name);
            Assert.True(current.IsAuthenticated);
        }
    }
}
