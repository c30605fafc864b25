namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// A static class holding all the property name as string which can be used
    /// in data binding.
    /// </summary>
    public static class BindingDictionary
    {
        /// <summary>
        /// Connection class
        /// </summary>
        public class Connection
        {
            /// <summary>
            /// Gets the is connected.
            /// </summary>
            /// <value>The is connected.</value>
            public static readonly string IsConnected = "IsConnected";

            /// <summary>
            /// Gets the message.
            /// </summary>
            /// <value>The message.</value>
            public static readonly string Message = "Message";
        }

        /// <summary>
        /// Device class
        /// </summary>
        public class Device
        {
            /// <summary>
            /// Gets the Uri.
            /// </summary>
            /// <value>The Uri.</value>
            public static readonly string Uri = "Uri";
            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <value>The name.</value>
            public static readonly string Name = "Name";

            /// <summary>
            /// Gets the display name.
            /// </summary>
            /// <value>The display name.</value>
            public static readonly string DisplayName = "DisplayName";

            /// <summary>
            /// Gets the state.
            /// </summary>
            /// <value>The state.</value>
            public static readonly string State = "State";

            /// <summary>
            /// Gets the object id.
            /// </summary>
            /// <value>The object id.</value>
            public static readonly string ObjectId = "ObjectId";

            /// <summary>
            /// Gets the block diagram path.
            /// </summary>
            /// <value>The block diagram path.</value>
            public static readonly string BlockDiagramPath = "BlockDiagramPath";

            /// <summary>
            /// Gets the back module path.
            /// </summary>
            /// <value>The back module path.</value>
            public static readonly string BackModulePath = "BackModulePath";

            /// <summary>
            /// Gets the thumbnail path.
            /// </summary>
            /// <value>The thumbnail path.</value>
            public static readonly string ThumbnailPath = "ThumbnailPath";

            /// <summary>
            /// Gets the high end stream path.
            /// </summary>
            /// <value>The high end stream path.</value>
            public static readonly string HighEndStreamPath = "HighEndStreamPath";

            /// <summary>
            /// Gets the help path.
            /// </summary>
            /// <value>The help path.</value>
            public static readonly string HelpPath = "HelpPath";

            /// <summary>
            /// The favarite download Uri
            /// </summary>
            public static readonly string FavariteDownloadPath = "FavariteDownloadPath";

            /// <summary>
            /// The favarite upload Uri
            /// </summary>
            public static readonly string FavariteUploadPath = "FavariteUploadPath";

            /// <summary>
            /// Gets the type.
            /// </summary>
            /// <value>The type.</value>
            public static readonly string Type = "Type";

            /// <summary>
            /// Gets the parameter folders.
            /// </summary>
            /// <value>The parameter folders.</value>
            public static readonly string ParameterFolderNameDictionary = "ParameterFolderNameDictionary";

            /// <summary>
            /// Gets the parameter tree.
            /// </summary>
            /// <value>The parameter tree.</value>
            public static readonly string ParameterTree = "ParameterTree";

            /// <summary>
            /// Gets the version.
            /// </summary>
            /// <value>The version.</value>
            public static readonly string Version = "Version";

            /// <summary>
            /// Gets the product family.
            /// </summary>
            /// <value>The product family.</value>
            public static readonly string ProductFamily = "ProductFamily";

            /// <summary>
            /// Gets the product id.
            /// </summary>
            /// <value>The product id.</value>
            public static readonly string ProductId = "ProductId";

            /// <summary>
            /// Gets the serial number.
            /// </summary>
            /// <value>The serial number.</value>
            public static readonly string SerialNumber = "SerialNumber";

            /// <summary>
            /// Gets the license key.
            /// </summary>
            /// <value>The license key.</value>
            public static readonly string LicenseKey = "LicenseKey";

            /// <summary>
            /// Gets the options.
            /// </summary>
            /// <value>The options.</value>
            public static readonly string Options = "Options";

            /// <summary>
            /// Gets the firmware version.
            /// </summary>
            /// <value>The firmware version.</value>
            public static readonly string FirmwareVersion = "FirmwareVersion";

            /// <summary>
            /// Gets the device info.
            /// </summary>
            /// <value>The device info.</value>
            public static readonly string DeviceInfo = "DeviceInfo";

            /// <summary>
            /// Like the other entries, this string must match the bound property's name exactly.
            /// Bindings and property-change notifications compare names as strings, so a mismatch
            /// fails silently instead of causing a compile error.
            /// </summary>
            public static readonly string ActiveAlarmState = "ActiveAlarmState";

            /// <summary>
            /// Gets the custom name.
            /// </summary>
            /// <value>The custom name.</value>
            public static readonly string CustomName = "CustomName";

            /// <summary>
            /// Gets the custom GUI path.
            /// </summary>
            /// <value>The custom GUI path.</value>
            public static readonly string CustomGuiPath = "CustomGuiPath";

            /// <summary>
            /// The custome GUI name.
            /// </summary>
            public static readonly string CustomeGuiFactoryInterfaceName = "ICustomModuleUiFactory";

            /// <summary>
            /// The XAP app manifest file name such as "AppManifest.xaml"
            /// </summary>
            public static readonly string XapAppManifestFileName = "AppManifest.xaml";

            /// <summary>
            /// Entry Point Assembly name attribute.
            /// </summary>
            public static readonly string XapEntryPointAssemblyAttribute = "EntryPointAssembly";

            /// <summary>
            /// The name attribute of AssemblyPart.
            /// </summary>
            public static readonly string XapAssemblyPartNameAttribute = "Name";

            /// <summary>
            /// The Source attribute of AssemblyPart. (.dll file name at the moment)
            /// </summary>
            public static readonly string XapAssemblyPartSourceAttribute = "Source";

            /// <summary>
            /// The SW version stored in version file.
            /// </summary>
            public static readonly string SWVersion = "SWVersion";

            /// <summary>
            /// The device object itself.
            /// </summary>
            public static readonly string SelfReference = "SelfReference";

            /// <summary>
            /// Event notification message cache.
            /// </summary>
            public static readonly string EventNotify = "EventNotify";

            /// <summary>
            /// Factory Recall object.
            /// </summary>
            public static readonly string FactoryRecall = "FactoryRecall";

            /// <summary>
            /// Active channels and virtual channels.
            /// </summary>
            public static readonly string ActiveChannels = "ActiveChannels";
        }

        /// <summary>
        /// Device Application Extensions class
        /// </summary>
        public class DeviceAppExtension
        {
            /// <summary>
            /// Gets the is editing enabled.
            /// </summary>
            /// <value>The is editing enabled.</value>
            public static readonly string IsEditingEnabled = "IsEditingEnabled";

            /// <summary>
            /// Gets the editing controls visibility.
            /// </summary>
            /// <value>The editing controls visibility.</value>
            public static readonly string EditingControlsVisibility = "EditingControlsVisibility";
        }

        /// <summary>
        /// Parameter folder class.
        /// </summary>
        public class ParameterFolder
        {
            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <value>The name.</value>
            public static readonly string Name = "Name";

            /// <summary>
            /// Gets the is visible.
            /// </summary>
            /// <value>The is visible.</value>
            public static readonly string IsVisible = "IsVisible";

            /// <summary>
            /// Gets the URI list.
            /// </summary>
            /// <value>The URI list.</value>
            public static readonly string UriList = "UriList";

            /// <summary>
            /// Gets the parameter panel build mode.
            /// </summary>
            /// <value>The parameter panel build mode.</value>
            public static readonly string ParameterPanelBuildMode = "ParameterPanelBuildMode";

            /// <summary>
            /// Gets the parameter panel build state.
            /// </summary>
            /// <value>The parameter panel build state.</value>
            public static readonly string ParameterPanelBuildState = "ParameterPanelBuildState";
        }

        /// <summary>
        /// Parameter class.
        /// </summary>
        public class Parameter
        {
            /// <summary>
            /// Gets the Uri.
            /// </summary>
            /// <value>The Uri.</value>
            public static readonly string Uri = "Uri";

            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <value>The name.</value>
            public static readonly string Name = "Name";

            /// <summary>
            /// Gets the is visible.
            /// </summary>
            /// <value>The is visible.</value>
            public static readonly string IsVisible = "IsVisible";

            /// <summary>
            /// Gets the is enabled.
            /// </summary>
            /// <value>The is enabled.</value>
            public static readonly string IsEnabled = "IsEnabled";

            /// <summary>
            /// Gets the is read only.
            /// </summary>
            /// <value>The is read only.</value>
            public static readonly string IsReadOnly = "IsReadOnly";

            /// <summary>
            /// Gets the change value command.
            /// </summary>
            /// <value>The change value command.</value>
            public static readonly string ChangeValueCommand = "ChangeValueCommand";

            /// <summary>
            /// Gets the value.
            /// </summary>
            /// <value>The value.</value>
            public static readonly string Value = "Value";

            /// <summary>
            /// Gets the display value.
            /// </summary>
            /// <value>The display value.</value>
            public static readonly string DisplayValue = "DisplayValue";

            /// <summary>
            /// Gets the type of the control.
            /// </summary>
            /// <value>The type of the control.</value>
            public static readonly string PreferControlType = "PreferControlType";

            /// <summary>
            /// Gets the requires SYNC set.
            /// </summary>
            /// <value>The requires SYNC set.</value>
            public static readonly string RequiresSyncSet = "RequiresSyncSet";

            /// <summary>
            /// Gets the is SYNC set in progress.
            /// </summary>
            /// <value>The is SYNC set in progress.</value>
            public static readonly string IsSyncSetInProgress = "IsSyncSetInProgress";

            /// <summary>
            /// Gets the error data.
            /// </summary>
            /// <value>The error data.</value>
            public static readonly string ErrorData = "ErrorData";

            /// <summary>
            /// Gets the description.
            /// </summary>
            /// <value>The description.</value>
            public static readonly string Description = "Description";

            /// <summary>
            /// Gets the is noisy.
            /// </summary>
            /// <value>The is noisy.</value>
            public static readonly string IsNoisy = "IsNoisy";
        }

        /// <summary>
        /// Parameter range class.
        /// </summary>
        public class ParameterRange : Parameter
        {
            /// <summary>
            /// Gets the units.
            /// </summary>
            /// <value>The units.</value>
            public static readonly string Units = "Units";

            /// <summary>
            /// Gets the minimum.
            /// </summary>
            /// <value>The minimum.</value>
            public static readonly string Minimum = "Minimum";

            /// <summary>
            /// Gets the maximum.
            /// </summary>
            /// <value>The maximum.</value>
            public static readonly string Maximum = "Maximum";

            /// <summary>
            /// Gets the Parmater decimal position.
            /// </summary>
            /// <value>The decimal position.</value>
            public static readonly string Decimal = "Decimal";

            /// <summary>
            /// Gets the information of the range is changed.
            /// </summary>
            /// <value>The renge changed.</value>
            public static readonly string RangeChanged = "RangeChanged";
        }

        /// <summary>
        /// Parameter enum class.
        /// </summary>
        public class ParameterEnum : Parameter
        {
            /// <summary>
            /// Gets the selected item.
            /// </summary>
            /// <value>The selected item.</value>
            public static readonly string SelectedItem = "SelectedItem";

            /// <summary>
            /// Gets the enum enable.
            /// </summary>
            /// <value>The enum enable.</value>
            public static readonly string EnumEnable = "EnumEnable";

            /// <summary>
            /// Gets the enum labels.
            /// </summary>
            /// <value>The enum labels.</value>
            public static readonly string EnumLabels = "EnumLabels";

            /// <summary>
            /// Gets the items.
            /// </summary>
            /// <value>The items.</value>
            public static readonly string Items = "Items";

            /// <summary>
            /// Gets value.
            /// </summary>
            /// <value>The value.</value>
            public static readonly string IntValue = "IntValue";
        }

        /// <summary>
        /// Parameter string class.
        /// </summary>
        public class ParameterString : Parameter
        {
            /// <summary>
            /// Gets the web link info to be used in the messagebox.
            /// </summary>
            /// <value>The web link info.</value>
            public static readonly string WebLinkInfo = "WebLinkInfo";

        }

        /// <summary>
        /// Parameter dynamic string list class.
        /// </summary>
        public class ParameterDynamicStringList : ParameterString
        {
            /// <summary>
            /// Gets the items.
            /// </summary>
            /// <value>The items.</value>
            public static readonly string Items = "Items";          

            /// <summary>
            /// Gets the items update counter.
            /// </summary>
            /// <value>The items update counter.</value>
            public static readonly string ItemsUpdateCounter = "ItemsUpdateCounter";
        }

        /// <summary>
        /// ParameterTableKey class.
        /// </summary>
        public class ParameterTableKey : Parameter
        {
        }

        /// <summary>
        /// ParameterTableKeyItem class.
        /// </summary>
        public class ParameterTableKeyItem : Parameter
        {
        }
         

        /// <summary>
        /// Parameter table class.
        /// </summary>
        public class ParameterTable : Parameter
        {
            /// <summary>
            /// Gets the Table Description.
            /// </summary>
            /// <value>The table description.</value>
            public static readonly string Description = "Description";

            /// <summary>
            /// Gets the MaxTableEntries.
            /// </summary>
            /// <value>The table max entries.</value>
            public static readonly string MaxTableEntries = "MaxTableEntries";

            /// <summary>
            /// Gets the Table key name.
            /// </summary>
            /// <value>The table key name.</value>
            public static readonly string KeyNames = "KeyNames";

            /// <summary>
            /// Gets the Table Child Table ids.
            /// </summary>
            /// <value>The table Child Table ids.</value>
            public static readonly string ChildTableIds = "ChildTableIds";

            /// <summary>
            /// Gets the Table Parent Table Objectids.
            /// </summary>
            /// <value>The table parent table Objectids.</value>
            public static readonly string ParentTableId = "ParentTableId";


            /// <summary>
            /// Gets the key values.
            /// </summary>
            /// <value>The key values.</value>
            public static readonly string KeyValues = "KeyValues";

            /// <summary>
            /// Gets the function name.
            /// </summary>
            /// <value>The function name.</value>
            public static readonly string FunctionName = "FunctionName";
        }

        /// <summary>
        /// Parameter table child table info class.
        /// </summary>
        public class ParameterTableChildTableInfo : Parameter
        {
            /// <summary>
            /// Gets the Table Child Table group.
            /// </summary>
            /// <value>The table Child Table group.</value>
            public static readonly string Group = "Group";
        }

        /// <summary>
        /// App Extension class.
        /// </summary>
        public class ParameterAppExtension
        {
            /// <summary>
            /// Parameter model class
            /// </summary>
            public static readonly string ParameterModel = "ParameterModel";

            /// <summary>
            /// Gets the is favorite.
            /// </summary>
            /// <value>The is favorite.</value>
            public static readonly string IsFavorite = "IsFavorite";

            /// <summary>
            /// Gets the path.
            /// </summary>
            /// <value>The path.</value>
            public static readonly string Path = "Path";

            /// <summary>
            /// Gets the value.
            /// </summary>
            /// <value>The value.</value>
            public static readonly string Value = "Value";
        }

        /// <summary>
        /// Alarm class.
        /// </summary>
        public class Alarm
        {
            /// <summary>
            /// Gets the Alarm ID.
            /// </summary>
            /// <value>The ID.</value>
            public static readonly string Id = "Id";

            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <value>The name.</value>
            public static readonly string Name = "Name";

            /// <summary>
            /// Gets the device.
            /// </summary>
            /// <value>The device.</value>
            public static readonly string Device = "Device";

            /// <summary>
            /// Gets the error level.
            /// </summary>
            /// <value>The error level.</value>
            public static readonly string ErrorLevel = "ErrorLevel";

            /// <summary>
            /// Gets the disable.
            /// </summary>
            /// <value>The disable.</value>
            public static readonly string Disable = "Disable";

            /// <summary>
            /// Gets the priority.
            /// </summary>
            /// <value>The priority.</value>
            public static readonly string Priority = "Priority";

            /// <summary>
            /// Gets the trigger.
            /// </summary>
            /// <value>The trigger.</value>
            public static readonly string Trigger = "Trigger";

            /// <summary>
            /// Gets the clear.
            /// </summary>
            /// <value>The clear.</value>
            public static readonly string Clear = "Clear";

            /// <summary>
            /// Gets the acknowledge.
            /// </summary>
            /// <value>The acknowledge.</value>
            public static readonly string Acknowledge = "Acknowledge";

            /// <summary>
            /// Gets the mute.
            /// </summary>
            /// <value>The mute.</value>
            public static readonly string Mute = "Mute";

            /// <summary>
            /// Gets the alarm flags active.
            /// </summary>
            /// <value>The alarm flags.</value>
            public static readonly string Active = "Active";

            /// <summary>
            /// Gets the alarm count.
            /// </summary>
            /// <value>The alarm count.</value>
            public static readonly string Count = "Count";

            /// <summary>
            /// Gets the data.
            /// </summary>
            /// <value>The data.</value>
            public static readonly string Data = "Data";

            /// <summary>
            /// Gets the time issued.
            /// </summary>
            /// <value>The time issued.</value>
            public static readonly string TimeIssued = "TimeIssued";

            /// <summary>
            /// Gets the alarm map.
            /// </summary>
            /// <value>The alarm map.</value>
            public static readonly string AlarmMap = "AlarmMap";

            /// <summary>
            /// Gets the alarm row color.
            /// </summary>
            /// <value>The alarm row color.</value>
            public static readonly string AlarmRowColor = "AlarmRowColor";

            /// <summary>
            /// Gets the reference param URI.
            /// </summary>
            /// <value>The reference param URI.</value>
            public static readonly string ReferenceParamUri = "ReferenceParamUri";

            /// <summary>
            /// Gets the flags.
            /// </summary>
            /// <value>The flags.</value>
            public static readonly string Flags = "Flags";

            /// <summary>
            /// Gets the hidden.
            /// </summary>
            /// <value>The hidden.</value>
            public static readonly string Hidden = "Hidden";

            /// <summary>
            /// Gets the property visibilities.
            /// </summary>
            /// <value>The property visibilities.</value>
            public static readonly string PropertyVisibilities = "GUIHINT2";

            /// <summary>
            /// Gets the assert visible.
            /// </summary>
            /// <value>The assert visible.</value>
            public static readonly string AssertVisible = "AssertVisible";

            /// <summary>
            /// Gets the disable visible.
            /// </summary>
            /// <value>The disable visible.</value>
            public static readonly string DisableVisible = "DisableVisible";

            /// <summary>
            /// Gets the acknowledge visible.
            /// </summary>
            /// <value>The acknowledge visible.</value>
            public static readonly string AcknowledgeVisible = "AcknowledgeVisible";

            /// <summary>
            /// Gets the priority visible.
            /// </summary>
            /// <value>The priority visible.</value>
            public static readonly string PriorityVisible = "PriorityVisible";

            /// <summary>
            /// Gets the mute visible.
            /// </summary>
            /// <value>The mute visible.</value>
            public static readonly string MuteVisible = "MuteVisible";

            /// <summary>
            /// Gets the trigger visible.
            /// </summary>
            /// <value>The trigger visible.</value>
            public static readonly string TriggerVisible = "TriggerVisible";

            /// <summary>
            /// Gets the clear visible.
            /// </summary>
            /// <value>The clear visible.</value>
            public static readonly string ClearVisible = "ClearVisible";

            /// <summary>
            /// Gets the count visible.
            /// </summary>
            /// <value>The count visible.</value>
            public static readonly string CountVisible = "CountVisible";
        }

        /// <summary>
        /// Alarm Control class.
        /// </summary>
        public class AlarmControl
        {
            /// <summary>
            /// Gets the value.
            /// </summary>
            /// <value>The value.</value>
            public static readonly string Value = "Value";

            /// <summary>
            /// Gets the change value command.
            /// </summary>
            /// <value>The change value command.</value>
            public static readonly string ChangeValueCommand = "ChangeValueCommand";
        }

        /// <summary>
        /// Alarm Control Enum class.
        /// </summary>
        public class AlarmControlEnum : AlarmControl
        {
            /// <summary>
            /// Gets the selected item.
            /// </summary>
            /// <value>The selected item.</value>
            public static readonly string SelectedItem = "SelectedItem";

            /// <summary>
            /// Gets the enum enable.
            /// </summary>
            /// <value>The enum enable.</value>
            public static readonly string EnumEnable = "EnumEnable";

            /// <summary>
            /// Gets the enum labels.
            /// </summary>
            /// <value>The enum labels.</value>
            public static readonly string EnumLabels = "EnumLabels";

            /// <summary>
            /// Gets the items.
            /// </summary>
            /// <value>The items.</value>
            public static readonly string Items = "Items";
        }

        /// <summary>
        /// Alarm Control Boolean class.
        /// </summary>
        public class AlarmControlBoolean : AlarmControl
        {
        }

        /// <summary>
        /// Alarm Control Numeric class.
        /// </summary>
        public class AlarmControlNumeric : AlarmControl
        {
        }

        /// <summary>
        /// Alarm panel class.
        /// </summary>
        public class AlarmPanel
        {
            /// <summary>
            /// Gets the display name.
            /// </summary>
            /// <value>The display name.</value>
            public static readonly string DisplayName = "DisplayName";

            /// <summary>
            /// Gets the names.
            /// </summary>
            /// <value>The names.</value>
            public static readonly string Names = "Names";

            /// <summary>
            /// Gets the alarm model.
            /// </summary>
            /// <value>The alarm model.</value>
            public static readonly string AlarmModel = "AlarmModel";
        }

        /// <summary>
        /// Alarm service class.
        /// </summary>
        public class AlarmService
        {
            /// <summary>
            /// Cross-device active alarm list.
            /// </summary>
            public static readonly string AllActiveAlarmList = "AllActiveAlarmList";

            /// <summary>
            /// Unified summary info.
            /// </summary>
            public class MonitoredDevice
            {
                /// <summary>
                /// Gets the id.
                /// </summary>
                /// <value>The id.</value>
                public static readonly string Id = "Id";

                /// <summary>
                /// Gets the active alarm list.
                /// </summary>
                /// <value>The active alarm list.</value>
                public static readonly string ActiveAlarmList = "ActiveAlarmList";

                /// <summary>
                /// Gets all visible alarm list.
                /// </summary>
                /// <value>All visible alarm list.</value>
                public static readonly string AllVisibleAlarmList = "AllVisibleAlarmList";

                /// <summary>
                /// Gets the summary.
                /// </summary>
                /// <value>The summary.</value>
                public static readonly string Summary = "Summary";

                /// <summary>
                /// Gets the alarm group map.
                /// </summary>
                /// <value>The alarm group map.</value>
                public static readonly string AlarmGroupMap = "AlarmGroupMap";

                /// <summary>
                /// Gets the blinking color.
                /// </summary>
                /// <value>The blinking color.</value>
                public static readonly string BlinkingColor = "BlinkingColor";

                /// <summary>
                /// Gets the major alarm count.
                /// </summary>
                /// <value>The major alarm count.</value>
                public static readonly string MajorAlarmCount = "MajorAlarmCount";

                /// <summary>
                /// Gets the minor alarm count.
                /// </summary>
                /// <value>The minor alarm count.</value>
                public static readonly string MinorAlarmCount = "MinorAlarmCount";

                /// <summary>
                /// Alarm group info.
                /// </summary>
                public class AlarmGroup
                {
                    /// <summary>
                    /// Gets the active alarms.
                    /// </summary>
                    /// <value>The active alarms.</value>
                    public static readonly string ActiveAlarms = "ActiveAlarms";

                    /// <summary>
                    /// Gets the color of the group.
                    /// </summary>
                    /// <value>The color of the group.</value>
                    public static readonly string GroupColor = "GroupColor";
                }

                /// <summary>
                /// Gets the device.
                /// </summary>
                /// <value>The device.</value>
                public static readonly string Device = "Device";

            }

            /// <summary>
            /// Cross-device statistic.
            /// </summary>
            public class Statistic
            {
                /// <summary>
                /// The total devices.
                /// </summary>
                public static readonly string TotalDevices = "TotalDevices";

                /// <summary>
                /// The active alarms.
                /// </summary>
                public static readonly string ActiveAlarms = "ActiveAlarms";
                /// <summary>
                /// number of major Alarms
                /// </summary>
                public static readonly string MajorAlarms = "MajorAlarms";
                /// <summary>
                /// number of minor Alarms
                /// </summary>
                public static readonly string MinorAlarms = "MinorAlarms";
            }
        }

        /// <summary>
        /// Favorites service class.
        /// </summary>
        public class FavoritesService
        {
            /// <summary>
            /// The Propery which determines the visibility of the SaveFavorites Button
            /// </summary>
            public static readonly string IsSaveFavoritesEnabled = "IsSaveFavoritesEnabled";
        }

        /// <summary>
        /// User account class.
        /// </summary>
        public class UserAccount
        {
            /// <summary>
            /// bind property for the administrator
            /// </summary>
            public static readonly string Administrator = "Administrator";

            /// <summary>
            /// bind property for operator
            /// </summary>
            public static readonly string Operator = "Operator";
        }

        /// <summary>
        /// Utility for General class.
        /// </summary>
        public class General
        {
            /// <summary>
            /// Gets the absolute object id.
            /// </summary>
            /// <value>The absolute object id.</value>
            public static readonly string AbsoluteObjectId = "AbsoluteObjectId";
        }

    }
}
