/*
 * Tracks which parameters the user has marked as favourites and saves them to the frame.
 * IsFavorite and UpdateFavorite turn a parameter uri into a slot id and a parameter id, then read
 * or change the shared UserSetting under a lock. A real change turns IsSaveFavoritesEnabled on and
 * raises OnFavoritesChanged. SaveDeviceFavorites copies the setting into a Favorites object,
 * serializes it to xml and sends it as a frame file transfer, turning the save flag off once the
 * transfer reports Done.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    /// <summary>
    /// The current user's favourite parameters, by slot (the device's object id) and parameter id.
    /// </summary>
    public interface IFavoritesService : INotifyPropertyChanged
    {
        event Action OnFavoritesChanged;
        bool IsSaveFavoritesEnabled { get; }
        bool IsFavorite(string uri);
        void UpdateFavorite(string uri, bool isFavorite);
        void SaveDeviceFavorites(ResponseCallback callback, int deviceObjectId, string userName);
    }

    /// <summary>
    /// Keeps favourites in a UserSetting. A parameter uri "frame:1.0.slot.0.parameter" names the
    /// slot (its device's) by its third id and the parameter by its last. Saving writes the
    /// favourites as the Favorites xml to the user's file on the frame.
    /// </summary>
    public class FavoritesService : NotifyPropertyChangedBase, IFavoritesService
    {
        private static readonly FavoritesService _instance = new FavoritesService();
        /// <summary>
        /// Every read and write of the favourites locks on this object, so a save copies a
        /// consistent set.
        /// </summary>
        private readonly UserSetting _setting = new UserSetting();
        /// <summary>
        /// True after an unsaved change; only a transfer answered as Done clears it.
        /// </summary>
        private bool _isSaveFavoritesEnabled;

        public static FavoritesService Instance
        {
            get { return _instance; }
        }

        public event Action OnFavoritesChanged;

        public bool IsSaveFavoritesEnabled
        {
            get { return _isSaveFavoritesEnabled; }
            private set
            {
                // Raising only on a real change keeps repeated edits from notifying bindings
                // again.
                if (_isSaveFavoritesEnabled != value)
                {
                    _isSaveFavoritesEnabled = value;
                    NotifyPropertyChanged(BindingDictionary.FavoritesService.IsSaveFavoritesEnabled);
                }
            }
        }

        public bool IsFavorite(string uri)
        {
            int slotId, parameterId;
            lock (_setting)
            {
                // A uri that does not parse counts as not a favourite; for example "frame", with
                // no colon, gives false.
                return ToIds(uri, out slotId, out parameterId) && _setting.HasFavorite(slotId, parameterId);
            }
        }

        /// <summary>
        /// Only a change of state raises OnFavoritesChanged.
        /// </summary>
        public void UpdateFavorite(string uri, bool isFavorite)
        {
            int slotId, parameterId;
            lock (_setting)
            {
                // A uri that does not parse, or a request that matches the current state (such as
                // marking a favourite again), returns without touching the save flag or raising
                // the event.
                if (!ToIds(uri, out slotId, out parameterId) || _setting.HasFavorite(slotId, parameterId) == isFavorite)
                {
                    return;
                }
                UserSetting.ISlot slot = _setting.GetSlot(slotId);
                // The first favourite in a slot creates the slot's entry; removing an id here
                // never removes the slot itself.
                if (slot == null)
                {
                    slot = new UserSetting.Slot();
                    slot.SetId(slotId);
                    _setting.AddSlot(slotId, slot);
                }
                if (isFavorite)
                {
                    slot.AddParameterId(parameterId);
                }
                else
                {
                    slot.RemoveParameterId(parameterId);
                }
            }
            // The flag and the event are set and raised after the lock is released, so handlers
            // run without holding it.
            IsSaveFavoritesEnabled = true;
            if (OnFavoritesChanged != null)
            {
                OnFavoritesChanged();
            }
        }

        /// <summary>
        /// Writes the favourites to "/user/{userName}_favorites.xml"; the callback, if any, gets the
        /// transfer's answer.
        /// </summary>
        public void SaveDeviceFavorites(ResponseCallback callback, int deviceObjectId, string userName)
        {
            var favorites = new Favorites();
            lock (_setting)
            {
                // Slots are copied under the lock, and null entries are skipped. This means
                // serialization and the transfer work on a snapshot that later edits do not
                // change.
                favorites.Slots = _setting.GetSlotMap().Values.Where(s => s != null).Select(s => new Slot
                {
                    SlotId = s.Id,
                    FamilyId = s.ProductFamily,
                    ProductId = s.ProductId,
                    Params = s.GetParameterIds().Select(id => new Param { Id = id }).ToList()
                }).ToList();
            }

            var stream = new MemoryStream();
            new XmlSerializer(typeof(Favorites)).Serialize(stream, favorites);

            var fto = new FileTransferObject();
            // userName is used as given; "op1" gives "/user/op1_favorites.xml".
            fto.Filename = "/user/" + userName + "_favorites.xml";
            fto.FileData = stream.ToArray();
            fto.FileSize = fto.FileData.Length;

            // The save flag is cleared only when the answer is a FileTransferObject in the Done
            // state, so any other answer leaves saving enabled. The caller's callback gets every
            // answer either way.
            ResponseCallback onSaved = (ra, obj, token) =>
            {
                var done = obj as FileTransferObject;
                if (done != null && done.State == TransferState.Done)
                {
                    IsSaveFavoritesEnabled = false;
                }
                if (callback != null)
                {
                    callback(ra, obj, token);
                }
            };
            var arguments = new RequestArguments(HostFrameInfo.Instance.FrameUri, RequestType.VelranexFtpPut, fto);
            DeviceManager.Instance.Request(new RequestContext(arguments, onSaved, deviceObjectId));
        }

        private static bool ToIds(string uri, out int slotId, out int parameterId)
        {
            // Both ids are 0 whenever the method returns false.
            slotId = parameterId = 0;
            // A uri without ids (the frame's address alone) names no parameter.
            if (string.IsNullOrEmpty(uri) || uri.IndexOf(':') < 0)
            {
                return false;
            }
            // Only the text after the last colon is split, so colons earlier in the address do not
            // matter. For "frame:1.0.7.0.42", ids are 1,0,7,0,42, giving slotId 7 and parameterId
            // 42. Fewer than four ids, or a non-number at either place, gives false.
            string[] ids = uri.Substring(uri.LastIndexOf(':') + 1).Split('.');
            return ids.Length >= 4 && int.TryParse(ids[2], out slotId) && int.TryParse(ids[ids.Length - 1], out parameterId);
        }
    }
}
