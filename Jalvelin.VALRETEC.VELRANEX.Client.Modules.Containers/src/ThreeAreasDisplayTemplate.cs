/*
 * Holds the element shown in each of three display regions, left top, left bottom and right, and
 * raises a change notification through NotifyPropertyChangedBase whenever one is assigned.
 */
using System.Windows;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Containers
{
  public class ThreeAreasDisplayTemplate : NotifyPropertyChangedBase
  {
    private UIElement _leftTopRegionView;
    private UIElement _leftBottomRegionView;
    private UIElement _rightRegionView;

    public ThreeAreasDisplayTemplate()
    {
      
    }

    public UIElement LeftTopRegionView
    {
      get { return _leftTopRegionView; }

      set
      {
        _leftTopRegionView = value;

        // The notification follows the store so listeners read the new element; the name string
        // must match the property exactly for bindings to refresh.
        NotifyPropertyChanged("LeftTopRegionView");
      }
    }

    public UIElement LeftBottomRegionView
    {
      get { return _leftBottomRegionView; }

      set
      {
        _leftBottomRegionView = value;

        NotifyPropertyChanged("LeftBottomRegionView");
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
