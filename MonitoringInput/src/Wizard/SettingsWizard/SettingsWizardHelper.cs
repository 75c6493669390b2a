using System;
using System.Collections.ObjectModel;
using System.IO;
using Converter.Data;
using MonitoringInput.Distribute;
using MonitoringInput.ExternalData;

namespace MonitoringInput.Wizard.SettingsWizard
{
    /// <summary>
    /// What the settings wizard reads and writes; names no WPF type.
    /// </summary>
    public static class SettingsWizardHelper
    {
        /// <summary>
        /// The tree to choose from: the working tree, or on a first start (no working tree yet) the
        /// initial tree. Nothing is written.
        /// </summary>
        public static ObservableCollection<Member> LoadTree()
        {
            return Member.LoadCollection(File.Exists(ConfigHelper.TreeFullFileName) ? ConfigHelper.TreeFullFileName : ConfigHelper.InitTree);
        }

        /// <summary>
        /// Makes the chosen organisation the current user (with the level, flags, responsible
        /// person and contacts of user) and the chosen superior (null: none) the upper-level
        /// user, saves both, rebuilds the distribution file and sets the next start to a normal
        /// one. On a first start the initial tree becomes the working tree.
        /// </summary>
        public static void Save(BaseUser user, Member own, Member upLevel)
        {
            if (!ConfigHelper.InitFolders())
                throw new IOException("Ошибка создания каталогов. Убедитесь в корректности введенных путей.");
            if (!File.Exists(ConfigHelper.TreeFullFileName) && File.Exists(ConfigHelper.InitTree))
                Member.MergeTreeFiles(ConfigHelper.TreeFullFileName, ConfigHelper.InitTree, false);

            var current = CurrentUser.Instance;
            setOrganization(current, own);
            current.AppLevel = user.AppLevel;
            current.IsFGO = user.IsFGO;
            current.IsSubjectRF = user.IsSubjectRF;
            current.HasTerritoryItems = user.HasTerritoryItems;
            current.ResponsibleFullName = user.ResponsibleFullName;
            current.ResponsiblePost = user.ResponsiblePost;
            current.Rank = user.Rank;
            current.Phones = new ObservableCollection<Phone>(user.Phones);
            current.Emails = new ObservableCollection<Email>(user.Emails);
            current.Save();

            var up = UpLevelUser.Instance;
            setOrganization(up, upLevel);
            up.Save();

            Member.CreateDistributionFile(Member.LoadCollection());
            Settings.Instance.OnAppStart.Action = StartAppActionEnum.Normal;
            Settings.Instance.Save();
        }

        static void setOrganization(BaseUser user, Member member)
        {
            user.Code = member?.Code;
            user.IdOrganization = member == null ? Guid.Empty : new Guid(member.Id);
            user.OrganizationName = member?.Name;
            user.AppLevel = member?.AppLevel ?? AppLevelEnum.Down;
        }
    }
}
