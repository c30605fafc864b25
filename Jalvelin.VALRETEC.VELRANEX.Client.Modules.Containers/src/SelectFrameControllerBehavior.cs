using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Containers
{
  // This behavior provides capability to prefer highlighting the bay tree item of frame controller, when it is impossible
  // to determine which bay tree item to be highlighted on Device Selection tree, because user did not explicitly select
  // any device under frame controller (including the frame controller itself).
  public class SelectFrameControllerBehavior : SelectDeviceTreeDeviceBehavior
  {
    /// <summary>
    /// Used when no device is chosen or when the tree is first discovered with no selection, so the
    /// first top-level node is highlighted instead of nothing.
    /// </summary>
    protected override TreeNode<IDevice> GetDefaultSelectedDeviceTreeItem()
    {
      // If there is any frame controller available, select it by default.
      if (DeviceTree != null && DeviceTree.Count > 0)
      {
        // Index 0 is the first top-level node; children are not searched.
        return DeviceTree[0];
      }

      // This should never occur, as the topmost node in Device Selection tree is always frame controller.
      return base.GetDefaultSelectedDeviceTreeItem();
    }
  }
}
