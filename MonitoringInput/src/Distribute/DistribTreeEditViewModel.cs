/*
 * View model for a window that edits an organization tree made of Member nodes, which it loads
 * from the configured tree file and shows through a view sorted by name. The add, edit and remove
 * commands open modal dialogs and check that codes are unique, ignoring case and removed nodes.
 * They then change the members in place and set HasChangesTreeItems. Between the start and stop
 * scenario commands, every node added by the two add commands is also recorded in a Script, which
 * the stop command writes to an .mdata file and to local storage. Setting SearchName, SearchCode
 * or IsCurrentSubtreeFind reruns the search and fills a result list that Next and Prev walk
 * through, wrapping at either end. SaveTreeItemsToFile writes the tree back, and Dispose detaches
 * the handler from the static alert event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;
using System.Collections.Specialized;
using Shared.Command;
using MonitoringInput.OrgStructure;
using MonitoringInput.Dictionary;
using System.IO;
using Shared.Base;
using MonitoringInput.ExternalData;
using System.Windows.Threading;
using Converter;
using Converter.Data;
using MonitoringInput.Dialogs;
using LocalStorage;

namespace MonitoringInput.Distribute {
	/// <summary>
	/// Holds the editing state for one tree window; it must be disposed so that the static
	/// AlertManager subscription made in the constructor is removed.
	/// </summary>
	public class DistribTreeEditViewModel : BasePropertyChanged, IDisposable {

		#region Data fields

		/// <summary>
		/// The window this model drives: its treeView supplies the selection, its named controls
		/// are focused and toggled directly, its Dispatcher defers UI work, and it owns every
		/// dialog opened here.
		/// </summary>
		DistribTreeEditWindow _owner;

		private bool _showIsRemoved;
		/// <summary>
		/// When true, search covers only the children of the current user's organization instead of
		/// the whole tree.
		/// </summary>
		private bool _isCurrentSubtreeFind = false;
		private ObservableCollection<Member> _treeItems;
		private ListCollectionView _treeItemsView;
		private string _statusBarText;
		private string _statusBarText2;
		private bool _hasChangesTreeItems;
		private string _searchName;
		private string _searchCode;
		/// <summary>
		/// Snapshot of CurrentUser.Instance.Code taken once in the constructor; later changes to
		/// the current user do not update it.
		/// </summary>
		public readonly string OldCurrentUserCode;
		/// <summary>
		/// Null until StartDataScenarioCommand creates it; the stop command can only run after
		/// that, because its can-execute needs IsDataScenarioExecuting.
		/// </summary>
		Script _dataScenario = null;
		bool _isDataScenarioExecuting = false;
		bool _isSearchWindowVisible = false;

		/// <summary>
		/// Flat list of the matches from the last search, in the order Member.Find returned them;
		/// Next and Prev index into it.
		/// </summary>
		ObservableCollection<Member> _memberSearchResultCollection;
		Member _selectedSearchItem;

		#endregion

		#region Properties

		/// <summary>
		/// Changing the scope reruns the search with the current name and code, so the result list
		/// always matches the visible filter fields.
		/// </summary>
		public bool IsCurrentSubtreeFind {
			get {
				return _isCurrentSubtreeFind;
			}
			set {
				_isCurrentSubtreeFind = value;

				RaisePropertyChanged("IsCurrentSubtreeFind");

				search(SearchName, SearchCode);
			}
		}


		/// <summary>
		/// Bound switch for removed nodes; each assignment reapplies the view filter and the
		/// per-member flag through refreshIsRemovedShowFilter.
		/// </summary>
		public bool ShowIsRemoved {
			get {
				return _showIsRemoved;
			}
			set {
				_showIsRemoved = value;

				RaisePropertyChanged("ShowIsRemoved");

				refreshIsRemovedShowFilter();
			}
		}

		public ObservableCollection<Member> TreeItems {
			get { return _treeItems; }
			set {
				_treeItems = value;
				RaisePropertyChanged("TreeItems");
			}
		}
		/// <summary>
		/// Default collection view over TreeItems. Its Filter only judges the items of TreeItems
		/// itself; nested nodes get the show-removed state through Member.IsShowRemoved in
		/// applyShowRemovedFilter.
		/// </summary>
		public ListCollectionView TreeItemsView {
			get { return _treeItemsView; }
			set {
				_treeItemsView = value;
				RaisePropertyChanged("TreeItemsView");
			}
		}
		/// <summary>
		/// Read from the tree view on each access rather than stored, so it is null when nothing is
		/// selected or when the selected item is not a Member.
		/// </summary>
		public Member SelectedTreeItem {
			get { return _owner.treeView.SelectedItem as Member; }
		}
		public string StatusBarText {
			get { return _statusBarText; }
			set {
				_statusBarText = value;
				RaisePropertyChanged("StatusBarText");
			}
		}
		public string StatusBarText2 {
			get { return _statusBarText2; }
			set {
				_statusBarText2 = value;
				RaisePropertyChanged("StatusBarText2");
			}
		}
		/// <summary>
		/// Set true by every tree change made here and set false in the constructor and by
		/// SaveTreeItemsToFile.
		/// </summary>
		public bool HasChangesTreeItems {
			get { return _hasChangesTreeItems; }
			set {
				_hasChangesTreeItems = value;
				RaisePropertyChanged("HasChangesTreeItems");
			}
		}
		/// <summary>
		/// The setter also refreshes the Start and Stop commands, so exactly one of them is enabled
		/// (given CanEditTree). The commands must already exist, which is why the constructor never
		/// assigns this property.
		/// </summary>
		public bool IsDataScenarioExecuting {
			get { return _isDataScenarioExecuting; }
			set {
				_isDataScenarioExecuting = value;
				RaisePropertyChanged("IsDataScenarioExecuting");

				((DelegateCommandBase)StartDataScenarioCommand).RaiseCanExecuteChanged();
				((DelegateCommandBase)StopDataScenarioCommand).RaiseCanExecuteChanged();
			}
		}

		public bool IsSearchWindowVisible {
			get { return _isSearchWindowVisible; }
			set {
				_isSearchWindowVisible = value;
				RaisePropertyChanged("IsSearchWindowVisible");
			}
		}

		/// <summary>
		/// Each assignment reruns search with both current field values; an empty pair clears the
		/// results.
		/// </summary>
		public string SearchName {
			get { return _searchName; }
			set {
				_searchName = value;
				RaisePropertyChanged("SearchName");

				search(SearchName, SearchCode);
			}
		}

		public string SearchCode {
			get { return _searchCode; }
			set {
				_searchCode = value;
				RaisePropertyChanged("SearchCode");

				search(SearchName, SearchCode);
			}
		}

		#endregion

		#region Commands

		public DelegateCommand ExitCommand { get; set; }
		void onExitCommand(object data) {
			_owner.Close();
		}
		bool canExitCommand(object data) {
			return true;
		}


		public DelegateCommand AddRootNodeCommand { get; set; }
		/// <summary>
		/// Creates the first node. The command is enabled only while the tree is empty. The array
		/// lists the levels excluded from the dialog's choice, as the comment in onEditNodeCommand
		/// says, so Down and Middle are excluded here.
		/// </summary>
		void onAddRootNodeCommand(object data) {

			Member	newMember = new Member(Guid.NewGuid(), "") { AppLevel = AppLevelEnum.Top };

			MemberEditWindow	memberEditWindow = new MemberEditWindow();
			MemberEditViewModel	memberEditViewModel = new MemberEditViewModel(memberEditWindow, newMember, new AppLevelEnum[]{ AppLevelEnum.Down, AppLevelEnum.Middle }, false, false, false, null);
			memberEditWindow.ViewModel = memberEditViewModel;
			memberEditWindow.Owner = _owner;
			memberEditWindow.ShowDialog();

			if (memberEditViewModel.Result == MessageBoxResult.Cancel) { 
				memberEditViewModel.Dispose();
				return; 
			}

			// Duplicate codes are matched without case and only among nodes that are not removed,
			// so "ab" clashes with "AB", but a removed node's code can be reused.
			if (Member.Find(TreeItems, a => a.Code.ToLower() == memberEditViewModel.Code.ToLower() && !a.IsRemoved).Any()) {
				MessageBoxWindow.Show(_owner, "В дереве уже существует элемент с таким шифром", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
				memberEditViewModel.Dispose();
				return;
			}

			newMember.Name = memberEditViewModel.Name;
			// The Id chosen in the dialog replaces the Guid given to the member when it was
			// constructed.
			newMember.Id = memberEditViewModel.Id.ToString();
			newMember.UploadFolder = new UploadFolder { Name = memberEditViewModel.Code };
			newMember.DownloadFolder = new DownloadFolder { Name = memberEditViewModel.Code };
			newMember.AppLevel = memberEditViewModel.SelectedAppLevelWrapper.AppLevel;
			newMember.Code = memberEditViewModel.Code;
			newMember.IsTransit = memberEditViewModel.IsTransit;
			newMember.NodeEditorCode = CurrentUser.Instance.Code;
			// When the dialog allows subtree rights, the node's own code becomes its subtree
			// editor; otherwise the current user keeps that right.
			newMember.SubtreeEditorCode = memberEditViewModel.CanChangeSubtree ? memberEditViewModel.Code : CurrentUser.Instance.Code;
			newMember.Comment = memberEditViewModel.Comment;
			// Adding to TreeItems raises CollectionChanged, which re-evaluates AddRootNodeCommand
			// and disables it now that the tree is not empty.
			TreeItems.Add(newMember);

			// A root has no parent, so the scenario entry gets a null ParentCode.
			tryAddMemberInDataScenatio(newMember, null);

			HasChangesTreeItems = true;

			memberEditViewModel.Dispose();
		}
		/// <summary>
		/// Records an addition only while a scenario is active. member.Id is parsed with new Guid,
		/// which throws FormatException if the Id is not a Guid string.
		/// </summary>
		void tryAddMemberInDataScenatio(Member member, string parentCode) {
			if (IsDataScenarioExecuting) {

				OrganizationAdd organizationAdd = new OrganizationAdd();
				organizationAdd.OrganizationList.Add(
					new Converter.Data.Organization {
						AppLevel = member.AppLevel.ToString(),
						Code = member.Code,
						Id = new Guid(member.Id),
						Name = member.Name,
						ParentCode = parentCode,
					});

				_dataScenario.OrganizationScriptItemList.Add(organizationAdd);
			}
		}
		bool canAddRootNodeCommand(object data) {
			return  TreeItems.Count == 0 
				&& ConfigHelper.CanEditTree;
		}

		public DelegateCommand AddNodeCommand { get; set; }
		/// <summary>
		/// Adds a child under the selected node. This needs a current user and a selected node that
		/// is not removed and allows subtree edits.
		/// </summary>
		void onAddNodeCommand(object data) {

			if (string.IsNullOrEmpty(CurrentUser.Instance.Code)) {
				MessageBox.Show("Не выбран текущий пользователь.", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			if (SelectedTreeItem == null || SelectedTreeItem.IsRemoved || (SelectedTreeItem != null && !SelectedTreeItem.CanEditSubtree)) return;

			// The parent's original level is kept so that both the cancel and duplicate exits can
			// undo the promotion from Down to Middle below.
			AppLevelEnum	parentViewAppLevel = SelectedTreeItem.AppLevel;
			if (SelectedTreeItem.AppLevel == AppLevelEnum.Down) {
				MessageBoxResult	result = MessageBox.Show(
					@"Для ""первичного"" уровня нельзя создавать дочерниые узлы дерева." + "\r\n" +
					@"Заменить уровень на ""промежуточный"", чтобы добавить узел?",
					"Мониторирнг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
				if (result == MessageBoxResult.No) return; 
				
				SelectedTreeItem.AppLevel = AppLevelEnum.Middle;
				HasChangesTreeItems = true;
			}

			// Parent is set before the dialog opens, but the member joins Children only after the
			// dialog and the duplicate check pass.
			Member	newMember = new Member(Guid.NewGuid(), "") { Parent = SelectedTreeItem };


			MemberEditWindow		memberEditWindow = new MemberEditWindow();
			// Top is excluded for children, and the code prefix derived from the selected node
			// goes to the dialog, which returns it as CodePrefix.
			MemberEditViewModel memberEditViewModel = new MemberEditViewModel(memberEditWindow, newMember, new AppLevelEnum[] { AppLevelEnum.Top }, false, true, false, Member.GetCodePrefix(SelectedTreeItem));
			memberEditWindow.ViewModel = memberEditViewModel;
			memberEditWindow.Owner = _owner;
			memberEditWindow.ShowDialog();

			if (memberEditViewModel.Result == MessageBoxResult.Cancel) { 
				// возвращаем уровень
				if (parentViewAppLevel != SelectedTreeItem.AppLevel)
					SelectedTreeItem.AppLevel = parentViewAppLevel; 

				memberEditViewModel.Dispose();
				return; 
			}

			// A child's code is the parent-derived prefix joined to the entered code. The folders
			// are named by that full code.
			string memberCode = Member.GetCodeWithPrefix(memberEditViewModel.CodePrefix, memberEditViewModel.Code);
			if (Member.Find(TreeItems, a => a.Code.ToLower() == memberCode.ToLower() && !a.IsRemoved).Any()) {
				MessageBoxWindow.Show(_owner, "В дереве уже существует элемент с таким шифром", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
				// возвращаем уровень
				if (parentViewAppLevel != SelectedTreeItem.AppLevel)
					SelectedTreeItem.AppLevel = parentViewAppLevel;

				memberEditViewModel.Dispose();
				return;
			}

			newMember.Name = memberEditViewModel.Name;
			newMember.Id = memberEditViewModel.Id.ToString();
			newMember.UploadFolder = new UploadFolder { Name = memberCode };
			newMember.DownloadFolder = new DownloadFolder { Name = memberCode };
			newMember.AppLevel = memberEditViewModel.SelectedAppLevelWrapper.AppLevel;
			newMember.Code = memberCode;
			newMember.IsTransit = memberEditViewModel.IsTransit;
			newMember.NodeEditorCode = CurrentUser.Instance.Code;
			newMember.SubtreeEditorCode = memberEditViewModel.CanChangeSubtree ? MemberHelper.GetSubtreeEditorCode(memberEditViewModel.CodePrefix, memberEditViewModel.Code) : CurrentUser.Instance.Code;
			newMember.Comment = memberEditViewModel.Comment;
			// The member is attached only at this point, so none of the earlier exits leaves a
			// partial node in the tree.
			SelectedTreeItem.Children.Add(newMember);

			SelectedTreeItem.IsExpanded = true;

			// The parent's code links the new organization to its place in the recorded scenario.
			tryAddMemberInDataScenatio(newMember, SelectedTreeItem.Code);

			HasChangesTreeItems = true;

			memberEditViewModel.Dispose();
		}
		bool canAddNodeCommand(object data) {
			return  ConfigHelper.CanEditTree;
		}

		public DelegateCommand EditNodeCommand { get; set; }
		/// <summary>
		/// Edits the selected node in place; its Id and children are left as they are.
		/// </summary>
		void onEditNodeCommand(object data) {

			if (string.IsNullOrEmpty(CurrentUser.Instance.Code)) {
				MessageBox.Show("Не выбран текущий пользователь.", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			if (SelectedTreeItem == null || SelectedTreeItem.IsRemoved || (SelectedTreeItem != null && !SelectedTreeItem.CanEditNode)) return;

			var	availableLevels = new AppLevelEnum[] { };
			// The levels left out of the choice: none for a root node; the federal level for any other node.
			Member	parent = Member.GetParent(TreeItems, new Guid(SelectedTreeItem.Id));
			if (parent != null)
				availableLevels = new AppLevelEnum[] { AppLevelEnum.Top };

			MemberEditWindow	memberEditWindow = new MemberEditWindow();
			// The last boolean passes whether the node is currently its own subtree editor
			// (SubtreeEditorCode equals Code); no code prefix is given.
			MemberEditViewModel memberEditViewModel = new MemberEditViewModel(memberEditWindow, SelectedTreeItem, availableLevels, true, true, SelectedTreeItem.SubtreeEditorCode == SelectedTreeItem.Code, null);
			memberEditWindow.ViewModel = memberEditViewModel;
			memberEditWindow.Owner = _owner;
			memberEditWindow.ShowDialog();

			if (memberEditViewModel.Result == MessageBoxResult.Cancel) {
				memberEditViewModel.Dispose();
				return;
			}

			string memberCode = Member.GetCodeWithPrefix(memberEditViewModel.CodePrefix, memberEditViewModel.Code);
			// The duplicate check runs only when the code really changes, ignoring case. Keeping
			// "Org1" or retyping it as "ORG1" skips the check, so the node is not matched against
			// itself.
			if (SelectedTreeItem.Code.ToLower() != memberCode.ToLower()) {
				if (Member.Find(TreeItems, a => a.Code.ToLower() == memberCode.ToLower() && !a.IsRemoved).Any()) {
					MessageBoxWindow.Show(_owner, "В дереве уже существует элемент с таким шифром", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
					memberEditViewModel.Dispose();
					return;
				}
			}
			SelectedTreeItem.Name = memberEditViewModel.Name;
			SelectedTreeItem.UploadFolder = new UploadFolder { Name = memberCode };
			SelectedTreeItem.DownloadFolder = new DownloadFolder { Name = memberCode };
			SelectedTreeItem.AppLevel = memberEditViewModel.SelectedAppLevelWrapper.AppLevel;
			SelectedTreeItem.IsTransit = memberEditViewModel.IsTransit;
			SelectedTreeItem.Code = memberCode;
			// Editing moves NodeEditorCode to the current user, whoever edited the node before.
			SelectedTreeItem.NodeEditorCode = CurrentUser.Instance.Code;
			SelectedTreeItem.SubtreeEditorCode = memberEditViewModel.CanChangeSubtree ? MemberHelper.GetSubtreeEditorCode(memberEditViewModel.CodePrefix, memberEditViewModel.Code) : CurrentUser.Instance.Code;
			SelectedTreeItem.Comment = memberEditViewModel.Comment;

			HasChangesTreeItems = true;

			memberEditViewModel.Dispose();
		}
		bool canEditNodeCommand(object data) {
			return  ConfigHelper.CanEditTree;
		}

		public DelegateCommand RemoveNodeCommand { get; set; }
		/// <summary>
		/// Marks the selected node as removed without taking it out of the tree. Only RetroDate and
		/// RemoveComment are set, and removed nodes are then hidden by the filter.
		/// </summary>
		void onRemoveNodeCommand(object data) {

			if(string.IsNullOrEmpty(CurrentUser.Instance.Code)) {
				MessageBox.Show("Не выбран текущий пользователь.", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			if (SelectedTreeItem == null || SelectedTreeItem.IsRemoved || (SelectedTreeItem != null && !SelectedTreeItem.CanEditNode)) return;

			MessageBoxResult result = MessageBox.Show(
				string.Format("Вы уверены, что хотите удалить узел дерева \"{0}\" ?", SelectedTreeItem.Name),
				"Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question , MessageBoxResult.Yes);
			if (result == MessageBoxResult.No) return;

			if (SelectedTreeItem.Children != null && SelectedTreeItem.Children.Count > 0) {
				result = MessageBox.Show(
					String.Format("Узел дерева \"{0}\" содержит дочерние элементы.\r\nВы точно хотите удалить узел дерева?", SelectedTreeItem.Name),
					"Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
				if (result == MessageBoxResult.No) return;
			}

			string comment;
			// A null result from the comment prompt asks whether to abandon the removal. Yes
			// aborts; No reopens the prompt, so removal never goes ahead without a comment.
			while ((comment = InputTextWindow.InputText(_owner, "Комментарий к удалению элемента")) == null) {
				result = MessageBox.Show("Вы хотите отказаться от удаления элемента?", "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question);
				if (result == MessageBoxResult.Yes) return;
			}


			SelectedTreeItem.RetroDate = DateTime.Now;
			SelectedTreeItem.RemoveComment = comment;

			// Reapplies the filter so the newly removed node disappears unless ShowIsRemoved is
			// on.
			refreshIsRemovedShowFilter();

			_owner.treeView.Focus();

			HasChangesTreeItems = true;
		}
		bool canRemoveNodeCommand(object data) {
			return  ConfigHelper.CanEditTree;
		}

		public DelegateCommand UpdateFolderCommand { get; set; }
		/// <summary>
		/// Renames both folders of the members visited by Member.Execute to their current code,
		/// then saves the tree and distribution file at once. This also clears HasChangesTreeItems.
		/// </summary>
		void onUpdateFolderCommand(object data) {
			Member.Execute(TreeItems, a => {
				a.DownloadFolder.Name = a.Code;
				a.UploadFolder.Name = a.Code;
			});
			SaveTreeItemsToFile();

			MessageBox.Show("Выполнено.", "", MessageBoxButton.OK, MessageBoxImage.Information);
		}

		public DelegateCommand ShowOrgMembersCommand { get; set; }
		/// <summary>
		/// The command parameter must be a Member. Its stored organization members are looked up by
		/// code, ignoring case, and nothing opens when there is no match.
		/// </summary>
		void onShowOrgMembersCommand(object data) {
			var member = data as Member;
			if (member == null) return;

			OrgMembersStorageItem orgMember = OrgMembersStorage.Instance.OrgMembersStorageItemList.FirstOrDefault(a=>a.Code.ToLower() == member.Code.ToLower());
			if (orgMember == null) return;

			OrgViewWithHistoryWindow orgViewWithHistory = new OrgViewWithHistoryWindow();
			var orgViewWithHistoryModel = new OrgViewWithHistoryViewModel(orgViewWithHistory, orgMember.OrgMembers);
			orgViewWithHistory.ViewModel = orgViewWithHistoryModel;
			orgViewWithHistory.Owner = _owner;
			orgViewWithHistory.ShowDialog();
		}
		bool canShowOrgMembersCommand(object data) {
			return true;
		}

		public DelegateCommand StartDataScenarioCommand { get; set; }
		/// <summary>
		/// Raising the flag first disables Start and enables Stop before the new Script exists; the
		/// Script carries the current user's code, organization Id and name as its sender.
		/// </summary>
		void onStartDataScenarioCommand(object data) {
			IsDataScenarioExecuting = true;

			_dataScenario = new Script("OrganizationTree") {
				CodeFrom = CurrentUser.Instance.Code,
				CreationDate = DateTime.Now,
				Id = Guid.NewGuid(),
				IdFrom = CurrentUser.Instance.IdOrganization,
				NameFrom = CurrentUser.Instance.OrganizationName,
				Description = "Изменение дерева организаций",
			};

			StatusBarText2 = "Записывается изменение данных";
		}
		bool canStartDataScenarioCommand(object data) {
            return !IsDataScenarioExecuting
				&& ConfigHelper.CanEditTree;
        }

		public DelegateCommand StopDataScenarioCommand { get; set; }
		/// <summary>
		/// Ends recording and exports the scenario. With nothing recorded, or on No or Cancel in
		/// the dialogs, it returns early and the scenario stays active.
		/// </summary>
		void onStopDataScenarioCommand(object data) {
			if (!_dataScenario.OrganizationScriptItemList.Any()) return;

			MessageBoxResult result = MessageBox.Show(
				"Сохранить в отдельном файле сценарий изменения данных? ",
				"Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

			if (result == MessageBoxResult.No) return;

			TreeChangeDescriptionWindow	dialog = new TreeChangeDescriptionWindow();
			TreeChangeDescriptionViewModel viewModel = new TreeChangeDescriptionViewModel(dialog, 
				_dataScenario.ToXElement().ToString());
			dialog.ViewModel = viewModel;
			dialog.Owner = _owner;
			dialog.ShowDialog();

			if (viewModel.Result == MessageBoxResult.Cancel) { return; }

			_dataScenario.AuthorDescription = viewModel.UserText;

			IsDataScenarioExecuting = false;

			StatusBarText2 = "";

			DateTime now = DateTime.Now;
			// Fourteen digits in the order day, month, year, hour, minute, second. D2 pads a 7 to
			// "07", and D4 keeps the year at four digits.
			string datetimeStr = string.Format("{0:D2}{1:D2}{2:D4}{3:D2}{4:D2}{5:D2}", now.Day, now.Month, now.Year, now.Hour, now.Minute, now.Second);

			// The file goes to the outgoing folder for lower levels; its name joins "ОргДерево_",
			// the user code, the timestamp and ".mdata".
			string distFilePath = Path.Combine(ConfigHelper.OutgoingDownLevelFolder, string.Format("ОргДерево_{0}{1}{2}", CurrentUser.Instance.Code, datetimeStr, ".mdata"));

			if (File.Exists(distFilePath)) {
				result = MessageBox.Show(
					string.Format("Файл {0} уже существует.\r\nЗаписать поверх существующего файла?", distFilePath),
					"Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

				if (result == MessageBoxResult.No) return;

				// Attributes are reset first because File.Delete throws on a read-only file.
				File.SetAttributes(distFilePath, FileAttributes.Normal);
				File.Delete(distFilePath);
			}

			Converter.Utils.WriteFile(distFilePath, _dataScenario.ToXElement().ToString());

			// A clone is stored in the send list, so the stored copy is a separate object from
			// _dataScenario; the next Start replaces _dataScenario with a new Script.
			Storage.Instance.Scripts.Send.Add(
				_dataScenario.Clone() as Script);

			Storage.Instance.Save();

			MessageBoxWindow.Show(_owner,
				string.Format("Файл \"{0}\" сценария изменения данных сформирован. Для завершения операции отправьте файл в соответствующие организации.", distFilePath),
				"Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, distFilePath);
		}
		bool canStopDataScenarioCommand(object data) {
			return  IsDataScenarioExecuting 
				&& ConfigHelper.CanEditTree;
        }

		public DelegateCommand ExpandAllCommand { get; set; }
		/// <summary>
		/// Only the children of the first top-level node are visited, so that node's own IsExpanded
		/// stays as it is. After Member.ExpandAll in the constructor, this leaves the root open.
		/// </summary>
		void onExpandAllCommand(object data) {
			if (!TreeItems.Any()) return;

			Member.Execute(TreeItems[0].Children, a => { a.IsExpanded = true; });
		}
		bool canExpandAllCommand(object data) {
			return true;
		}

		public DelegateCommand CollapseAllCommand { get; set; }
		void onCollapseAllCommand(object data) {
			if (!TreeItems.Any()) return;

			Member.Execute(TreeItems[0].Children, a => { a.IsExpanded = false; });
		}
		bool canCollapseAllCommand(object data) {
			return true;
		}

		public DelegateCommand SearchOrgCommand { get; set; }
		/// <summary>
		/// Toggles the search panel; opening it resets navigation and clears both fields, and each
		/// cleared field reruns an empty search.
		/// </summary>
		void onSearchOrgCommand(object data) {
			if (IsSearchWindowVisible) {
				HideSearchWindowCommand.Execute(null);
			} else {
				
				resetSearchNavigationData();

				IsSearchWindowVisible = true;
				
				SearchName = "";
				SearchCode = "";

				// Deferred through the Dispatcher so focus moves after the panel is shown.
				// Swapping IsCancel makes Escape close the search panel instead of the window.
				_owner.Dispatcher.BeginInvoke(new Action(() => {
					_owner.tbMemberNameSearch.Focus();
					_owner.btnClose.IsCancel = true;
					_owner.btnExitWindow.IsCancel = false;
				}));

			}
		}
		bool canSearchOrgCommand(object data) {
			return true;
		}


		public DelegateCommand HideSearchWindowCommand { get; set; }
		/// <summary>
		/// Reverses onSearchOrgCommand's UI changes: focus returns to the tree and Escape again
		/// triggers btnExitWindow.
		/// </summary>
		void onHideSearchWindowCommand(object data) {
			IsSearchWindowVisible = false;
			_owner.Dispatcher.BeginInvoke(new Action(() => {
				_owner.treeView.Focus();
				_owner.btnClose.IsCancel = false;
				_owner.btnExitWindow.IsCancel = true;
			}));
		}
		bool canHideSearchWindowCommand(object data) {
			return true;
		}
		#endregion

		/// <summary>
		/// Copy of the show-removed state read by checkIsRemoved and pushed to every member;
		/// ShowIsRemoved is the bound property that drives it.
		/// </summary>
		bool	_isShowRemoved = false;

		#region Ctors

		/// <summary>
		/// The order matters: the tree is loaded before CollectionChanged is subscribed, because
		/// loadTreeItems replaces TreeItems, and the view is built on the final collection.
		/// Commands must exist before anything refreshes them.
		/// </summary>
		public DistribTreeEditViewModel(DistribTreeEditWindow owner) {
			_owner = owner;

			OldCurrentUserCode = CurrentUser.Instance.Code;

			// AvailableAppLevels is static, so it is filled from configuration only by the first
			// instance and then shared.
			if (Member.AvailableAppLevels==null) Member.AvailableAppLevels = ConfigHelper.CanSelectAppLevels;

            HasChangesTreeItems = false;
			Shared.AlertManager.TreeItemMemberSelected += new EventHandler<Shared.Event.TEventArgs<Guid>>(AlertManager_TreeItemMemberSelected);
			TreeItems = new ObservableCollection<Member>();
			loadTreeItems();
			TreeItems.CollectionChanged += new NotifyCollectionChangedEventHandler(TreeItems_CollectionChanged);

			TreeItemsView = (ListCollectionView) CollectionViewSource.GetDefaultView(TreeItems);
			TreeItemsView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
			showSelectedMemberInStatusBar();

			ExitCommand = new DelegateCommand(onExitCommand, canExitCommand);
			AddNodeCommand = new DelegateCommand(onAddNodeCommand, canAddNodeCommand);
			AddRootNodeCommand = new DelegateCommand(onAddRootNodeCommand, canAddRootNodeCommand);
			EditNodeCommand = new DelegateCommand(onEditNodeCommand, canEditNodeCommand);
			RemoveNodeCommand = new DelegateCommand(onRemoveNodeCommand, canRemoveNodeCommand);
			UpdateFolderCommand = new DelegateCommand(onUpdateFolderCommand);
			ShowOrgMembersCommand = new DelegateCommand(onShowOrgMembersCommand, canShowOrgMembersCommand);
			StartDataScenarioCommand = new DelegateCommand(onStartDataScenarioCommand, canStartDataScenarioCommand);
			StopDataScenarioCommand = new DelegateCommand(onStopDataScenarioCommand, canStopDataScenarioCommand);
			SearchOrgCommand = new DelegateCommand(onSearchOrgCommand, canSearchOrgCommand);
			HideSearchWindowCommand = new DelegateCommand(onHideSearchWindowCommand, canHideSearchWindowCommand);
			ExpandAllCommand = new DelegateCommand(onExpandAllCommand, canExpandAllCommand);
			CollapseAllCommand = new DelegateCommand(onCollapseAllCommand, canCollapseAllCommand);
			NextSearchItemCommand = new DelegateCommand(onNextSearchItemCommand, canNextSearchItemCommand);
			PrevSearchItemCommand = new DelegateCommand(onPrevSearchItemCommand, canPrevSearchItemCommand);

			// Reset again after loading and setup so that the window opens with no pending
			// changes.
			HasChangesTreeItems = false;


			// Expanding everything and then collapsing below the first root leaves only that root
			// open; loadTreeItems' deferred action may later expand the path to the user's node.
			Member.ExpandAll(TreeItems);
			CollapseAllCommand.Execute(null);

			hideRemovedItems();

			// Assigning the property also runs refreshIsRemovedShowFilter, so removed nodes are
			// hidden a second time and the bound switch shows off.
			ShowIsRemoved = false;
		}

		#endregion

		/// <summary>
		/// Loads the tree file when it exists. If exactly one non-removed node has a code equal to
		/// the current user's code (case matters here), that node is selected and its ancestors are
		/// expanded once the Dispatcher runs the queued action. Any exception in loading or in that
		/// lookup shows an error and leaves an empty tree.
		/// </summary>
		void loadTreeItems() {
			if (File.Exists(ConfigHelper.TreeFullFileName)) {
				try {
					TreeItems = Member.LoadCollection();

					var currItems =
						Member.Find(TreeItems, a => a.Code == CurrentUser.Instance.Code && !a.IsRemoved).ToList();

					if (currItems.Count != 1) return;

					_owner.Dispatcher.BeginInvoke(new Action(() => {
						Member member = currItems[0];
						member.IsSelected = true;

						// раскрываем родительские элементы
						while (member.Parent != null) {
							member = member.Parent;
							member.IsExpanded = true;
						}

						_owner.treeView.Focus();
					}));
				} catch {
					MessageBox.Show(String.Format("Файл \"{0}\" не может быть прочитан.", ConfigHelper.TreeFullFileName), "", MessageBoxButton.OK, MessageBoxImage.Error);
					TreeItems = new ObservableCollection<Member>();
				}

			} else {
				TreeItems = new ObservableCollection<Member>();
			}

		}
		void refreshIsRemovedShowFilter() {
			if (ShowIsRemoved) {
				showRemovedItems();
			} else {
				hideRemovedItems();
			}
		}
		void showRemovedItems() {
			_isShowRemoved = true;
			applyShowRemovedFilter();
		}
		void hideRemovedItems() {
			_isShowRemoved = false;
			applyShowRemovedFilter();
		}
		/// <summary>
		/// Setting Filter makes the view re-run checkIsRemoved over its items. The flag is then
		/// copied to each member visited by Member.Execute for the nested levels.
		/// </summary>
		void applyShowRemovedFilter() {
			TreeItemsView.Filter = null;

			TreeItemsView.Filter = checkIsRemoved;

			Member.Execute(TreeItems, a => a.IsShowRemoved = _isShowRemoved);
		}
		/// <summary>
		/// Assumes every item in the view is a Member; when removed items are shown, every item
		/// passes.
		/// </summary>
		bool checkIsRemoved(object data) {
			Member member = data as Member;

			if (_isShowRemoved) return true;
			else return !member.IsRemoved;
		}


		public ObservableCollection<Member> MemberSearchResultCollection {
			get { return _memberSearchResultCollection; }
			set {
				_memberSearchResultCollection = value;

				RaisePropertyChanged("MemberSearchResultCollection");
			}
		}

		/// <summary>
		/// Besides storing the value, the setter updates the navigation text, refreshes Next and
		/// Prev, and reveals the chosen node by expanding its parents and selecting it.
		/// </summary>
		public Member SelectedSearchItem {
			get { return _selectedSearchItem; }
			set {
				_selectedSearchItem = value;

				RaisePropertyChanged("SelectedSearchItem", "SearchNavigationInfo");

				((DelegateCommandBase)NextSearchItemCommand).RaiseCanExecuteChanged();
				((DelegateCommandBase)PrevSearchItemCommand).RaiseCanExecuteChanged();

				if (SelectedSearchItem == null) return;

				// раскрываем родителей и показываем узел дерева, соответствующий строке результатов поиска
				var parents = Member.FindParentsSeries(TreeItems, SelectedSearchItem.Id);
				foreach (Member item in parents) item.IsExpanded = true;
				SelectedSearchItem.IsSelected = true;
			}
		}
		/// <summary>
		/// Shows the 1-based position and the total: the second of five results gives "2 из 5", and
		/// "0 из 0" when there is no list or selection.
		/// </summary>
		public string SearchNavigationInfo {
			get {
				if (MemberSearchResultCollection == null || SelectedSearchItem == null) return "0 из 0";
				else return string.Format("{0} из {1}", MemberSearchResultCollection.IndexOf(SelectedSearchItem) + 1, MemberSearchResultCollection.Count);
			}
		}

		
		
		public DelegateCommand NextSearchItemCommand { get; set; }
		/// <summary>
		/// Moves forward and wraps: with three results, index 2 goes back to index 0.
		/// </summary>
		void onNextSearchItemCommand(object data) {
			int index = MemberSearchResultCollection.IndexOf(SelectedSearchItem);

			if (index < MemberSearchResultCollection.Count - 1) {
				index++;
				SelectedSearchItem = MemberSearchResultCollection[index];
			} else {
				SelectedSearchItem = MemberSearchResultCollection[0];
			}
		}
		/// <summary>
		/// Next and Prev are enabled only with a selected result and a result list.
		/// </summary>
		bool canNextSearchItemCommand(object data) {
			if (SelectedSearchItem == null || MemberSearchResultCollection == null) return false;
			else return true;
		}

		public DelegateCommand PrevSearchItemCommand { get; set; }
		/// <summary>
		/// Moves back and wraps: index 0 jumps to the last result.
		/// </summary>
		void onPrevSearchItemCommand(object data) {
			int index = MemberSearchResultCollection.IndexOf(SelectedSearchItem);

			if (index > 0) {
				index--;
				SelectedSearchItem = MemberSearchResultCollection[index];
			} else {
				SelectedSearchItem = MemberSearchResultCollection[MemberSearchResultCollection.Count - 1];
			}
		}
		bool canPrevSearchItemCommand(object data) {
			if (SelectedSearchItem == null || MemberSearchResultCollection == null) return false;
			else return true;
		}


		/// <summary>
		/// The existing result list is cleared in place rather than replaced, so bindings keep the
		/// same instance; a list is created only the first time.
		/// </summary>
		void resetSearchNavigationData() {
			SelectedSearchItem = null;
			if (MemberSearchResultCollection != null) MemberSearchResultCollection.Clear();
			else MemberSearchResultCollection = new ObservableCollection<Member>();
		}

		/// <summary>
		/// Matches name, code or both by case-insensitive substring, among nodes that are not
		/// removed. With both fields empty, members stays null and the results stay cleared. Every
		/// node's IsSelected is cleared first, and the first match is then selected.
		/// </summary>
		void search(string name, string code) {
			resetSearchNavigationData();

			IEnumerable<Member> members = null;

			ObservableCollection<Member> collection = TreeItems;

			// Subtree search covers the children of the current user's organization, matched by Id,
			// not the node itself; without that node nothing is found.
			if (IsCurrentSubtreeFind) {
				// Every node's Id is parsed as a Guid and compared with the current user's
				// organization Id.
				Member currentMember = Member.Find(TreeItems, a => new Guid(a.Id) == CurrentUser.Instance.IdOrganization).FirstOrDefault();
				collection = currentMember?.Children ?? new ObservableCollection<Member>();
			}

			if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(code)) members = Member.Find(collection, a=> !a.IsRemoved && a.Code.ToLower().Contains(code.ToLower()));
			else if (!string.IsNullOrEmpty(name) && string.IsNullOrEmpty(code)) members = Member.Find(collection, a => !a.IsRemoved && a.Name.ToLower().Contains(name.ToLower()));
			else if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(code)) members = Member.Find(collection, a => !a.IsRemoved && a.Name.ToLower().Contains(name.ToLower()) && a.Code.ToLower().Contains(code.ToLower()));

			// убираем предыдущее выделение
			Member.Execute(TreeItems, a=> { if (a.IsSelected) a.IsSelected = false; });

			if (members == null) { // нет запрошенных данных
				resetSearchNavigationData();
			} else {
				foreach (Member item in members) MemberSearchResultCollection.Add(item);
				// Selecting the first match goes through the SelectedSearchItem setter, which
				// expands its parents and highlights it.
				SelectedSearchItem = MemberSearchResultCollection.FirstOrDefault();
			}
		}

		#region Private members

		/// <summary>
		/// Only AddRootNodeCommand depends on how many items TreeItems holds.
		/// </summary>
		void TreeItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			((DelegateCommandBase)AddRootNodeCommand).RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Reacts to a node picked elsewhere, identified by Guid. SingleOrDefault throws if two
		/// nodes share that Id. The handler returns when the node is missing, or when it is both
		/// removed and not checked.
		/// </summary>
		void AlertManager_TreeItemMemberSelected(object sender, Shared.Event.TEventArgs<Guid> e) {

			Member member = Member.Find(TreeItems, a=> new Guid(a.Id) == e.Data).SingleOrDefault();
			if (member == null) return;
			if (!member.IsChecked && member.IsRemoved) return;

			Member.SetChecked(TreeItems, false, new Guid[] { e.Data });
			HasChangesTreeItems = true;

			
			showSelectedMemberInStatusBar();
		}
		/// <summary>
		/// Shows a name only when exactly one member is checked; with none or several, the text is
		/// cleared.
		/// </summary>
		void showSelectedMemberInStatusBar() {

			IEnumerable<Member> checkedItems = Member.FindIsChecked(TreeItems, true);
			if (checkedItems.ToList().Count == 1) {
				Member checkedMember = checkedItems.First();

				if (checkedMember.IsChecked)
					StatusBarText = checkedMember.Name;
			} else {
				StatusBarText = "";
			}

		}

		#endregion

		/// <summary>
		/// Deletes the old tree file, then makes the current user's organization (matched by Id)
		/// the only checked node before serializing. The XML is written, the change flag is
		/// cleared, and the distribution file is rebuilt from the same tree.
		/// </summary>
		public void SaveTreeItemsToFile() {
			if (File.Exists(ConfigHelper.TreeFullFileName)) File.Delete(ConfigHelper.TreeFullFileName);
			Member currentUserMember = Member.Find(TreeItems, a => new Guid(a.Id) == CurrentUser.Instance.IdOrganization).FirstOrDefault();

			Member.Execute(TreeItems, a => a.IsChecked = false);
			if (currentUserMember != null) currentUserMember.IsChecked = true;

			var xTree = Member.ToXElement(TreeItems);
			Converter.Utils.WriteFile(ConfigHelper.TreeFullFileName, xTree.ToString());

			HasChangesTreeItems = false;

			Member.CreateDistributionFile(TreeItems);
		}

		#region Dispose

		/// <summary>
		/// A second call throws. Detaching from the static AlertManager event stops it from calling
		/// into this instance, and the members are disposed before TreeItems is cleared and set to
		/// null.
		/// </summary>
		public void Dispose() {
			if (_isDisposed) throw new InvalidOperationException("Alredy disposed");

			Shared.AlertManager.TreeItemMemberSelected -= AlertManager_TreeItemMemberSelected;
			if (TreeItems != null) {
				TreeItems.CollectionChanged -= TreeItems_CollectionChanged;
				Member.DisposeCollection(TreeItems);
				TreeItems.Clear();
				TreeItems = null;
			}

			_isDisposed = true;
		}

		bool _isDisposed = false;
		#endregion
		
	}}
