using System;
using System.IO;
using System.Net;
using Frame;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.FlexLogonShell;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.VelranexFtp;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    // The password manager's steps (users loaded, the chosen user's password set, users saved),
    // then the login shell's rule against the users loaded again from the frame.
    public class PasswordTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "password-" + Guid.NewGuid().ToString("N"));
        private readonly FrameStandIn _frame;

        public PasswordTests()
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

        [Fact]
        public void ChangedPasswordIsSavedAndAcceptedByTheLogin()
        {
            AccessModeTests.WriteUsers(_folder,
                new UserProfile { Name = "Administrator", Password = "", Group = UserGroup.Administrator },
                new UserProfile { Name = "Operator", Password = "old", Group = UserGroup.Operator });
            Assert.True(AccessModeTests.Load());
            UserProfileManager.Instance.GetUser("Operator").Password = "new";
            Assert.True(AccessModeTests.Save());

            var login = new LoginShellViewModel();
            Assert.True(AccessModeTests.Load());
            login.UserName = "Operator";
            login.Password = "old";
            Assert.False(login.Login());
            login.Password = "new";
            Assert.True(login.Login());
            Assert.Equal(UserGroup.Operator, CurrentUserRetriever.Instance.CurrentUser.Profile.Group);
        }
    }
}
