/*
 * Tests the organisation tree: saving and loading, passing through transit nodes, code prefixes
 * for new children, change scripts, merging an initial tree into the working tree, and edit
 * rights. The constructor saves a fresh tree file with the user at 01 for each test. Find looks a
 * node up in the tree file on disk, so each assertion sees what was saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Converter.Data;
using MonitoringInput;
using MonitoringInput.Distribute;
using MonitoringInput.ExternalData;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    // Tree 01 > (01.1 transit > 01.1.1), 01.2 in the working tree file; the user is 01.
    [Collection("ConfigHelper")]
    public class MemberTests
    {
        public MemberTests()
        {
            NewDataFolders();
            CurrentUser.Instance.Code = "01";
            SaveTree(ConfigHelper.TreeFullFileName, TransitTree());
        }

        [Fact]
        public void TreeIsSavedAndLoadedAgain()
        {
            var tree = Member.LoadCollection();
            var m = Member.Find(tree, a => a.Code == "01.1.1").Single();
            m.RetroDate = new DateTime(2020, 5, 1);
            m.RemoveComment = "closed";
            // Both fields are written to the file and must come back equal in the XML comparison.
            SaveTree(ConfigHelper.TreeFullFileName, tree.ToArray());

            var back = Member.LoadCollection();
            Assert.True(XNode.DeepEquals(Member.ToXElement(tree), Member.ToXElement(back)));
            // Setting a RetroDate is enough for the node to count as removed.
            Assert.True(Find("01.1.1").IsRemoved);
            Assert.Equal("01.1", Find("01.1.1").Parent.Code);
        }

        [Fact]
        public void TransitNodesArePassedThrough()
        {
            var tree = Member.LoadCollection();
            var root = tree.Single();
            // The transit node 01.1 is skipped and its own child takes its place, so 01.1.1 and
            // 01.2 are listed as the root's children.
            Assert.Equal(new[] { "01.1.1", "01.2" }, Member.GetNotTransitChildren(root).Select(a => a.Code));
            // The search starts above the node itself, passes the transit 01.1 and stops at the
            // root.
            Assert.Same(root, Member.Find(tree, a => a.Code == "01.1.1").Single().FindUpToRoot(a => !a.IsTransit));
            // The root has no parent, and the search leaves out the node itself, so even a
            // predicate that is always true finds nothing.
            Assert.Null(root.FindUpToRoot(a => true));
            // the receiver that ReportObj.AddToXml writes into a saved report (ReportObj itself cannot
            // run under Mono: its styles hold WPF types)
            Assert.Equal("01", Member.GetNotTransitParent("01.1.1").Code);
            Assert.Equal(new[] { "01.1.1", "01.2" }, CurrentUser.Instance.ChildrenListWithUnderTransit.Select(a => a.Code));
        }

        [Fact]
        public void NewChildGetsItsParentsCodeAsPrefix()
        {
            var parent = Find("01.2");
            // A child of 01.2 with an empty code gets the prefix "01.2." and an empty remainder.
            // Joining the prefix with "7" gives 01.2.7.
            var info = Member.GetCodePrefixInfo(new Member(Guid.NewGuid(), "") { Parent = parent });
            Assert.Equal(("01.2.", ""), (info.CodePrefix, info.Code));
            Assert.Equal("01.2.7", Member.GetCodeWithPrefix(info.CodePrefix, "7"));
            // a code made without the prefix is left whole
            Assert.Equal("X9", Member.GetCodePrefixInfo(new Member(Guid.NewGuid(), "") { Parent = parent, Code = "X9" }).Code);
        }

        [Fact]
        public void ChangeScriptAddsEditsAndRemovesOrganisations()
        {
            var id = new Guid(Find("01.2").Id);
            var add = new OrganizationAdd();
            add.OrganizationList.Add(new Organization { Id = Guid.NewGuid(), Code = "01.2.1", Name = "New", ParentCode = "01.2" });
            var edit = new OrganizationEdit();
            // The From side must describe 01.2 as it stands. The To side gives the new code, name,
            // level and parent, and the Id ties both to the node.
            edit.OrganizationPairList.Add(new OrganizationPair { OrganizationFrom = new Organization { Id = id, Code = "01.2", ParentCode = "01", Destination = "Source" },
                OrganizationTo = new Organization { Id = id, Code = "01.3", Name = "Renamed", AppLevel = "Middle", ParentCode = "01", Destination = "Target" } });
            var delete = new OrganizationDelete();
            delete.OrganizationList.Add(new Organization { Code = "01.1.1" });
            var script = new Script("OrganizationTree") { CodeFrom = "01", AuthorDescription = "reform" };
            // Items run in list order. The new child is added under 01.2 before the rename, so it
            // ends up under 01.3.
            script.OrganizationScriptItemList.AddRange(new OrganizationScriptItem[] { add, edit, delete });
            var file = Path.Combine(ConfigHelper.IncomingRootFolder, "ОргДерево_01.mdata");
            Converter.Utils.WriteFile(file, script.ToXElement().ToString());

            // After the script is applied, the renamed node holds the new child, and 01.1.1 is
            // marked removed with the script's AuthorDescription as its comment. The script file
            // is gone.
            Member.ChangeMembersTree(Script.ParseFromFile(file), file, null, false, false, false, true);

            var renamed = Find("01.3");
            Assert.Equal(("Renamed", AppLevelEnum.Middle), (renamed.Name, renamed.AppLevel));
            Assert.Equal("01.2.1", renamed.Children.Single().Code);
            Assert.Equal("reform", Find("01.1.1").RemoveComment);
            Assert.True(Find("01.1.1").IsRemoved);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void NewerInitialTreeIsMergedIntoTheWorkTree()
        {
            var root = Member.LoadCollection().Single();
            Node("01.3", root);
            root.Name = "Renamed";
            Directory.CreateDirectory(ConfigHelper.SourceFolder);
            // The initial tree holds a new node 01.3 and a new name for the root.
            SaveTree(ConfigHelper.InitTree, root);

            // A merge with the last argument false takes the new node but keeps the working name.
            // A second merge finds nothing new and returns false. With the argument true, the name
            // is taken as well.
            Assert.True(Member.MergeTreeFiles(ConfigHelper.TreeFullFileName, ConfigHelper.InitTree, false));
            Assert.Equal("01", Find("01.3").Parent.Code);
            Assert.Equal("Org 01", Find("01").Name);
            Assert.False(Member.MergeTreeFiles(ConfigHelper.TreeFullFileName, ConfigHelper.InitTree, false));
            Assert.True(Member.MergeTreeFiles(ConfigHelper.TreeFullFileName, ConfigHelper.InitTree, true));
            Assert.Equal("Renamed", Find("01").Name);
        }

        [Fact]
        public void SubtreeRightLetsAChildEditOnlyBelowItsOwnNode()
        {
            // as the tree editor at 01 saves it: every node made by 01, and 01.2 may change its subtree
            var tree = Member.LoadCollection();
            // Every node is marked as made and editable by 01 before one child is given its own
            // subtree right.
            foreach (var m in Member.Find(tree, a => true)) m.NodeEditorCode = m.SubtreeEditorCode = "01";
            var child = Member.Find(tree, a => a.Code == "01.2").Single();
            child.SubtreeEditorCode = MemberHelper.GetSubtreeEditorCode("01.", "2");
            Node("01.2.1", child).NodeEditorCode = "01";
            Directory.CreateDirectory(ConfigHelper.SourceFolder);
            SaveTree(ConfigHelper.InitTree, tree.ToArray());

            // the tree reaches 01.2, whose working tree is empty
            File.Delete(ConfigHelper.TreeFullFileName);
            CurrentUser.Instance.Code = "01.2";
            // With no working tree, the merge builds it from the initial tree. The rights are then
            // read for the user 01.2: it may change its subtree but not its own node, it may edit
            // the child 01.2.1, and it may touch nothing above itself.
            Assert.True(Member.MergeTreeFiles(ConfigHelper.TreeFullFileName, ConfigHelper.InitTree, false));
            Assert.Equal((true, false), (Find("01.2").CanEditSubtree, Find("01.2").CanEditNode));
            Assert.True(Find("01.2.1").CanEditNode);
            Assert.False(Find("01.1").CanEditNode || Find("01").CanEditSubtree);
        }
    }
}
