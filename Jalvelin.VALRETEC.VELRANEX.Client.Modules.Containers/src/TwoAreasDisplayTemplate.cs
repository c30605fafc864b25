/*
 * Holds the element shown in a left and a right display region, raising a change notification
 * after each assignment so bound views pick up the new content.
 */
using System.Windows;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Containers
{
  public class TwoAreasDisplayTemplate : NotifyPropertyChangedBase
  {
    private UIElement _leftRegionView;
    private UIElement _rightRegionView;

    public TwoAreasDisplayTemplate()
    {

    }

    public UIElement LeftRegionView
    {
      get { return _leftRegionView; }

      set
      {
        _leftRegionView = value;

        // Raised even when the same element is reassigned.
        NotifyPropertyChanged("LeftRegionView");
      }
    }

    public UIElement RightRegionView
    {
      get { return _rightRegionView; }

      set
      {
        _rightRegionView = value;

        NotifyPropertyChanged("RightRegionView");
      }
    }
  }
}
