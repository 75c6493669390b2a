using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Converter.Data;
using MonitoringInput.Distribute;
using MonitoringInput.ExternalData;
using MonitoringInput.OrgStructure;
using MonitoringInput.Wrappers;
using Shared.Command;

namespace MonitoringInput.Wizard.SettingsWizard
{
    /// <summary>
    /// Sets the organisation the program works as: the own organisation chosen from the tree with
    /// its level and flags, the responsible person, then the superior organisation. Only the last
    /// page saves (SettingsWizardHelper.Save); a cancelled wizard leaves everything as it was.
    /// </summary>
    public class SettingsWizardViewModel : BaseWizardViewModel<SettingsWizardWindow>
    {
        private readonly Action<AppLevelEnum> _onFinish;

        /// <param name="onFinish">Gets the chosen level after saving and then owns the window;
        /// without it the wizard closes itself</param>
        public SettingsWizardViewModel(SettingsWizardWindow owner, Action<AppLevelEnum> onFinish, bool isFirstRun)
            : base(owner)
        {
            _onFinish = onFinish;
            Title = isFirstRun ? "Первоначальная настройка программы" : "Настройка данных пользователя";
            // Stays Cancel unless the last page saves.
            DialogResult = MessageBoxResult.Cancel;

            EditPhonesCommand = new DelegateCommand(onEditPhonesCommand);
            EditEmailsCommand = new DelegateCommand(onEditEmailsCommand);

            init();
        }

        public string Title { get; private set; }

        /// <summary>
        /// Working copy of the current user that the pages edit.
        /// </summary>
        public BaseUser User { get; private set; }

        public ObservableCollection<Member> Tree { get; private set; }
        /// <summary>
        /// A tree of its own for the superior, so the two selections do not share nodes.
        /// </summary>
        public ObservableCollection<Member> UpLevelTree { get; private set; }
        public ObservableCollection<AppLevelWrapper> AppLevelWrappers { get; private set; }

        private Member _selectedMember;
        public Member SelectedMember
        {
            get { return _selectedMember; }
            set
            {
                _selectedMember = value;
                RaisePropertyChanged("SelectedMember");
                if (value != null)
                {
                    SelectedAppLevelWrapper = AppLevelWrappers.FirstOrDefault(a => a.AppLevel == value.AppLevel) ?? SelectedAppLevelWrapper;
                    // The superior proposed is the receiver of the organisation's reports.
                    var parent = value.FindUpToRoot(a => !a.IsTransit);
                    select(UpLevelTree, parent == null ? null : parent.Id, SelectedUpLevelMember);
                }
                NextCommand.RaiseCanExecuteChanged();
            }
        }

        private Member _selectedUpLevelMember;
        public Member SelectedUpLevelMember
        {
            get { return _selectedUpLevelMember; }
            set
            {
                _selectedUpLevelMember = value;
                RaisePropertyChanged("SelectedUpLevelMember");
                NextCommand.RaiseCanExecuteChanged();
            }
        }

        private AppLevelWrapper _selectedAppLevelWrapper;
        public AppLevelWrapper SelectedAppLevelWrapper
        {
            get { return _selectedAppLevelWrapper; }
            set
            {
                _selectedAppLevelWrapper = value;
                RaisePropertyChanged("SelectedAppLevelWrapper");
                NextCommand.RaiseCanExecuteChanged();
            }
        }

        private string _nextButtonText = "Вперед";
        public string NextButtonText
        {
            get { return _nextButtonText; }
            set
            {
                _nextButtonText = value;
                RaisePropertyChanged("NextButtonText");
            }
        }

        public DelegateCommand EditPhonesCommand { get; set; }
        private void onEditPhonesCommand(object data)
        {
            var items = editContacts(User.Phones, "Номер телефона", "Редактирование списка телефонных номеров", ConfigHelper.PhoneTypes);
            if (items != null) User.Phones = new ObservableCollection<Phone>(items);
        }

        public DelegateCommand EditEmailsCommand { get; set; }
        private void onEditEmailsCommand(object data)
        {
            var items = editContacts(User.Emails, "Адрес электронной почты", "Редактирование списка электронных почтовых адресов", ConfigHelper.EmailTypes);
            if (items != null) User.Emails = new ObservableCollection<Email>(items);
        }

        /// <summary>
        /// The edited copies of the entries, or null when the list dialog is cancelled.
        /// </summary>
        private List<T> editContacts<T>(IEnumerable<T> items, string col1name, string title, string dataTypes) where T : BaseContactData, new()
        {
            var win = new EditContactCollectionWindow() { Owner = _owner };
            var viewmodel = new EditContactCollectionViewModel<T>(win, items, col1name, "Тип", title, dataTypes, false);
            win.ViewModel = viewmodel;
            win.ShowDialog();
            var result = viewmodel.Result == MessageBoxResult.OK ? viewmodel.DataItems.Select(a => (T)a.Clone()).ToList() : null;
            viewmodel.Dispose();
            return result;
        }

