/*
 * Checks ConfigHelper's folder layout, the saving and reloading of the current and superior
 * organisation, the start action kept in Settings, and the copying of source templates into the
 * template folder. The constructor gives each test a new random DataRoot under the temp folder, so
 * files written by one test are not seen by the next. Tests that save users, settings or templates
 * call InitFolders first, so the folders exist before anything is written.
 */
using System;
using System.IO;
using Converter.Data;
using MonitoringInput;
using MonitoringInput.ExternalData;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    // ConfigHelper's folders are static, so every class that points them elsewhere shares this collection.
    [Collection("ConfigHelper")]
    public class ProgramConfigTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts under its own DataRoot,
        /// which does not exist yet.
        /// </summary>
        public ProgramConfigTests()
        {
            ConfigHelper.DataRoot = NewPath();
        }

        [Fact]
        public void InitFoldersMakesTheConfiguredLayout()
        {
            Assert.True(ConfigHelper.InitFolders());
            // Some of the paths are nested, so InitFolders must also make parents such as Outgoing
            // and Backup. The folder name is passed as the message, so a failure names the folder
            // that is missing.
            foreach (var f in new[] { "System", "Templates", "Reports", "Archive", "Incoming", "Outgoing/UpLevel", "Outgoing/DownLevel", "Backup/Storage" })
                Assert.True(Directory.Exists(Path.Combine(ConfigHelper.DataRoot, f)), f);
        }

        [Fact]
        public void InitFoldersFailsWhenAFolderCannotBeMade()
        {
            Directory.CreateDirectory(ConfigHelper.DataRoot);
            // A plain file at the report folder's path keeps that folder from being made.
            // InitFolders reports this by returning false, not by throwing.
            File.WriteAllText(ConfigHelper.ReportFolder, "");
            Assert.False(ConfigHelper.InitFolders());
        }

        [Fact]
        public void CurrentAndSuperiorOrganisationAreSavedAndReadBack()
        {
            ConfigHelper.InitFolders();
            // The new DataRoot holds no user file yet.
            Assert.False(CurrentUser.IsStorageFileExist);

            // Instance is shared by every test in the run, so the values set here stay for later
            // tests and other classes.
            var user = CurrentUser.Instance;
            user.Code = "0101";
            user.IdOrganization = Guid.NewGuid();
            user.OrganizationName = "Управление";
            user.AppLevel = AppLevelEnum.Middle;
            user.IsFGO = true;
            user.Phones.Add(new Phone("123-45-67", "Рабочий"));
            user.Save();
            Assert.True(CurrentUser.IsStorageFileExist);
            UpLevelUser.Instance.Code = "01";
            UpLevelUser.Instance.Save();

            // Equal uses the user's own Equals. AppLevel and the single phone are also checked one
            // by one.
            var back = BaseUser.Load<CurrentUser>();
            Assert.Equal(user, back);
            Assert.Equal(AppLevelEnum.Middle, back.AppLevel);
            Assert.Equal("123-45-67", Assert.Single(back.Phones).Value);
            // The superior is saved to its own file, separate from the current user's.
            Assert.Equal("01", BaseUser.Load<UpLevelUser>().GetCode());
        }

        [Fact]
        public void ChangeAfterCloneIsSeen()
        {
            // Equals holds right after Clone. Adding an email to Instance then makes them differ,
            // which shows the clone does not share the Emails list and that Equals compares it.
            var before = CurrentUser.Instance.Clone();
            Assert.True(CurrentUser.Instance.Equals(before));

            CurrentUser.Instance.Emails.Add(new Email { Value = "org@example.ru" });
            Assert.False(CurrentUser.Instance.Equals(before));
        }

        [Fact]
        public void StartActionIsSavedAndReadBack()
        {
            ConfigHelper.InitFolders();
            Assert.False(Settings.IsFileExists);
            // Both values are saved in turn to the same file, so the second round shows that a
            // save replaces the earlier action.
            foreach (var action in new[] { StartAppActionEnum.Normal, StartAppActionEnum.Settings })
            {
                Settings.Instance.OnAppStart.Action = action;
                Settings.Instance.Save();
                Assert.Equal(action, Settings.Load().OnAppStart.Action);
            }
        }

        [Fact]
        public void OnlyNewOrNewerSourceTemplatesAreCopied()
        {
            ConfigHelper.InitFolders();
            // Source templates are looked for in a Templates folder under SourceFolder.
            var source = Directory.CreateDirectory(Path.Combine(ConfigHelper.SourceFolder, "Templates")).FullName;
            File.WriteAllText(Path.Combine(source, "Ф1$1.mrpt"), "<Template/>");
            Assert.True(ConfigHelper.IsExistsNewTemplates());
            Assert.True(ConfigHelper.CopySourceTemplates());
            Assert.True(File.Exists(Path.Combine(ConfigHelper.TemplateFolder, "Ф1$1.mrpt")));

            // The template folder now holds the same file, so no source template counts as new or
            // newer, and a second copy returns false.
            Assert.False(ConfigHelper.IsExistsNewTemplates());
            Assert.False(ConfigHelper.CopySourceTemplates());
        }
    }
}
