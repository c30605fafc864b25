/*
 * Wraps a ParameterFolder tree node as parameter location info, so a resolved branch can be passed
 * anywhere an IParameterInfo is expected.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
	public interface IBranchParameterInfo : IParameterInfo
	{
		TreeNode<ParameterFolder> Branch { get; }
	}

	public class BranchParameterInfo : IBranchParameterInfo
	{
		public TreeNode<ParameterFolder> Branch { get; set; }

		public BranchParameterInfo(TreeNode<ParameterFolder> branch)
		{
			Branch = branch;
		}
	}
}
