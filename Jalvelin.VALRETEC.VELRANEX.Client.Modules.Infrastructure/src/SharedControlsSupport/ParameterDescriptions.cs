using System.Windows.Input;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    /// <summary>
    /// A parameter handed to a parameter panel by its uri, with an optional command run instead of
    /// the parameter's own change.
    /// </summary>
    public interface IParameterUriDescription
    {
        string Uri { get; }
        ICommand CustomChangeValueCommand { get; }
    }

    /// <summary>
    /// A parameter handed to a parameter panel as a queried parameter object.
    /// </summary>
    public interface IParameterObjectDescription
    {
        IParameter Parameter { get; }
        ICommand CustomChangeValueCommand { get; }
    }

    /// <summary>
    /// The control that shows and edits a set of parameters.
    /// </summary>
    public interface IParameterPanel
    {
    }

    /// <summary>
    /// The control that shows a device's parameter folders.
    /// </summary>
    public interface IParameterTree
    {
    }
}
