/*
 * Stores favorites for a user: each UserSetting keeps a SlotMap from slot id to an ISlot, and each
 * slot keeps a list of parameter ids. HasFavorite answers from that map, GetSlot and AddSlot read
 * and fill it, and SetSlotMap replaces it as a whole by reference. A slot marked Dirty reports no
 * parameter ids until its flag is cleared, though the ids stay stored.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public interface IUserSetting
    {
        /// <summary>
        /// check if this user has favorite information
        /// </summary>
        /// <param name="slotId"></param>
        /// <param name="parameterId"></param>
        /// <returns></returns>
        bool HasFavorite(int slotId, int parameterId);
        
        /// <summary>
        /// Get Slot information
        /// </summary>
        /// <param name="slotId"></param>
        /// <returns></returns>
        UserSetting.ISlot GetSlot(int slotId);
        
        /// <summary>
        /// Add slot information
        /// </summary>
        /// <param name="slotId"></param>
        /// <param name="slot"></param>
        void AddSlot(int slotId, UserSetting.ISlot slot);
        
        /// <summary>
        /// Get slot favorite info map
        /// </summary>
        /// <returns></returns>
        UserSetting.SlotMap GetSlotMap();
    }

    public class UserSetting : IUserSetting
    {
        #region Properties

        public string Name { get; set; }

        public string Password { get; set; }

        #endregion

        public UserSetting()
        {
        }        

        #region Public members

        /// <summary>
        /// Returns null when the map is null or has no entry for slotId. If the key is present with
        /// a null value, that entry is removed from the map as a side effect and null is returned.
        /// </summary>
        public ISlot GetSlot(int slotId)
        {
            ISlot ret = null;
            if (_slots != null && _slots.TryGetValue(slotId, out ret) && ret == null)
            {
                _slots.Remove(slotId);
            }

            return ret;
        }

        /// <summary>
        /// Does nothing when the map is null, which happens after SetSlotMap(null); Dictionary.Add
        /// throws ArgumentException when slotId is already present.
        /// </summary>
        public void AddSlot(int slotId, ISlot slot)
        {
            if (_slots != null)
            {
                _slots.Add(slotId, slot);
            }
        }

        /// <summary>
        /// Keeps the caller's map itself, so later AddSlot calls change that map; passing null
        /// makes GetSlot and HasFavorite report nothing and makes AddSlot do nothing.
        /// </summary>
        public void SetSlotMap(SlotMap slotMap)
        {
            _slots = slotMap;
        }

        /// <summary>
        /// Returns the live map, not a copy, so changes the caller makes show up here.
        /// </summary>
        public SlotMap GetSlotMap()
        {
            return _slots;
        }

        /// <summary>
        /// True only when the map exists, holds a non-null slot for slotId, and that slot reports
        /// the parameter id. For example, with slot 3 holding ids 7 and 9, HasFavorite(3, 9) is
        /// true and HasFavorite(3, 8) is false; if slot 3 is dirty, both are false.
        /// </summary>
        public bool HasFavorite(int slotId, int parameterId)
        {
            ISlot slot = null;
            if (_slots == null || !_slots.TryGetValue(slotId, out slot) || slot == null || !slot.HasParameterId(parameterId))
            {
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Starts as an empty map, so a new UserSetting accepts slots without a call to SetSlotMap.
        /// </summary>
        private SlotMap _slots = new SlotMap();

        /// <summary>
        /// Mutable slot record; its properties have private setters and change only through the Set
        /// methods.
        /// </summary>
        public class Slot : ISlot
        {
            #region Properties

            public int Id { get; private set; }

            public int ProductFamily { get; private set; }

            public int ProductId { get; private set; }

            public bool Dirty { get; private set; }

            #endregion

            /// <summary>
            /// The value -1 marks Id, ProductFamily and ProductId as not yet set; a new slot is not
            /// dirty and has no ids.
            /// </summary>
            public Slot()
            {
                Id = ProductFamily = ProductId = -1;
                Dirty = false;
            }

            #region Public members

            /// <summary>
            /// A dirty slot answers false for every id, even for ids still in the list.
            /// </summary>
            public bool HasParameterId(int parameterId)
            {
                if (Dirty)
                {
                    return false;
                }

                return _parameterIds.Contains(parameterId);
            }

            /// <summary>
            /// Keeps ids unique by ignoring an id that is already in the list.
            /// </summary>
            public void AddParameterId(int parameterId)
            {
                if (!_parameterIds.Contains(parameterId))
                {
                    _parameterIds.Add(parameterId);
                }
            }

            /// <summary>
            /// Removes the id if it is present and ignores an absent id.
            /// </summary>
            public void RemoveParameterId(int parameterId)
            {
                _parameterIds.Remove(parameterId);
            }

            public void ClearParameterIds()
            {
                _parameterIds.Clear();
            }

            /// <summary>
            /// Returns the live list, not a copy, so adding through it skips the duplicate check in
            /// AddParameterId.
            /// </summary>
            public List<int> GetParameterIds()
            {
                return _parameterIds;
            }

            public void SetDirty(bool dirty)
            {
                Dirty = dirty;
            }

            public void SetId(int id)
            {
                Id = id;
            }

            public void SetProductFamily(int productFamily)
            {
                ProductFamily = productFamily;
            }

            public void SetProductId(int productId)
            {
                ProductId = productId;
            }
            
            #endregion

            private List<int> _parameterIds = new List<int>();
        }

        /// <summary>
        /// Interface that UserSetting.Slot implements; SlotMap stores slots through it.
        /// </summary>
        public interface ISlot
        {
            int Id { get; }
            
            int ProductFamily { get; }
            
            int ProductId { get; }

            bool Dirty { get; }

            bool HasParameterId(int parameterId);

            void AddParameterId(int parameterId);

            void RemoveParameterId(int parameterId);

            void ClearParameterIds();

            List<int> GetParameterIds();
            
            void SetDirty(bool dirty);

            void SetId(int id);

            void SetProductFamily(int productFamily);

            void SetProductId(int productId);
        }

        /// <summary>
        /// Dictionary from slot id to ISlot with no members of its own; keys are unique and values
        /// may be null.
        /// </summary>
        public class SlotMap : Dictionary<int, ISlot>
        {
        }
    }

}
