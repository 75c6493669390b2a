/*
 * Tests backup and restore, the backup schedule, archiving and stored program versions, each
 * against data folders made fresh by the constructor. xunit builds a new instance for every test,
 * so no test sees another's files. All tests share the BackupRestoreHelper singleton, and a test
 * may overwrite its Schedule. The collection attribute groups this class with the others that
 * touch ConfigHelper's static folders, and xunit does not run tests of one collection in parallel.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MonitoringInput;
using MonitoringInput.Classes;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    [Collection("ConfigHelper")]
    public class BackupTests
    {
        private readonly BackupRestoreHelper _helper;

        public BackupTests()
        {
            NewDataFolders();
            _helper = BackupRestoreHelper.Instance;
        }

        [Fact]
        public void RestoreBringsChangedAndDeletedFilesBack()
        {
            var report = Path.Combine(ConfigHelper.ReportFolder, "Ф1$1$100.rptm");
            var tree = Path.Combine(ConfigHelper.SystemFolder, "tree.xml");
            File.WriteAllText(report, "old");
            File.WriteAllText(tree, "<Tree/>");
            // The backup is taken before any change, so it holds "old" and the tree file. The
            // changes that follow (edit, delete, add) each test a different part of the restore.
            var backup = _helper.MakeBackup(null, false);

            File.WriteAllText(report, "new");
            File.Delete(tree);
            var added = Path.Combine(ConfigHelper.ReportFolder, "added.rptm");
            File.WriteAllText(added, "x");

            // The restore must undo all three changes: the edited file gets its old text back, the
            // deleted file returns, and the file added after the backup is removed.
            Assert.True(_helper.MakeRestore(backup, false));
            Assert.Equal("old", File.ReadAllText(report));
            Assert.Equal("<Tree/>", File.ReadAllText(tree));
            Assert.False(File.Exists(added));
        }

        [Fact]
        public void ZipThatIsNotABackupIsNotRestored()
        {
            var report = Path.Combine(ConfigHelper.ReportFolder, "r.rptm");
            File.WriteAllText(report, "kept");
            File.WriteAllText(Path.Combine(ConfigHelper.SystemFolder, "r.rptm"), "other");
            var zip = Path.Combine(ConfigHelper.DataRoot, "other.mzip");
            // A real zip in the backup's extension, built from the system folder with a "Reports"
            // argument, that MakeBackup did not make. MakeRestore is expected to refuse it, return
            // false and leave the report folder untouched.
            Zip.Zip.ZipFiles(ConfigHelper.SystemFolder, zip, "Reports");

            Assert.False(_helper.MakeRestore(zip, false));
            Assert.Equal("kept", File.ReadAllText(report));
        }

        [Fact]
        public void SecondAutomaticBackupOnTheSameDayIsNotMade()
        {
            _helper.Schedule = new Schedule { IsOn = true, ScheduleItem = new ScheduleItem { RunAt = ScheduleEnum.EveryFirstDay } };
            // With the schedule on and no backup made yet, a backup is due. After one is made it
            // is due no longer.
            Assert.True(_helper.IsNeedBackup);
            _helper.MakeBackup(null, false);

            Assert.False(_helper.IsNeedBackup);
            // EntryPoint skips the backup before new templates when today's file exists.
            Assert.True(File.Exists(_helper.GenerateBackupFileName()));
        }

        [Theory] // enum arguments keep xunit from finding the theory under Mono
        [InlineData(false, "EveryStart", 0, 5, false)]
        [InlineData(true, "EveryStart", 0, 0, true)]
        [InlineData(true, "EveryFirstDay", 0, 1, true)]
        [InlineData(true, "Interval", 3, 2, false)]
        [InlineData(true, "Interval", 3, 3, true)]
        public void IsNeedBackupFollowsScheduleAndLastBackup(bool isOn, string runAt, int day, int daysAgo, bool expected)
        {
            // The enum comes in as a string and is parsed here. Day is only read by the Interval
            // rows.
            _helper.Schedule = new Schedule { IsOn = isOn, ScheduleItem = new ScheduleItem { RunAt = (ScheduleEnum)Enum.Parse(typeof(ScheduleEnum), runAt), Day = day } };
            // The backup's write time is set back daysAgo days, so the expected result follows
            // from that file time alone. For example, with Interval and Day 3, a backup 2 days old
            // gives false and one 3 days old gives true. With the schedule off the result is false
            // even after 5 days.
            File.SetLastWriteTime(_helper.MakeBackup(null, false), DateTime.Now.AddDays(-daysAgo));

            Assert.Equal(expected, _helper.IsNeedBackup);
        }

        [Fact]
        public void ArchivedFileIsNotOverwrittenByOneOfTheSameName()
        {
            var report = Path.Combine(ConfigHelper.ReportFolder, "r.rptm");
            File.WriteAllText(report, "1");
            // The same file name is archived twice. The second move must not replace the first, so
            // both paths keep their own text.
            var first = ArcHelper.MoveFileToArcFolder(report);
            File.WriteAllText(report, "2");
            var second = ArcHelper.MoveFileToArcFolder(report);

            Assert.False(File.Exists(report));
            Assert.Equal("1", File.ReadAllText(first));
            Assert.Equal("2", File.ReadAllText(second));
            // The archive search takes .rptm files from all its folders.
            Assert.Equal(2, Directory.GetFiles(ConfigHelper.ArcFolderRoot, "*", SearchOption.AllDirectories).Count(a => Path.GetExtension(a) == ".rptm"));
        }

        [Fact]
        public void StoredProgramVersionIsListedAndRestored()
        {
            var program = Directory.CreateDirectory(Path.Combine(ConfigHelper.DataRoot, "Program")).FullName;
            var exe = Path.Combine(program, "MonitoringInput.exe");
            // The program and module folders are separate folders under the data root, so the
            // helper can be pointed at test copies.
            var helper = new ModulesBackupRestoreHelper(program, Path.Combine(ConfigHelper.DataRoot, "Modules"));
            File.WriteAllText(exe, "1.2");
            helper.BackupCurrentVersion(new Version(1, 2));
            File.WriteAllText(exe, "1.10");
            File.WriteAllText(Path.Combine(program, "New.dll"), "1.10");
            // Version 1.10 brings New.dll, which 1.2 lacks. That lets the restore show that files
            // absent from the old version are removed.
            helper.BackupCurrentVersion(new Version(1, 10));

            Assert.True(helper.ContainsVersion(new Version(1, 2)));
            // The versions come back in numeric order, 1.2 before 1.10, although "1.10" sorts
            // first as a string.
            Assert.Equal(new[] { new Version(1, 2), new Version(1, 10) }, helper.GetStoredVersions());

            helper.RestoreModules(new Version(1, 2));
            Assert.Equal("1.2", File.ReadAllText(exe));
            Assert.False(File.Exists(Path.Combine(program, "New.dll")));
            // The restore leaves clearFolder.xml in the program folder. Its FolderToRemove
            // attribute names a folder that still holds the replaced 1.10 files.
            var removed = XElement.Load(Path.Combine(program, "clearFolder.xml")).Attribute("FolderToRemove").Value;
            Assert.Equal("1.10", File.ReadAllText(Path.Combine(removed, "MonitoringInput.exe")));
        }
    }
}
