/*
 * Workflow task that fetches a device's parameter tree, the ParameterFolder hierarchy used for
 * browsing, and completes with its root node. The device comes either directly from the
 * constructor or from a QueryDeviceTask run earlier. Begin sends a ParameterTree request. The
 * callback completes the task if a tree came back and cancels it otherwise.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews.Tasks
{
	public class QueryUiTopologyTask : BasicWorkflowTask
	{
		private IDevice _device;
		private TreeNode<ParameterFolder> _uiTopologyResult = null;
		private QueryDeviceTask _queryDeviceTask;

		/// <summary>
		/// The device is read in Begin, not here, so the given QueryDeviceTask must have completed
		/// before this task begins.
		/// </summary>
		public QueryUiTopologyTask(QueryDeviceTask previousDeviceQueryTask) : base(TaskSeverity.Moderate)
		{
			_queryDeviceTask = previousDeviceQueryTask;
			Message = "Retrieving Browsing Information.";
		}

		public QueryUiTopologyTask(IDevice device) : base(TaskSeverity.Moderate)
		{
			_device = device;
			_uiTopologyResult = null;
			Message = "Retrieving Browsing Information.";
		}


		public override void Begin()
		{
			//Either set from task, or use prev task complete result
			if (_queryDeviceTask != null)
			{
				// A Result that is not an IDevice leaves _device null, and the task is then
				// cancelled below.
				_device = _queryDeviceTask.Result as IDevice;
			}
			if (_device != null)
			{
				// The device's display name is sent along with the request as its extra argument.
				RequestContext rc = new RequestContext(new RequestArguments(_device.Uri, RequestType.ParameterTree, (object)_device.DisplayName), OnQueryUiTopologyCompleted, this);
				if (Log.CanWrite(LogDictionary.Category.TRACE_DEBUG))
				{
					Log.Write(LogDictionary.Category.TRACE_DEBUG, string.Format("(Task) : Query Ui Topology\n    Device Uri={0}",
						_device.Uri));
				}
				DeviceManager.Instance.Request(rc);
			}
			else
			{
				NotifyTaskCanceled("Error: invalid device");
			}
		}
		private void OnQueryUiTopologyCompleted(RequestArguments ra, object obj, object token)
		{
			// Replies whose URI differs from this device are ignored.
			if (ra != null && _device != null && ra.Uri == _device.Uri)
			{
				if (Log.CanWrite(LogDictionary.Category.TRACE_DEBUG))
				{
					Log.Write(LogDictionary.Category.TRACE_DEBUG, string.Format("(Task) : Query Ui Topology Complete\n    Device Uri={0}",
						_device.Uri));
				}
				_uiTopologyResult = obj as TreeNode<ParameterFolder>;

				if (_uiTopologyResult != null)
				{
					NotifyTaskCompleted(_uiTopologyResult);
				}
				else
				{
					NotifyTaskCanceled("Error: Unable to retrieving browsing information from the device.");
				}
			}
		}
	}
}
