/*
 * Pairs a parameter URI with an optional custom change-value command; both are set once in the
 * constructor, and the command defaults to null.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using System;
using System.Windows.Input;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
	public class ParameterUriDescription : IParameterUriDescription
	{
		public string Uri { get; private set;  }
		public ICommand CustomChangeValueCommand { get; private set; }
		public ParameterUriDescription(string uri, ICommand command = null)
		{
			Uri = uri;
			CustomChangeValueCommand = command;
		}
		
	}
}