        protected override void onNextCommand(object data)
        {
            if (CurrentControl == _controls.Last())
                finish();
            else
                base.onNextCommand(data);
        }

        protected override bool canNextCommand(object data)
        {
            // With an empty tree (a top level that has not begun its tree) no organisation is needed.
            if (CurrentControl is Forms.OrganizationUC)
                return (Tree.Count == 0 || SelectedMember != null && !SelectedMember.IsRemoved) && SelectedAppLevelWrapper != null;
            if (CurrentControl is Forms.UpLevelUC)
                return SelectedUpLevelMember == null || (!SelectedUpLevelMember.IsRemoved && SelectedUpLevelMember.Id != SelectedMember.Id);
            return base.canNextCommand(data);
        }

        protected override void onCancelCommand(object data)
        {
            base.onCancelCommand(data);
            DialogResult = MessageBoxResult.Cancel;
        }

        protected override void currentControl_changed()
        {
            NextButtonText = CurrentControl == _controls.Last() ? "Готово" : "Вперед";
        }

        private void finish()
        {
            User.AppLevel = SelectedAppLevelWrapper.AppLevel;
            try
            {
                SettingsWizardHelper.Save(User, SelectedMember, SelectedUpLevelMember);
            }
            catch (Exception ex)
            {
                Logger.Instance.Save(ex);
                MessageBox.Show(_owner, ex.Message, "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            DialogResult = MessageBoxResult.OK;
            if (_onFinish != null)
                _onFinish(User.AppLevel);
            else
                _owner.Close();
        }

        private void init()
        {
            User = CurrentUser.Instance.Clone();
            Tree = SettingsWizardHelper.LoadTree();
            UpLevelTree = SettingsWizardHelper.LoadTree();
            Member.Execute(Tree, a => a.PropertyChanged += tree_PropertyChanged);
            Member.Execute(UpLevelTree, a => a.PropertyChanged += upLevelTree_PropertyChanged);

            var names = new Dictionary<AppLevelEnum, string>()
            {
                { AppLevelEnum.Down, "Первичный уровень" },
                { AppLevelEnum.Middle, "Промежуточный уровень" },
                { AppLevelEnum.Top, "Федеральный уровень" }
            };
            // Only the levels that have a start window, as far as the configuration allows them.
            AppLevelWrappers = new ObservableCollection<AppLevelWrapper>(ConfigHelper.CanSelectAppLevels.Where(names.ContainsKey).Select(a => new AppLevelWrapper(a, names[a])));

            _controls = new List<UserControl>()
            {
                new Forms.OrganizationUC() { DataContext = this },
                new Forms.ResponsibleUC() { DataContext = this },
                new Forms.UpLevelUC() { DataContext = this }
            };
            IsNextVisible = true;
            IsPrevVisible = true;
            CurrentControl = _controls.First();

            // The organisations set before are shown selected (the current one first, so that its
            // proposed superior gives way to the saved one).
            select(Tree, User.IdOrganization.ToString(), null);
            SelectedAppLevelWrapper = AppLevelWrappers.FirstOrDefault(a => a.AppLevel == User.AppLevel) ?? SelectedAppLevelWrapper;
            if (UpLevelUser.Instance.GetCode() != null)
                select(UpLevelTree, UpLevelUser.Instance.IdOrganization.ToString(), SelectedUpLevelMember);
        }

        /// <summary>
        /// Selects the node with the id (none: only deselects the previous one) and opens its
        /// ancestors; the handlers of the tree take the selection over.
        /// </summary>
        private void select(ObservableCollection<Member> tree, string id, Member previous)
        {
            if (previous != null) previous.IsSelected = false;
            var member = id == null ? null : Member.Find(tree, a => string.Equals(a.Id, id, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (member == null)
            {
                if (tree == UpLevelTree) SelectedUpLevelMember = null;
                return;
            }
            foreach (var parent in Member.FindParentsSeries(tree, id)) parent.IsExpanded = true;
            member.IsSelected = true;
        }

        private void tree_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected" && ((Member)sender).IsSelected) SelectedMember = (Member)sender;
        }

        private void upLevelTree_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected" && ((Member)sender).IsSelected) SelectedUpLevelMember = (Member)sender;
        }

        /// <summary>
        /// Detaches the wizard from the tree nodes; the start-up calls it before the level window
        /// opens. The trees are loaded for the wizard alone, so its closing needs no detaching.
        /// </summary>
        public void Unsubscriber()
        {
            Member.Execute(Tree, a => a.PropertyChanged -= tree_PropertyChanged);
            Member.Execute(UpLevelTree, a => a.PropertyChanged -= upLevelTree_PropertyChanged);
        }
    }
}
