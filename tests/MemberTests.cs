using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Converter.Data;
using MonitoringInput;
using MonitoringInput.Distribute;
using MonitoringInput.ExternalData;
using Xunit;

namespace Tests
{
    // Tree 01 > (01.1 transit > 01.1.1), 01.2 in the working tree file; the user is 01.
    [Collection("ConfigHelper")]
    public class MemberTests
    {
        public MemberTests()
        {
            ConfigHelper.DataRoot = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            ConfigHelper.InitFolders();
            CurrentUser.Instance.Code = "01";
            var root = node("01", null);
            node("01.1", root).IsTransit = true;
            node("01.1.1", root.Children[0]);
            node("01.2", root);
            save(ConfigHelper.TreeFullFileName, root);
        }

        static Member node(string code, Member parent)
        {
            var m = new Member(Guid.NewGuid(), "Org " + code) { Code = code, Parent = parent };
            parent?.Children.Add(m);
            return m;
        }

        static void save(string fileName, params Member[] roots) => Converter.Utils.WriteFile(fileName, Member.ToXElement(roots).ToString());

        static Member find(string code) => Member.Find(Member.LoadCollection(), a => a.Code == code).Single();

        [Fact]
        public void TreeIsSavedAndLoadedAgain()
        {
            var tree = Member.LoadCollection();
            var m = Member.Find(tree, a => a.Code == "01.1.1").Single();
            m.RetroDate = new DateTime(2020, 5, 1);
            m.RemoveComment = "closed";
            save(ConfigHelper.TreeFullFileName, tree.ToArray());

            var back = Member.LoadCollection();
            Assert.True(XNode.DeepEquals(Member.ToXElement(tree), Member.ToXElement(back)));
            Assert.True(find("01.1.1").IsRemoved);
            Assert.Equal("01.1", find("01.1.1").Parent.Code);
        }

        [Fact]
        public void TransitNodesArePassedThrough()
        {
            var tree = Member.LoadCollection();
            var root = tree.Single();
            Assert.Equal(new[] { "01.1.1", "01.2" }, Member.GetNotTransitChildren(root).Select(a => a.Code));
            Assert.Same(root, Member.Find(tree, a => a.Code == "01.1.1").Single().FindUpToRoot(a => !a.IsTransit));
            Assert.Null(root.FindUpToRoot(a => true));
            // the receiver that ReportObj.AddToXml writes into a saved report (ReportObj itself cannot
            // run under Mono: its styles hold WPF types)
            Assert.Equal("01", Member.GetNotTransitParent("01.1.1").Code);
            Assert.Equal(new[] { "01.1.1", "01.2" }, CurrentUser.Instance.ChildrenListWithUnderTransit.Select(a => a.Code));
        }

        [Fact]
        public void NewChildGetsItsParentsCodeAsPrefix()
        {
            var parent = find("01.2");
            var info = Member.GetCodePrefixInfo(new Member(Guid.NewGuid(), "") { Parent = parent });
            Assert.Equal(("01.2.", ""), (info.CodePrefix, info.Code));
            Assert.Equal("01.2.7", Member.GetCodeWithPrefix(info.CodePrefix, "7"));
            // a code made without the prefix is left whole
            Assert.Equal("X9", Member.GetCodePrefixInfo(new Member(Guid.NewGuid(), "") { Parent = parent, Code = "X9" }).Code);
        }

        [Fact]
        public void ChangeScriptAddsEditsAndRemovesOrganisations()
        {
            var id = new Guid(find("01.2").Id);
            var add = new OrganizationAdd();
            add.OrganizationList.Add(new Organization { Id = Guid.NewGuid(), Code = "01.2.1", Name = "New", ParentCode = "01.2" });
            var edit = new OrganizationEdit();
            edit.OrganizationPairList.Add(new OrganizationPair { OrganizationFrom = new Organization { Id = id, Code = "01.2", ParentCode = "01", Destination = "Source" },
                OrganizationTo = new Organization { Id = id, Code = "01.3", Name = "Renamed", AppLevel = "Middle", ParentCode = "01", Destination = "Target" } });
            var delete = new OrganizationDelete();
            delete.OrganizationList.Add(new Organization { Code = "01.1.1" });
            var script = new Script("OrganizationTree") { CodeFrom = "01", AuthorDescription = "reform" };
            script.OrganizationScriptItemList.AddRange(new OrganizationScriptItem[] { add, edit, delete });
            var file = Path.Combine(ConfigHelper.IncomingRootFolder, "ОргДерево_01.mdata");
            Converter.Utils.WriteFile(file, script.ToXElement().ToString());

            Member.ChangeMembersTree(Script.ParseFromFile(file), file, null, false, false, false, true);

            var renamed = find("01.3");
            Assert.Equal(("Renamed", AppLevelEnum.Middle), (renamed.Name, renamed.AppLevel));
            Assert.Equal("01.2.1", renamed.Children.Single().Code);
            Assert.Equal("reform", find("01.1.1").RemoveComment);
            Assert.True(find("01.1.1").IsRemoved);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void NewerInitialTreeIsMergedIntoTheWorkTree()
        {
            var root = Member.LoadCollection().Single();
            node("01.3", root);
            root.Name = "Renamed";
            Directory.CreateDirectory(ConfigHelper.SourceFolder);
            save(ConfigHelper.InitTree, root);

            Assert.True(Member.MergeTreeFiles(ConfigHelper.TreeFullFileName, ConfigHelper.InitTree, false));
            Assert.Equal("01", find("01.3").Parent.Code);
            Assert.Equal("Org 01", find("01").Name);
            Assert.False(Member.MergeTreeFiles(ConfigHelper.TreeFullFileName, ConfigHelper.InitTree, false));
            Assert.True(Member.MergeTreeFiles(ConfigHelper.TreeFullFileName, ConfigHelper.InitTree, true));
            Assert.Equal("Renamed", find("01").Name);
        }

        [Fact]
        public void DistributionFileListsTheSubordinates()
        {
            Member.CreateDistributionFile(Member.LoadCollection());

            var members = ConfigHelper.DistributeMembers.ToList();
            Assert.Equal(new[] { "01.1.1", "01.2" }, members.Select(a => a.Code));
            Assert.Equal(Path.Combine(ConfigHelper.OutgoingDownLevelFolder, "01.2"), members[1].UploadFolder.FullName);
        }
    }
}
