/*
 * Carries out the steps of the tree-edit and distribution commands through the classes those
 * commands call. In the first test, organisation 01 records a tree edit that its subordinate 01.2
 * then applies. In the second, a template is copied to the upload folder of each member listed in
 * the distribution file. Each call to organisation gives that side new data folders and a working
 * tree of 01 with two children, and sets the shared user's code. So the two sides of the first
 * test share only the script file copied across.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Converter;
using Converter.Data;
using Converter.ExcelConvert;
using MonitoringInput;
using MonitoringInput.Distribute;
using MonitoringInput.ExternalData;
using Xunit;
using static Tests.Helpers;
using U = Converter.Utils;

namespace Tests
{
    // The tree, distribution and contact windows' view models hold WPF fields, so these tests take
    // the steps of their commands through the classes the commands call. OrgMember (contacts) holds a
    // ListCollectionView field and cannot be loaded under Mono.
    [Collection("ConfigHelper")]
    public class TreeWindowTests
    {
        // Working tree 01 > 01.1, 01.2 of an organisation with its own data folders.
        static void organisation(string userCode)
        {
            NewDataFolders();
            CurrentUser.Instance.Code = userCode;
            // The root is Top and its children are Middle. The user code decides which node is the
            // user's own.
            var root = new Member(new Guid("11111111-1111-1111-1111-111111111111"), "Org 01") { Code = "01", AppLevel = AppLevelEnum.Top };
            foreach (var code in new[] { "01.1", "01.2" })
                Node(code, root).AppLevel = AppLevelEnum.Middle;
            SaveTree(ConfigHelper.TreeFullFileName, root);
        }

        [Fact]
        public void RecordedTreeEditIsAppliedByTheSubordinate()
        {
            // DistribTreeEditViewModel: a node added under 01.2 while recording, saved as a .mdata script.
            organisation("01");
            var added = new Member(Guid.NewGuid(), "School") { Code = "01.2.1", AppLevel = AppLevelEnum.Down };
            var add = new OrganizationAdd();
            // The Organization takes the node's fields: AppLevel as the enum's name, and the Id
            // string parsed to a Guid.
            add.OrganizationList.Add(new Organization { AppLevel = added.AppLevel.ToString(), Code = added.Code, Id = new Guid(added.Id), Name = added.Name, ParentCode = "01.2" });
            var script = new Script("OrganizationTree") { CodeFrom = "01", CreationDate = DateTime.Now, Id = Guid.NewGuid(), Description = "Изменение дерева организаций", AuthorDescription = "new school" };
            script.OrganizationScriptItemList.Add(add);
            // The script is left in the down-level outgoing folder, where the sender writes it.
            var sent = Path.Combine(ConfigHelper.OutgoingDownLevelFolder, "ОргДерево_01.mdata");
            U.WriteFile(sent, script.ToXElement().ToString());

            // A second organisation with its own folders, now as 01.2, the parent named in the
            // add.
            organisation("01.2");
            // The same script is applied twice, and the Single below shows that the second add
            // with the same Id does not make a second node. The file is copied anew in each round
            // because applying it removes it.
            for (int i = 0; i < 2; i++)
            {
                var file = Path.Combine(ConfigHelper.IncomingRootFolder, Path.GetFileName(sent));
                File.Copy(sent, file);
                Member.ChangeMembersTree(Script.ParseFromFile(file), file, null, false, false, true, true);
                Assert.False(File.Exists(file));
            }

            var own = Find("01.2");
            var child = own.Children.Single();
            // The editor code is 01, the code the script came from.
            Assert.Equal((added.Id, "School", AppLevelEnum.Down, "01"), (child.Id, child.Name, child.AppLevel, child.NodeEditorCode));
            // From 01.2, the added school is the only distribution member.
            Assert.Equal(new[] { "01.2.1" }, ConfigHelper.DistributeMembers.Select(a => a.Code));
        }

        [Fact]
        public void TemplateIsDistributedToEachCheckedMembersFolder()
        {
            organisation("01");
            // The distribution file is made from 01's working tree, with 01.1 and 01.2 as its
            // members.
            Member.CreateDistributionFile(Member.LoadCollection());
            // Wizard: the template file with its checksum.
            var template = Path.Combine(ConfigHelper.TemplateFolder, "F1$1.0.mrpt");
            // WriteChecked saves the checksum beside the template, so later copies can be
            // validated.
            WriteChecked(template, new MTemplate
            {
                SendingData = new SendingData { Sender = new Sender { Name = "Org 01", Id = Guid.NewGuid() } },
                Models = new Models { Name = "F1", Code = "F1", Revision = "1.0", GUID = Guid.NewGuid() }
            }.ToXElement().ToString());

            // DistributeViewModel: members read from the distribution file, each copy in its upload folder.
            var members = XElement.Parse(U.ReadFile(ConfigHelper.DistributionFullFileName)).Elements("Member").Select(e => Member.Parse(e, null)).ToList();
            // Each member read from the file is matched by code to DistributeMembers for its
            // UploadFolder. The template is re-read, written there, and given its own checksum.
            foreach (var m in members)
            {
                var target = ConfigHelper.DistributeMembers.First(a => a.Code == m.Code);
                var file = Path.Combine(target.UploadFolder.FullName, Path.GetFileName(template));
                WriteChecked(file, XElement.Parse(U.ReadFile(template)).ToString());
            }

            foreach (var code in new[] { "01.1", "01.2" })
            {
                // Each upload folder is the member's code under OutgoingDownLevelFolder.
                var file = Path.Combine(ConfigHelper.OutgoingDownLevelFolder, code, "F1$1.0.mrpt");
                // Valid shows that each copy and its checksum agree.
                Assert.Equal(CheckSumValidEnum.Valid, U.ValidateCheckSum(file));
                Assert.Equal("F1", Template.ParseFromFile(file).Code);
            }
        }
    }
}
