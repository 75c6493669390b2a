using System;
using System.IO;
using MonitoringInput;
using MonitoringInput.ExternalData;
using Xunit;

namespace Tests
{
    // The level windows' help menus (BaseLevelViewModel.createHelpMenu) come from the Help.config shipped beside the program.
    [Collection("ConfigHelper")]
    public class LevelTests
    {
        [Fact]
        public void HelpMenuListsTheItemsOfTheUsersLevel()
        {
            // xunit runs a shadow copy of the program: the shipped Help.config is put beside it.
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HelpContentHelper.HELP_CONFIG_FILE_NAME);
            string beside = Path.Combine(HelpContentHelper.GetAssemblyPath(), HelpContentHelper.HELP_CONFIG_FILE_NAME);
            if (Path.GetFullPath(shipped) != Path.GetFullPath(beside)) File.Copy(shipped, beside, true);
            var level = CurrentUser.Instance.AppLevel;
            try
            {
                CurrentUser.Instance.AppLevel = AppLevelEnum.Top;
                var item = Assert.Single(HelpContentHelper.GetHelpItems());
                Assert.Equal("Справка по главному окну", item.Name);
                Assert.Equal(Path.Combine(HelpContentHelper.GetAssemblyPath(), @"Help\MainWindowHelp.xps"), item.FileName);

                // A level without its own HelpItems (here a value that names no level) gets no menu at all.
                CurrentUser.Instance.AppLevel = (AppLevelEnum)(-1);
                Assert.Null(HelpContentHelper.GetHelpItems());
            }
            finally
            {
                CurrentUser.Instance.AppLevel = level;
            }
        }
    }
}
