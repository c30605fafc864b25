/*
 * Deep-link strings go through ParameterLocatorStringParser and then
 * ParameterLocatorInfoProcessor. Table locations come back as ITableParameterInfo, and Path
 * locations as IBranchParameterInfo holding a node of the folder tree, or null when no folder is
 * found.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    /// <summary>
    /// Deep-link locations of parameters: the string parser and the processor that turns them into
    /// a table or a folder of the device's parameter tree.
    /// </summary>
    public class ParameterLocatorTests
    {
        /// <summary>
        /// Uses the parser's default separator; tree stays null for table locations, which need
        /// none.
        /// </summary>
        private static IParameterInfo Locate(string location, TreeNode<ParameterFolder> tree = null)
        {
            return ParameterLocatorInfoProcessor.Process(ParameterLocatorStringParser.Parse(location), tree);
        }

        [Fact]
        public void ATableLocationGivesTheTableItsKeysAndGroup()
        {
            // RowKey "2,1" is split on commas into the key and marks a single row, Key:9 does not
            // replace it, and the group is upper-cased to AUDIO.
            var row = (ITableParameterInfo)Locate("TableId:T5;RowKey:2,1;Key:9;Group:Audio");
            Assert.Equal("T5", row.TableID);
            Assert.Equal(new[] { "2", "1" }, row.Key);
            Assert.Equal("AUDIO", row.GroupName);
            Assert.True(row.SingleRow);

            // With '&' as separator, lower-case field names still parse. A plain Key gives ["3"]
            // and not a single row.
            var table = (ITableParameterInfo)ParameterLocatorInfoProcessor.Process(ParameterLocatorStringParser.Parse("tableid:t5&key:3", '&'));
            Assert.Equal(new[] { "3" }, table.Key);
            Assert.False(table.SingleRow);
            // Without any key, the key is the one string "null".
            Assert.Equal(new[] { "null" }, ((ITableParameterInfo)Locate("TableId:T5")).Key);
        }

        [Fact]
        public void APathFindsItsFolderAtAnyDepthOfTheTree()
        {
            // Root "Module A" holds Settings and Inputs, and Levels sits under Settings.
            var tree = new TreeNode<ParameterFolder>(new ParameterFolder("Module A", "m"));
            TreeNode<ParameterFolder> settings = tree.Children.Add(new ParameterFolder("Settings", "m.s"));
            tree.Children.Add(new ParameterFolder("Inputs", "m.i"));
            TreeNode<ParameterFolder> levels = settings.Children.Add(new ParameterFolder("Levels", "m.s.l"));

            // The leading Device segment stands for the root, and a trailing separator is ignored.
            Assert.Same(levels, ((IBranchParameterInfo)Locate("Path:/Device/Settings/Levels/", tree)).Branch);
            // Backslashes work too. Levels is found without its Settings parent, so the last name
            // is searched at any depth.
            Assert.Same(levels, ((IBranchParameterInfo)Locate("Path:\\Device\\Levels", tree)).Branch);
            Assert.Null(Locate("Path:/Device/Outputs", tree));
            // A path not starting with Device finds nothing, as does a missing tree below.
            Assert.Null(Locate("Path:/Settings/Levels", tree));
            Assert.Null(Locate("Path:/Device/Settings", null));
        }
    }
}
