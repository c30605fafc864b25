/*
 * Parses a relative parameter locator string of the form KEY:v1,v2;KEY:v into tokenized location
 * data, then derives a SPLIT_PATH token from any PATH value. The whole text is upper-cased first,
 * so keys and values come out in upper case. A null input yields an empty result. For example,
 * "TableId:T1;Key:a,b" gives TABLEID to [T1] and KEY to [A, B].
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
	public static class ParameterLocatorStringParser
	{
		/// <param name="locationInfo">Uri Path Only (Relative)</param>
		public static IDeviceParameterLocationInfo Parse(string locationInfo, char delimiter = ';')
		{
			DeviceParameterLocationInfo deviceParameterLocationInfo = new DeviceParameterLocationInfo();
			if (locationInfo != null)
			{
				// Parts with no colon are skipped, keys are not trimmed, and anything after a
				// second colon in a part is dropped.
				var parts = locationInfo.ToUpperInvariant().Trim().Split(delimiter);
				foreach (string subParams in parts)
				{
					IList<string> param = subParams.Split(':');

					if (param.Count >= 2)
					{
						string key = param[0];
						if (param[1] != null)
						{
							IList<string> valueStrs = param[1].Split(',');
							deviceParameterLocationInfo.Add(key, valueStrs);
						}
					}
				}
			}

			//additional pass -- we need to split the Path
			ParsePass2(ref deviceParameterLocationInfo);


			return deviceParameterLocationInfo;
		}



		private static void ParsePass2(ref DeviceParameterLocationInfo locationInfo)
		{
			IList<string> pathValue = null;
			if (locationInfo.TokenizedData.TryGetValue("PATH", out pathValue))
			{
				string path = pathValue.First().ToUpperInvariant();
				if (path != null)
				{
					char[] charsToTrim = { '\\', '/', ' ' };
					IList<string> pathParts = null;
					// For example, a PATH of /DEVICE/MOTOR/ is trimmed to DEVICE/MOTOR and split
					// into DEVICE and MOTOR; backslash is used whenever it appears, even if
					// slashes are present too.
					path = path.Trim(charsToTrim);
					if (path.Contains("\\"))
					{
						pathParts = path.Split('\\');
					}
					else if (path.Contains("/"))
					{
						pathParts = path.Split('/');
					}
					else
					{
						// A path with no separator, such as DEVICE alone, adds no SPLIT_PATH
						// token.
						return;
					}
					if (pathParts != null)
					{
						// Any SPLIT_PATH supplied directly in the string is replaced by the one
						// derived here.
						if (locationInfo.TokenizedData.ContainsKey("SPLIT_PATH"))
						{
							locationInfo.TokenizedData.Remove("SPLIT_PATH");
						}
						locationInfo.TokenizedData.Add("SPLIT_PATH", pathParts);
					}
				}

			}
		}
	}
}
