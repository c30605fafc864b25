using System;
using System.IO;
using System.Threading;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    public class UsersTests : FrameFilesTests
    {
        private readonly string _usersXml;

        public UsersTests()
        {
            _usersXml = Path.Combine(_folder, "user", "users.xml");
        }

        private static bool? Load(UserProfileManager manager)
        {
            bool? result = null;
            var done = new ManualResetEventSlim();
            // The handler is never removed; each test builds its own manager, so it only outlives
            // the call on that instance.
            manager.OnLoadUsersEvent += r => { result = r; done.Set(); };
            manager.LoadUsers();
            Assert.True(done.Wait(5000), "no load result");
            return result;
        }

        private static bool? Save(UserProfileManager manager)
        {
            bool? result = null;
            var done = new ManualResetEventSlim();
            manager.OnSaveUsersEvent += r => { result = r; done.Set(); };
            manager.SaveUsers();
            // Save waits up to 20 s against 5 s for Load, and the no-connection test needs its
            // failure result to arrive within it.
            Assert.True(done.Wait(20000), "no save result");
            return result;
        }

        [Fact]
        public void MissingUsersFileGetsTheDefaultsSavedBack()
        {
            var manager = new UserProfileManager();
            bool? saved = null;
            var savedEvent = new ManualResetEventSlim();
            manager.OnSaveUsersEvent += r => { saved = r; savedEvent.Set(); };
            manager.SaveUsers();   // nothing loaded: writes nothing, else the load finds no users and no defaults

            // With no file, the load still succeeds and writes the defaults back; that save is
            // reported through the handler attached above.
            Assert.True(Load(manager));
            Assert.True(savedEvent.Wait(5000));
            Assert.True(saved);
            // GetUser matches names regardless of case and returns null for an unknown one.
            Assert.Equal(UserGroup.Administrator, manager.GetUser("ADMINISTRATOR").Group);
            Assert.Equal(UserGroup.Operator, manager.GetUser("operator").Group);
            Assert.Null(manager.GetUser("nobody"));
            Assert.Contains("Administrator", File.ReadAllText(_usersXml));
        }

        [Fact]
        public void SaveThenLoadKeepsPasswordAndAccessMode()
        {
            // A single Operator with an empty Password element.
            File.WriteAllText(_usersXml, "<Users><Group Name=\"Operator\"><User><Name>Operator</Name><Password /></User></Group></Users>");
            var manager = new UserProfileManager();
            Assert.True(Load(manager));
            UserProfile oper = manager.GetUser("Operator");
            // The profile from GetUser is the one saved, so changing it changes what SaveUsers
            // writes.
            oper.Password = "secret";
            oper.AccessMode = AccessMode.Advanced;
            Assert.True(Save(manager));

            // A fresh manager reads only from the file, so its values prove the round trip.
            var again = new UserProfileManager();
            Assert.True(Load(again));
            UserProfile loaded = again.GetUser("Operator");
            Assert.Equal("secret", loaded.Password);
            Assert.Equal(AccessMode.Advanced, loaded.AccessMode);
            Assert.Equal(UserGroup.Operator, loaded.Group);
        }

        [Fact]
        public void SaveWithNoConnectionReportsFailure()
        {
            File.WriteAllText(_usersXml, "<Users><Group Name=\"Operator\"><User><Name>Operator</Name><Password /></User></Group></Users>");
            var manager = new UserProfileManager();
            Assert.True(Load(manager));
            HostFrameInfo.Instance.FrameUri = "127.0.0.2";
            Assert.False(Save(manager));
        }
    }
}
