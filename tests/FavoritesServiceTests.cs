using System;
using System.IO;
using System.Threading;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    public class FavoritesServiceTests : FrameFilesTests
    {
        [Fact]
        public void FavouritesAreSavedToTheUsersFileOnTheFrame()
        {
            FavoritesService service = FavoritesService.Instance;
            // Marking a favorite is what turns IsSaveFavoritesEnabled on. The saved XML is later
            // checked for the identifier's last field, 501.
            service.UpdateFavorite("127.0.0.1:1.0.1.0.501", true);
            Assert.True(service.IsSaveFavoritesEnabled);

            var done = new ManualResetEventSlim();
            // Only a terminal state sets the event, so a failed transfer also ends the wait and
            // the test fails on the file read rather than hanging. The name "Operator" gives the
            // file name Operator_favorites.xml.
            service.SaveDeviceFavorites((ra, obj, token) =>
            {
                TransferState state = ((FileTransferObject)obj).State;
                if (state == TransferState.Completed || state == TransferState.Failed || state == TransferState.Error)
                    done.Set();
            }, 1, "Operator");

            Assert.True(done.Wait(5000));
            string xml = File.ReadAllText(Path.Combine(_folder, "user", "Operator_favorites.xml"));
            Assert.Contains("501", xml);
            // A finished save turns the flag off again.
            Assert.False(service.IsSaveFavoritesEnabled);
        }

        [Fact]
        public void OnlyAChangeIsAnnouncedAndAParameterIsNamedBySlotAndId()
        {
            FavoritesService service = FavoritesService.Instance;
            int changes = 0;
            Action count = () => changes++;
            // The handler is on the singleton, so finally removes it to keep it from counting in
            // other tests.
            service.OnFavoritesChanged += count;
            try
            {
                service.UpdateFavorite("127.0.0.1:1.0.2.0.7", true);
                // Repeating an add is not a change. The trace is add 1, repeat 0, remove 1, bare
                // address 0, giving the 2 asserted below.
                service.UpdateFavorite("127.0.0.1:1.0.2.0.7", true);
                Assert.True(service.IsFavorite("127.0.0.1:1.0.2.0.7"));
                // Differs from the added identifier only in one field, so identifiers must match
                // whole.
                Assert.False(service.IsFavorite("127.0.0.1:1.0.1.0.7"));
                service.UpdateFavorite("127.0.0.1:1.0.2.0.7", false);
                service.UpdateFavorite("127.0.0.1", true);
                Assert.False(service.IsFavorite("127.0.0.1:1.0.2.0.7"));
                Assert.Equal(2, changes);
            }
            finally
            {
                service.OnFavoritesChanged -= count;
            }
        }
    }
}
