/*
 * Context for a device parameter view built from an explicit list of parameter URIs, plus a
 * callback that takes a string on query errors.
 */
using System;
using System.Collections.Generic;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
	public interface IParameterControlViewListContext : IParameterControlViewContext, IDeviceContext
	{
		IList<string> ParameterUris { get; }
		Action<string> OnParameterQueryError { get; }
	}
}
