using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
	/// <summary>
	/// The tokens ParameterLocatorStringParser reads; Add throws on a key already added.
	/// </summary>
	public class DeviceParameterLocationInfo : IDeviceParameterLocationInfo
	{
		private IDictionary<string, IList<string>> _tokenizedData = new Dictionary<string, IList<string>>();

		public IDictionary<string, IList<string>> TokenizedData
		{
			get { return _tokenizedData; }
		}

		public void Add(string key, IList<string> values)
		{
			_tokenizedData.Add(key, values);
		}
	}
}
