/*
 * Follows the steps EntryPoint's Main takes before its first window. These are the first-start
 * save from the settings wizard, applying incoming tree scripts on a settings start, and a normal
 * start with folders, distribution file, backup and tree merge. The constructor gives each test a
 * new DataRoot and writes the transit tree to ConfigHelper.InitTree. The wizard loads that file,
 * and the working tree is merged from it. The tree is read back from file through Find, so
 * assertions see what was saved, not the objects in memory.
 */
using System;
using System.IO;
using System.Linq;
using Converter.Data;
using MonitoringInput;
using MonitoringInput.Classes;
using MonitoringInput.Distribute;
using MonitoringInput.ExternalData;
using MonitoringInput.Wizard.SettingsWizard;
using MonitoringInput.Wrappers;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    // What EntryPoint.Main does before its first window, step by step as it calls them; the tree
    // 01 > (01.1 transit > 01.1.1), 01.2 is the initial tree of the delivery folder.
    [Collection("ConfigHelper")]
    public class StartTests
    {
        public StartTests()
        {
            ConfigHelper.DataRoot = NewPath();
            Directory.CreateDirectory(ConfigHelper.SourceFolder);
            SaveTree(ConfigHelper.InitTree, TransitTree());
        }

        [Fact]
        public void FirstStartSavesTheOrganisationAndSuperiorChosenInTheWizard()
        {
            Assert.False(CurrentUser.IsStorageFileExist);   // Main: first start
            // LoadTree reads the initial tree without writing the working tree file.
            var tree = SettingsWizardHelper.LoadTree();
            Assert.False(File.Exists(ConfigHelper.TreeFullFileName));
            var own = Member.Find(tree, a => a.Code == "01.1.1").Single();
            // The changes are made on a clone, so the shared Instance is not touched by these
            // assignments.
            var user = CurrentUser.Instance.Clone();
            user.AppLevel = AppLevelEnum.Down;
            user.HasTerritoryItems = true;   // (IsFGO would stay set for the report tests)
            user.ResponsibleFullName = "Иванов И.И.";

            // the superior the wizard proposes: the receiver of the reports, past the transit node
            SettingsWizardHelper.Save(user, own, own.FindUpToRoot(a => !a.IsTransit));

            // Save has written the user file, and the assertions below read back the superior, the
            // settings, the working tree and the distribution file it also wrote.
            Assert.True(CurrentUser.IsStorageFileExist);
            var back = BaseUser.Load<CurrentUser>();
            // The organisation name was never set on the user, so Save took it from the node (Org
            // 01.1.1). The Id string of the node comes back as a Guid.
            Assert.Equal(("01.1.1", new Guid(own.Id), "Org 01.1.1", true, "Иванов И.И."),
                (back.Code, back.IdOrganization, back.OrganizationName, back.HasTerritoryItems, back.ResponsibleFullName));
            // FindUpToRoot starts above 01.1.1 and passes over 01.1, whose IsTransit is set, so 01
            // is saved as the superior.
            Assert.Equal("01", BaseUser.Load<UpLevelUser>().Code);
            Assert.Equal(StartAppActionEnum.Normal, Settings.Load().OnAppStart.Action);
            // The parent is read from the working tree file, which now holds the initial tree.
            Assert.Equal("01.1", Find("01.1.1").Parent.Code);   // the initial tree became the working tree
            Assert.True(File.Exists(ConfigHelper.DistributionFullFileName));

            // a root has no superior
            SettingsWizardHelper.Save(user, Find("01"), null);
            // Saving a root with a null superior leaves the superior with no code and an empty
            // Guid.
            Assert.Equal((null, Guid.Empty), (BaseUser.Load<UpLevelUser>().GetCode(), BaseUser.Load<UpLevelUser>().IdOrganization));
            // With the user at root 01, the transit 01.1 is passed over and its child 01.1.1 is
            // listed in its place, next to 01.2.
            Assert.Equal(new[] { "01.1.1", "01.2" }, ConfigHelper.DistributeMembers.Select(a => a.Code));
        }

        /// <summary>
        /// Writes a tree script from 01, with the given creation date and one item, into the
        /// incoming folder as a .mdata file.
        /// </summary>
        static void writeScript(string fileName, DateTime creationDate, OrganizationScriptItem item)
        {
            var script = new Script("OrganizationTree") { CodeFrom = "01", CreationDate = creationDate };
            script.OrganizationScriptItemList.Add(item);
            Converter.Utils.WriteFile(Path.Combine(ConfigHelper.IncomingRootFolder, fileName), script.ToXElement().ToString());
        }

        [Fact]
        public void SettingsStartAppliesIncomingScriptsOldestFirst()
        {
            ConfigHelper.InitFolders();
            // Merging the initial tree into a missing working tree file gives the working tree
            // that the scripts then change.
            Member.MergeTreeFiles(ConfigHelper.TreeFullFileName, ConfigHelper.InitTree, false);
            var id = Guid.NewGuid();
            var add = new OrganizationAdd();
            add.OrganizationList.Add(new Organization { Id = id, Code = "01.3", Name = "New", ParentCode = "01" });
            var edit = new OrganizationEdit();
            edit.OrganizationPairList.Add(new OrganizationPair { OrganizationFrom = new Organization { Id = id, Code = "01.3", ParentCode = "01", Destination = "Source" },
                OrganizationTo = new Organization { Id = id, Code = "01.3", Name = "Renamed", ParentCode = "01", Destination = "Target" } });
            // the folder lists the newer script first
            writeScript("a.mdata", DateTime.Now, edit);
            // The add is a day older than the edit, although its file name sorts after it. Only
            // ordering by CreationDate runs the add before the edit that renames 01.3.
            writeScript("b.mdata", DateTime.Now.AddDays(-1), add);

            // Only .mdata files directly in the incoming folder are taken. Each wrapper read from
            // them carries the CreationDate used for the order.
            var incomingFiles = Directory.GetFiles(ConfigHelper.IncomingRootFolder, "*", SearchOption.TopDirectoryOnly).Where(f => Path.GetExtension(f) == ".mdata");
            foreach (var w in incomingFiles.Select(CommonWrapper.ParseFromFile).OrderBy(a => a.CreationDate))
                Member.ChangeMembersTree(Script.ParseFromFile(w.FullFileName), w.FullFileName, null, false, false, false, true);
            EntryPointHelper.InitLocalStorage();

            // Renamed is the edit's name, so the edit ran after the add had made 01.3.
            Assert.Equal("Renamed", Find("01.3").Name);
            // Each applied script file is removed from the incoming folder.
            Assert.Empty(Directory.GetFiles(ConfigHelper.IncomingRootFolder));
            Assert.NotNull(LocalStorage.Storage.Instance);
        }

        [Fact]
        public void NormalStartMakesFoldersDistributionFileDueBackupAndMergesTheInitialTree()
        {
            Assert.True(ConfigHelper.InitFolders());
            var work = Member.LoadCollection(ConfigHelper.InitTree);
            // Removing the second child of 01 leaves the working tree without 01.2, so the merge
            // below has a node to add.
            work.Single().Children.RemoveAt(1);   // 01.2 is new in the initial tree
            SaveTree(ConfigHelper.TreeFullFileName, work.ToArray());
            CurrentUser.Instance.Code = "01";
            CurrentUser.Instance.AppLevel = AppLevelEnum.Middle;
            var backup = BackupRestoreHelper.Instance;
            // A schedule that runs at every start makes a backup due.
            backup.Schedule = new Schedule { IsOn = true, ScheduleItem = new ScheduleItem { RunAt = ScheduleEnum.EveryStart } };

            Member.CreateDistributionFile(Member.LoadCollection());
            // From 01, the only member is 01.1.1. 01.2 is not in the working tree yet, and the
            // transit 01.1 gives way to its child.
            Assert.Equal(new[] { "01.1.1" }, ConfigHelper.DistributeMembers.Select(a => a.Code));
            Assert.True(backup.IsNeedBackup);
            // MakeBackup returns the path of the file it made.
            Assert.True(File.Exists(backup.MakeBackup(null, false)));   // Main shows its progress window
            var initRoot = Member.LoadCollection(ConfigHelper.InitTree);
            // The user's code must appear exactly once, not removed, in the initial tree.
            Assert.Single(Member.Find(initRoot, a => a.Code == CurrentUser.Instance.Code && !a.IsRemoved));
            Assert.True(Member.MergeTreeFiles(ConfigHelper.TreeFullFileName, ConfigHelper.InitTree, false));
            // After the merge, 01.2 is back under 01 in the working tree.
            Assert.Equal("01", Find("01.2").Parent.Code);
        }
    }
}
