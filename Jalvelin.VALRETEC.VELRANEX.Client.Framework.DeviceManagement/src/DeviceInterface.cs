using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// Interface used to store connection status information.
    /// </summary>
    public interface IConnection : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
        Boolean IsConnected { get; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        String Message { get; }
    }

    /// <summary>
    /// Supported file access rights.
    /// </summary>
    public enum FileAccessRight
    {
        /// <summary>
        /// Has the privilege to upload, download, and/or delete a file.
        /// </summary>
        UploadDownloadDeleteFile = 0,

        /// <summary>
        /// Has the privilege to create a new folder or delete an empty folder.
        /// </summary>
        CreateDeleteFolder = 1,
    }

    /// <summary>
    /// Supported file types.
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// A directory.
        /// </summary>
        Directory = 0,

        /// <summary>
        /// A file.
        /// </summary>
        File = 1,
    }

    /// <summary>
    /// Represents an object id tree.
    /// </summary>
    public interface IObjectIdTree
    {
        /// <summary>
        /// Gets the root node of the tree.
        /// </summary>
        /// <value>The root node.</value>
        IObjectIdTreeNode Root { get; }

        /// <summary>
        /// Finds the node specified by OID array.
        /// </summary>
        /// <param name="oidArray">The OID array.</param>
        /// <returns>The node; and null if not found.</returns>
        IObjectIdTreeNode FindNode(Int32[] oidArray);
    }

    /// <summary>
    /// Object ID Tree Node, the object element of the tree.
    /// </summary>
    public interface IObjectIdTreeNode : INotifyPropertyChanged, IComparable
    {
        /// <summary>
        /// Gets the object id.
        /// </summary>
        /// <value>The object id.</value>
        Int32 ObjectId { get; }

        /// <summary>
        /// Gets the node full oid array.
        /// </summary>
        /// <value>The node oid array.</value>
        Int32[] AbsoluteObjectId { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        String Name { get; }

        /// <summary>
        /// Gets the object type of the node.
        /// </summary>
        /// <value>The object type of the node.</value>
        ObjectType NodeObjectType { get; }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        IObjectIdTreeNode Parent { get; }

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <value>The children.</value>
        IEnumerable<IObjectIdTreeNode> Children { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        Object Value { get; }

        /// <summary>
        /// Common property. Used to reference some object.
        /// </summary>
        Object UserData { get; set; }

        /// <summary>
        /// OnObjectIdTreeChanged
        /// </summary>
        event ObjectIdTreeChangedEventHandler OnObjectIdTreeChanged;

        /// <summary>
        /// OnObjectIdTreeChildrenChanged
        /// </summary>
        event OjbectIdTreeChildrenChangedEventHandler OnObjectIdTreeChildrenChanged;
    }

    /// <summary>
    /// Property item in preset.
    /// </summary>
    public interface IPreset
    {
        /// <summary>
        /// Gets or sets unique id of the preset. It is the response id set to 
        /// session.ObjectId.
        /// </summary>
        /// <value>The id.</value>
        Int32 Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the preset.
        /// </summary>
        /// <value>The name.</value>
        String Name { get; set; }

        /// <summary>
        /// Gets or sets the metadata of the preset.
        /// </summary>
        /// <value>The metadata.</value>
        String Metadata { get; set; }

        /// <summary>
        /// Gets or sets the metadata URI for use in request object.
        /// </summary>
        /// <value>The URI.</value>
        String Uri { get; set; }
    }

    /// <summary>
    /// Interface that used to request data from device.
    /// </summary>
    public interface IProtocalAdapter
    {
        /// <summary>
        /// Creates the request session.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <param name="onError">The on error.</param>
        /// <returns>IRequestSession.</returns>
        IRequestSession CreateRequestSession(ResponseCallback2 callback, ResponseErrorCallback onError);

        /// <summary>
        /// Requests the specified rc.
        /// </summary>
        /// <param name="rc">The rc.</param>
        void Request(RequestContext rc);

        /// <summary>
        /// Requests the specified rc list.
        /// </summary>
        /// <param name="rcList">The rc list.</param>
        void Request(List<RequestContext> rcList);

        /// <summary>
        /// Cancels the request.
        /// </summary>
        /// <param name="userToken">The user token.</param>
        void CancelRequest(Object userToken);

        /// <summary>
        /// Assigns the specified URI.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="value">The value.</param>
        /// <param name="isRelativeValueChange">The is relative value change.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>Boolean.</returns>
        Boolean Assign(String uri, Object value, Boolean isRelativeValueChange, String propertyName);

        /// <summary>
        /// Polls the specified URI.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>Boolean.</returns>
        Boolean Poll(String uri, String propertyName);

        /// <summary>
        /// Terminates this instance.
        /// </summary>
        void Terminate();
    }
     
    /// <summary>
    /// Extended the IProtocalAdapter interface to provide various properties
    /// </summary>
    public interface IProtocalAdapterEx : IProtocalAdapter
    {
        /// <summary>
        /// Assigns the specified req type.
        /// </summary>
        /// <param name="reqType">Type of the req.</param>
        /// <param name="reqSubType">Type of the req sub.</param>
        /// <param name="inputArgs">The input args.</param>
        /// <returns>Boolean.</returns>
        Boolean Assign(RequestType reqType, String reqSubType, InputArgs inputArgs);

        /// <summary>
        /// Assigns the specified req type.
        /// </summary>
        /// <param name="reqType">Type of the req.</param>
        /// <param name="reqSubType">Type of the req sub.</param>
        /// <returns>Boolean.</returns>
        Boolean Assign(RequestType reqType, String reqSubType);

        /// <summary>
        /// Adds the connect callback.
        /// </summary>
        /// <param name="connectHandler">The connect handler call back.</param>
        void AddConnectCallback(ConnectHandler connectHandler);

        /// <summary>
        /// Adds the result callback.
        /// </summary>
        /// <param name="resultHandler">The result handler.</param>
        void AddResultCallback(ResultHandler resultHandler);

        /// <summary>
        /// Removes the connect callback.
        /// </summary>
        /// <param name="connectHandler">The connect handler call back.</param>
        void RemoveConnectCallback(ConnectHandler connectHandler);

        /// <summary>
        /// Removes the result callback.
        /// </summary>
        /// <param name="resultHandler">The result handler.</param>
        void RemoveResultCallback(ResultHandler resultHandler);
    }
    /// <summary>
    /// Interface that manages the streaming interface
    /// </summary>
    public interface IRequestSession : IDisposable
    {
        /// <summary>
        /// Gets the session id.
        /// </summary>
        /// <value>The session id.</value>
        Int32 SessionId { get; }

        /// <summary>
        /// Gets the on response completed.
        /// </summary>
        /// <value>The on response completed.</value>
        ResponseCallback2 OnResponseCompleted { get; }

        /// <summary>
        /// Gets the on response error.
        /// </summary>
        /// <value>The on response error.</value>
        ResponseErrorCallback OnResponseError { get; }

        /// <summary>
        /// Requests the specified arg.
        /// </summary>
        /// <param name="arg">The arg.</param>
        void Request(RequestArguments arg);
    }

    /// <summary>
    /// Interface used to get loaded XAP dll information.
    /// </summary>
    public interface IXapDescription
    {
        /// <summary>
        /// Gets the loaded dll names.
        /// </summary>
        /// <value>The loaded dll names.</value>
        IEnumerable<String> LoadedDllNames { get; }

        /// <summary>
        /// Gets the name of the entry dll.
        /// </summary>
        /// <value>The name of the entry dll.</value>
        String EntryDllName { get; }
    }

    /// <summary>
    /// Response callback.
    /// </summary>
    public delegate void ResponseCallback(RequestArguments ra, Object obj, Object token);

    /// <summary>
    /// Response callback 2.
    /// </summary>
    public delegate void ResponseCallback2(RequestArguments ra, Response res);

    /// <summary>
    /// Response callback error.
    /// </summary>
    public delegate void ResponseErrorCallback(RequestArguments ra, System.Exception err);

    /// <summary>
    /// Delegate for alarm notifications.
    /// </summary>
    public delegate void AlarmNotification(IObjectIdTreeNode deviceTreeNode, IAlarm alarm);

    /// <summary>
    /// Delegate fr connection notifications.
    /// </summary>
    public delegate void ConnectHandler(bool bSucceed);

    /// <summary>
    /// Notification type pass from device GUI model to parameter table GUI.
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// No Additional notification or rebuild needed. Refresh child tables only.
        /// </summary>
        None,

        /// <summary>
        /// Rebuild system level tables.
        /// </summary>
        System,

        /// <summary>
        /// Rebuild alarm key tables and child tables.
        /// </summary>
        Alarm,

        /// <summary>
        /// An alarm of a device changed; the active-alarm list is to be read again.
        /// </summary>
        ActiveAlarmListChanged,

        /// <summary>
        /// The system tree was replaced by a newer discovery.
        /// </summary>
        TreeChanged,
    }

    /// <summary>
    /// ObjectIdTreeChangedEventHandler
    /// </summary>
    /// <param name="sender">object</param>
    /// <param name="e">ObjectIdTreeChangedEventArgs</param>
    public delegate void ObjectIdTreeChangedEventHandler(Object sender, ObjectIdTreeChangedEventArgs e);

    /// <summary>
    /// OjbectIdTreeChildrenChangedEventHandler
    /// </summary>
    /// <param name="sender">ojbect</param>
    /// <param name="e">ObjectIdTreeChangedEventArgs</param>
    public delegate void OjbectIdTreeChildrenChangedEventHandler(Object sender, ObjectIdTreeChangedEventArgs e);
    /// <summary>
    /// The object type of the obejctId node.
    /// </summary>
    public enum ObjectType
    {
        /// <summary>
        /// The virtual node, simulate the directory node(frame or container) on disk 
        /// </summary>
        Container,

        /// <summary>
        /// Actual Frame node on device,contain information on frame
        /// </summary>
        Frame,

        /// <summary>
        /// Device node.
        /// </summary>
        Device,

        /// <summary>
        /// Alarm object from the alarm tree, contain alarm information
        /// </summary>
        Alarm,

        /// <summary>
        /// Parameter node.
        /// </summary>
        Parameter
    }

    /// <summary>
    /// The types of the request.
    /// </summary>
    public enum RequestType
    {
        /// <summary>
        /// None is 0 and is the default value of an unassigned RequestType field.
        /// </summary>
        None,
        /// <summary>
        /// The members have no explicit values, so each one takes the next integer in declaration
        /// order. Inserting or reordering a member renumbers everything after it, which would
        /// change any value that is stored or compared as a number.
        /// </summary>
        Connect,
        System,
        Device,
        Parameter,
        ParameterTree,
        ParameterSyncSet,
        MonitorObject,
        Alarm,
        AlarmTopology,
        Preset,
        HttpGetResource,
        HttpPostResource,
        Method,
        VelranexFtpGet,
        VelranexFtpPut,

        /// <summary>
        /// The blank lines do not affect the numbering: VelranexFtpPut is 15 and VelranexFtpUpgrade is 16.
        /// </summary>
        VelranexFtpUpgrade,
        VelranexFtpCmd,
        VelranexFtpConnect,
        VelranexFtpDisconnect,
        VelranexFtpDelete,
        VelranexFtpMDir,
        /// <summary>
        /// This name is lower-case unlike its neighbours. Any code that looks the member up by its
        /// string name must use this exact spelling.
        /// </summary>
        velranexFtpList,
        LoadXap,

        /// <summary>
        /// The numbering continues across the gaps: LoadXap is 23, HdmpConnect 24, HdmpGet 25 and
        /// HdmpSet 26.
        /// </summary>
        HdmpConnect,

        HdmpGet,

        HdmpSet,

        /// <summary>
        /// Marks arguments of a notification that no request asked for.
        /// </summary>
        Unsolicited
    }
    /// <summary>
    /// Check the state of the file transfer.
    /// </summary>
    public enum TransferState
    {
        /// <summary>
        /// Default value.
        /// </summary>
        None = 0,

        /// <summary>
        ///A file transfer has been requested.
        /// </summary>
        Start,

        /// <summary>
        ///The transfer is connecting.
        /// </summary>
        Connecting,

        /// <summary>
        ///The transfer was connected.
        /// </summary>
        Connected,

        /// <summary>
        ///The transfer was disconnected.
        /// </summary>
        Disconnected,

        /// <summary>
        ///Unable to connect.
        /// </summary>
        FailConnect,

        /// <summary>
        ///Tracking transfer progress.
        /// </summary>
        SendProgress,

        /// <summary>
        /// Receiving Upload to server.
        /// </summary>
        ReceiveProgress,

        /// <summary>
        /// Failed download.
        /// </summary>
        Fail,

        /// <summary>
        /// Completed all transfer task.
        /// </summary>
        Complete,

        /// <summary>
        /// Transfer was cancelled.
        /// </summary>
        Cancelled,

        /// <summary>
        /// Waiting to connect again after a failed connect.
        /// </summary>
        Queued,

        /// <summary>
        /// Connected; the transfer of the file's size (the message) begins.
        /// </summary>
        Initiating,

        /// <summary>
        /// The file transfer's names for the states above.
        /// </summary>
        Transferring = SendProgress,
        Receiving = ReceiveProgress,
        Error = FailConnect,
        Failed = Fail,
        Completed = Complete,
        Done = Complete
    }
}
