/*
 * Workflow task that asks the device manager for the device at a URI and finishes with the IDevice
 * it returns. Begin sends a Device request with OnQueryDeviceCallback as the callback. The
 * callback completes the task with the device or cancels it with an error message.
 * QueryUiTopologyTask can take this task and read its Result as the device.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using System;
using System.Threading.Tasks;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews.Tasks
{
	public class QueryDeviceTask : BasicWorkflowTask
	{
		private string _deviceUri = null;
		IDevice _deviceResult = null;

		public QueryDeviceTask(string deviceUri) : base(TaskSeverity.Moderate)
		{
			_deviceUri = deviceUri;
			Message = "Retrieving Device Information.";
		}

		public override void Begin()
		{

			// With a null or empty URI no request is sent, and this method neither completes nor
			// cancels the task.
			if (!string.IsNullOrEmpty(_deviceUri))
			{
				RequestContext rc = new RequestContext(new RequestArguments(_deviceUri, RequestType.Device), OnQueryDeviceCallback, this);
				if (Log.CanWrite(LogDictionary.Category.TRACE_DEBUG))
				{
					Log.Write(LogDictionary.Category.TRACE_DEBUG, string.Format("(Task) : Query Device (Uri={0})",
					_deviceUri));
				}
				DeviceManager.Instance.Request(rc);
			}
		}

		private void OnQueryDeviceCallback(RequestArguments ra, object obj, object token)
		{
			// Responses for any other URI are ignored, so the task stays pending until its own
			// device answers.
			if (ra != null && !string.IsNullOrEmpty(_deviceUri) && ra.Uri == _deviceUri)
			{
				_deviceResult = obj as IDevice;
				if (_deviceResult != null)
				{
					if (Log.CanWrite(LogDictionary.Category.TRACE_DEBUG))
					{
						Log.Write(LogDictionary.Category.TRACE_DEBUG, string.Format("(Task) : Query Device Completed\n    Device Uri={0}\n    Device Name={1}",
						_deviceResult.Uri, _deviceResult.DisplayName));
					}
					NotifyTaskCompleted(_deviceResult);
				}
				else
				{
					NotifyTaskCanceled("Error: Could not connect to the device");
				}
			}
		}

	}
}
