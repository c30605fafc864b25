/*
 * Carries the settings a parameter table view is built from: device, table URI, path prefix,
 * filter key, default group, permission flags and display options. All values are fixed at
 * construction. CloseTable calls back into whoever opened the table. TableParameterInfo describes
 * a table location by ID, key, group and single-row flag, and is read when a path context opens a
 * table.
 */
using System;
using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    public class ParameterTableContext : IParameterTableViewContext
    {
        /// <summary>
        /// In ParameterControlViewModel this is OnCloseParameterTable, which disposes the table
        /// view and shows the parameter panel again.
        /// </summary>
        private Action _closeTableCallback;

        public Framework.DeviceManagement.IDevice Device { get; private set; }

        public string ParameterTableUri { get; private set; }

        /// <summary>
        /// ParameterControlViewModel passes the device's DisplayName here.
        /// </summary>
        public string ParameterTablePathPrefix { get; private set; }
      
        public IList<string> ParameterTableFilterKey { get; private set; }

        public string ParameterTableDefaultGroupName { get; private set; }

        public bool IsParameterControlEnabled { get; private set; }
        public bool IsFullAccessNoFavoritesModeEnabled { get; private set; }

        public bool IsShowTitleRegion { get; private set; }

        public bool IsShowKeyColumn { get; private set; }

        public bool IsTableViewOnly { get; private set; }

        public ParameterTableContext(Framework.DeviceManagement.IDevice device, 
            string tableUri,
            string pathPrefix, 
            IList<string> filterKey,
            string defaultGroupName, 
            bool isParameterControlEnabled, 
            bool isFullAccessNoFavoritesModeEnabled,
            Action closeTableCallback,
            bool isShowTitleRegion = true,
            bool isShowKeyColumn = true,
            bool isTableViewOnly = false)
        {
            this.Device = device;
            this.ParameterTableUri = tableUri;
            this.ParameterTablePathPrefix = pathPrefix;
            this.ParameterTableFilterKey = filterKey;
            this.ParameterTableDefaultGroupName = defaultGroupName;
            this.IsParameterControlEnabled = isParameterControlEnabled;
            this.IsFullAccessNoFavoritesModeEnabled = isFullAccessNoFavoritesModeEnabled;
            this._closeTableCallback = closeTableCallback;
            this.IsShowTitleRegion = isShowTitleRegion;
            this.IsShowKeyColumn = isShowKeyColumn;
            this.IsTableViewOnly = isTableViewOnly;
        }

        public void CloseTable()
        {
            // There is no null check, so a context built with a null callback throws
            // NullReferenceException here.
            this._closeTableCallback();
        }
    }

    /// <summary>
    /// Class representing the information for a table object
    /// </summary>
    public class TableParameterInfo : ITableParameterInfo, IParameterInfo
    {
        public TableParameterInfo(string tableId, IList<string> key, string group, bool singleRow = false)
        {
            this.TableID = tableId;
            this.Key = key;
            this.GroupName = group;
            this.SingleRow = singleRow;
        }

        public string TableID { get; set; }
        public IList<string> Key { get; set; }
        public string GroupName { get; set; }

        /// <summary>
        /// When true, ParameterControlViewModel shows the table in the row-group view instead of
        /// the full table view.
        /// </summary>
        public bool SingleRow { get; set; }
    }
}
