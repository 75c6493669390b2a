using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Converter.Data;
using MonitoringInput.ExternalData;
using Shared.Base;

namespace MonitoringInput.Distribute
{
    /// <summary>
    /// Node of the tree of reporting organisations. A tree file holds the roots as nested Member
    /// elements under a Members element. A removed node stays in the tree, marked by its RetroDate.
    /// </summary>
    public class Member : BasePropertyChanged
    {
        #region Data

        string _id, _code, _name, _comment, _removeComment;
        AppLevelEnum _appLevel;
        bool _isTransit, _isChecked, _isExpanded, _isSelected, _isShowRemoved;
        DateTime? _retroDate;

        /// <summary>
        /// Guid of the organisation, as text.
        /// </summary>
        public string Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }
        /// <summary>
        /// Шифр организации. A child's code is its parent's prefix (GetCodePrefix) plus its own part.
        /// </summary>
        public string Code { get { return _code; } set { _code = value; RaisePropertyChanged("Code", "Key"); } }
        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }
        public AppLevelEnum AppLevel { get { return _appLevel; } set { _appLevel = value; RaisePropertyChanged("AppLevel"); } }
        /// <summary>
        /// A transit node only passes reports on: its children report to the nearest non-transit
        /// ancestor.
        /// </summary>
        public bool IsTransit { get { return _isTransit; } set { _isTransit = value; RaisePropertyChanged("IsTransit"); } }
        /// <summary>
        /// Date of removal; a node with a retro date is closed and counts as removed.
        /// </summary>
        public DateTime? RetroDate { get { return _retroDate; } set { _retroDate = value; RaisePropertyChanged("RetroDate", "IsRemoved"); } }
        public bool IsRemoved { get { return RetroDate != null; } }
        public string RemoveComment { get { return _removeComment; } set { _removeComment = value; RaisePropertyChanged("RemoveComment"); } }
        public string Comment { get { return _comment; } set { _comment = value; RaisePropertyChanged("Comment"); } }
        /// <summary>
        /// Code of the organisation that may edit this node.
        /// </summary>
        public string NodeEditorCode { get; set; }
        /// <summary>
        /// Code of the organisation that may add nodes under this one.
        /// </summary>
        public string SubtreeEditorCode { get; set; }
        public UploadFolder UploadFolder { get; set; }
        public DownloadFolder DownloadFolder { get; set; }
        public Member Parent { get; set; }
        public ObservableCollection<Member> Children { get; private set; }
        /// <summary>
        /// Matches the same organisation across trees: the code, trimmed and in lower case.
        /// </summary>
        public string Key { get { return Code == null ? null : Code.Trim().ToLower(); } }
        /// <summary>
        /// Levels of the nodes the tree editor lets the user pick; set from the configuration.
        /// </summary>
        public static AppLevelEnum[] AvailableAppLevels { get; set; }

        #endregion

        #region UI state

        public bool IsChecked { get { return _isChecked; } set { _isChecked = value; RaisePropertyChanged("IsChecked"); } }
        public bool IsExpanded { get { return _isExpanded; } set { _isExpanded = value; RaisePropertyChanged("IsExpanded"); } }
        public bool IsSelected { get { return _isSelected; } set { _isSelected = value; RaisePropertyChanged("IsSelected"); } }
        public bool IsShowRemoved { get { return _isShowRemoved; } set { _isShowRemoved = value; RaisePropertyChanged("IsShowRemoved"); } }
        /// <summary>
        /// The current user edits a node it made, or any node of a subtree it may edit.
        /// </summary>
        public bool CanEditNode { get { return isCurrentUser(NodeEditorCode) || (Parent != null && Parent.CanEditSubtree); } }
        /// <summary>
        /// The right to edit a subtree covers the subtrees below it.
        /// </summary>
        public bool CanEditSubtree { get { return isCurrentUser(SubtreeEditorCode) || (Parent != null && Parent.CanEditSubtree); } }

        static bool isCurrentUser(string code)
        {
            return !string.IsNullOrEmpty(code) && code == CurrentUser.Instance.Code;
        }

        #endregion

        #region Ctors

        public Member(Guid id, string name) : this()
        {
            Id = id.ToString();
            Name = name;
        }

        Member()
        {
            Children = new ObservableCollection<Member>();
            UploadFolder = new UploadFolder();
            DownloadFolder = new DownloadFolder();
        }

        #endregion

        /// <summary>
        /// The organisation as a user, to work on its behalf.
        /// </summary>
        public BaseUser GetUser()
        {
            return new RunUser { Code = Code, IdOrganization = new Guid(Id), OrganizationName = Name, AppLevel = AppLevel };
        }

        /// <summary>
        /// Copy of the node (and of its subtree). The copy keeps the Parent of the original; the
        /// copied children point to their copied parents.
        /// </summary>
        public Member Clone(bool withChildren)
        {
            var clone = new Member { Id = Id, Code = Code, Name = Name, AppLevel = AppLevel, IsTransit = IsTransit, RetroDate = RetroDate,
                RemoveComment = RemoveComment, Comment = Comment, NodeEditorCode = NodeEditorCode, SubtreeEditorCode = SubtreeEditorCode,
                IsChecked = IsChecked, Parent = Parent };
            clone.UploadFolder.Name = UploadFolder.Name;
            clone.DownloadFolder.Name = DownloadFolder.Name;
            if (withChildren)
                foreach (var child in Children) clone.addChild(child.Clone(true));
            return clone;
        }

        void addChild(Member child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        bool hasId(string id)
        {
            return string.Equals(Id, id, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Takes the organisation's data of another node; true if anything changed.
        /// </summary>
        bool update(Member m)
        {
            if (Name == m.Name && Code == m.Code && AppLevel == m.AppLevel && IsTransit == m.IsTransit && RetroDate == m.RetroDate
                && RemoveComment == m.RemoveComment && Comment == m.Comment) return false;
            Name = m.Name; Code = m.Code; AppLevel = m.AppLevel; IsTransit = m.IsTransit; RetroDate = m.RetroDate;
            RemoveComment = m.RemoveComment; Comment = m.Comment;
            return true;
        }

        #region XML

        /// <summary>
        /// The node as a Member element; unset texts and dates and false flags are left out.
        /// </summary>
        public XElement ToXElement(bool withChildren)
        {
            var e = new XElement("Member");
            var attributes = new (string, object)[] { ("Id", Id), ("Code", Code), ("Name", Name), ("AppLevel", AppLevel), ("IsTransit", IsTransit ? (object)true : null),
                ("IsChecked", IsChecked ? (object)true : null), ("RetroDate", RetroDate), ("RemoveComment", RemoveComment), ("Comment", Comment),
                ("NodeEditorCode", NodeEditorCode), ("SubtreeEditorCode", SubtreeEditorCode), ("UploadFolder", UploadFolder.Name), ("DownloadFolder", DownloadFolder.Name) };
            foreach (var a in attributes.Where(a => a.Item2 != null)) e.Add(new XAttribute(a.Item1, a.Item2));
            if (withChildren)
                foreach (var child in Children) e.Add(child.ToXElement(true));
            return e;
        }

        /// <summary>
        /// The whole tree under one Members element.
        /// </summary>
        public static XElement ToXElement(IEnumerable<Member> items)
        {
            return new XElement("Members", items.Select(a => a.ToXElement(true)));
        }

        /// <summary>
        /// Reads a Member element with its nested Member elements. Folders without a name take the
        /// code, as the tree editor names them.
        /// </summary>
        public static Member Parse(XElement e, Member parent)
        {
            var m = new Member { Parent = parent, Id = (string)e.Attribute("Id"), Code = (string)e.Attribute("Code"), Name = (string)e.Attribute("Name"),
                AppLevel = parseAppLevel((string)e.Attribute("AppLevel")), IsTransit = (bool?)e.Attribute("IsTransit") ?? false,
                IsChecked = (bool?)e.Attribute("IsChecked") ?? false, RetroDate = (DateTime?)e.Attribute("RetroDate"),
                RemoveComment = (string)e.Attribute("RemoveComment"), Comment = (string)e.Attribute("Comment"),
                NodeEditorCode = (string)e.Attribute("NodeEditorCode"), SubtreeEditorCode = (string)e.Attribute("SubtreeEditorCode") };
            m.UploadFolder.Name = (string)e.Attribute("UploadFolder") ?? m.Code;
            m.DownloadFolder.Name = (string)e.Attribute("DownloadFolder") ?? m.Code;
            foreach (var child in e.Elements("Member")) m.Children.Add(Parse(child, m));
            return m;
        }

        static AppLevelEnum parseAppLevel(string value)
        {
            AppLevelEnum level;
            Enum.TryParse(value, out level);
            return level;
        }

        /// <summary>
        /// The working tree of ConfigHelper.TreeFullFileName.
        /// </summary>
        public static ObservableCollection<Member> LoadCollection()
        {
            return LoadCollection(ConfigHelper.TreeFullFileName);
        }

        /// <summary>
        /// The roots of a tree file; no file gives an empty tree.
        /// </summary>
        public static ObservableCollection<Member> LoadCollection(string fileName)
        {
            if (!File.Exists(fileName)) return new ObservableCollection<Member>();
            var root = XElement.Parse(Converter.Utils.ReadFile(fileName));
            return new ObservableCollection<Member>(root.Elements("Member").Select(e => Parse(e, null)));
        }

        public static void SaveCollection(IEnumerable<Member> items, string fileName)
        {
            Converter.Utils.WriteFile(fileName, ToXElement(items).ToString());
        }

        /// <summary>
        /// Writes ConfigHelper.DistributionFullFileName: the organisations the current user sends
        /// to (its children, those of transit nodes in their place), removed ones left out.
        /// </summary>
        public static void CreateDistributionFile(IEnumerable<Member> items)
        {
            var root = new XElement("Members", GetRecipients(items, CurrentUser.Instance.Code).Select(a => a.ToXElement(false)));
            Converter.Utils.WriteFile(ConfigHelper.DistributionFullFileName, root.ToString());
        }

        #endregion

        #region Tree

        /// <summary>
        /// Runs the action on every node, a node before its children.
        /// </summary>
        public static void Execute(IEnumerable<Member> items, Action<Member> action)
        {
            foreach (var item in items.ToList())
            {
                action(item);
                Execute(item.Children, action);
            }
        }

        public static IEnumerable<Member> Find(IEnumerable<Member> items, Func<Member, bool> predicate)
        {
            var result = new List<Member>();
            Execute(items, a => { if (predicate(a)) result.Add(a); });
            return result;
        }

        /// <summary>
        /// The node with the code, removed ones left out.
        /// </summary>
        public static Member FindByCode(IEnumerable<Member> items, string code)
        {
            return Find(items, a => a.Code == code && !a.IsRemoved).FirstOrDefault();
        }

        public static IEnumerable<Member> FindIsChecked(IEnumerable<Member> items, bool isChecked)
        {
            return Find(items, a => a.IsChecked == isChecked);
        }

        public static ObservableCollection<Member> GetCollection(IEnumerable<Member> items, Func<Member, bool> predicate)
        {
            return new ObservableCollection<Member>(Find(items, predicate));
        }

        /// <summary>
        /// Ancestors of the node with the given id, root first.
        /// </summary>
        public static IEnumerable<Member> FindParentsSeries(IEnumerable<Member> items, string id)
        {
            var result = new List<Member>();
            var member = Find(items, a => a.hasId(id)).FirstOrDefault();
            for (var p = member == null ? null : member.Parent; p != null; p = p.Parent) result.Insert(0, p);
            return result;
        }

        /// <summary>
        /// Parent of the node with the given id; null for a root or an unknown id.
        /// </summary>
        public static Member GetParent(IEnumerable<Member> items, Guid id)
        {
            var member = Find(items, a => a.hasId(id.ToString())).FirstOrDefault();
            return member == null ? null : member.Parent;
        }

        /// <summary>
        /// Nearest ancestor that satisfies the predicate; the node itself is not looked at.
        /// </summary>
        public Member FindUpToRoot(Func<Member, bool> predicate)
        {
            for (var p = Parent; p != null; p = p.Parent)
                if (predicate(p)) return p;
            return null;
        }

        /// <summary>
        /// Node of the working tree with the given id.
        /// </summary>
        public static Member GetMemberById(string id)
        {
            return Find(LoadCollection(), a => a.hasId(id)).FirstOrDefault();
        }

        /// <summary>
        /// Receiver of the reports of the organisation with the given code: its nearest non-transit
        /// ancestor in the working tree.
        /// </summary>
        public static Member GetNotTransitParent(string code)
        {
            var member = FindByCode(LoadCollection(), code);
            return member == null ? null : member.FindUpToRoot(a => !a.IsTransit);
        }

        /// <summary>
        /// Children of the node, with the children of transit nodes in their place.
        /// </summary>
        public static IEnumerable<Member> GetNotTransitChildren(Member member)
        {
            var result = new List<Member>();
            if (member != null)
                foreach (var child in member.Children)
                    if (child.IsTransit) result.AddRange(GetNotTransitChildren(child));
                    else result.Add(child);
            return result;
        }

        /// <summary>
        /// The organisations that the one with the code sends to: its children, those of transit
        /// nodes in their place, removed ones left out.
        /// </summary>
        public static List<Member> GetRecipients(IEnumerable<Member> items, string code)
        {
            return GetNotTransitChildren(FindByCode(items, code)).Where(a => !a.IsRemoved).ToList();
        }

        /// <summary>
        /// The node with childCode below the node with parentCode, or null; with no items the
        /// working tree is read.
        /// </summary>
        public static Member ParentHasChild(string parentCode, string childCode, IEnumerable<Member> items)
        {
            var parent = FindByCode(items ?? LoadCollection(), parentCode);
            return parent == null ? null : Find(parent.Children, a => a.Code == childCode).FirstOrDefault();
        }

        public static void ExpandAll(IEnumerable<Member> items)
        {
            Execute(items, a => a.IsExpanded = true);
        }

        /// <summary>
        /// The nodes with the given ids are toggled, all others get isChecked.
        /// </summary>
        public static void SetChecked(IEnumerable<Member> items, bool isChecked, Guid[] ids)
        {
            Execute(items, a => a.IsChecked = ids.Any(id => a.hasId(id.ToString())) ? !a.IsChecked : isChecked);
        }

        /// <summary>
        /// Unlinks every node from its parent and children.
        /// </summary>
        public static void DisposeCollection(IEnumerable<Member> items)
        {
            foreach (var item in items.ToList())
            {
                DisposeCollection(item.Children);
                item.Children.Clear();
                item.Parent = null;
            }
        }

        #endregion

        #region Codes

        /// <summary>
        /// Prefix of the codes of the parent's children: its code and a dot ("01." under "01").
        /// </summary>
        public static string GetCodePrefix(Member parent)
        {
            return parent == null || string.IsNullOrEmpty(parent.Code) ? "" : parent.Code + ".";
        }

        public static string GetCodeWithPrefix(string codePrefix, string code)
        {
            return (codePrefix ?? "") + code;
        }

        /// <summary>
        /// Splits a node's code into its parent's prefix and its own part. A code that does not start
        /// with the prefix is left whole, so editing the node keeps it.
        /// </summary>
        public static MemberCodePrefixInfo GetCodePrefixInfo(Member member)
        {
            var prefix = GetCodePrefix(member.Parent);
            var code = member.Code ?? "";
            if (code.Length > 0 && !code.StartsWith(prefix)) prefix = "";
            return new MemberCodePrefixInfo { CodePrefix = prefix, Code = code.Substring(Math.Min(prefix.Length, code.Length)) };
        }

        #endregion

        #region Synchronisation

        /// <summary>
        /// Applies a change script of the organisation tree (Script with OrganizationAdd, Edit and
        /// Delete items) to the working tree and saves it. Organisations are matched by Id, or by
        /// code when the script has no Id; a node already added is not added again, and a deletion
        /// only marks the node removed.
        /// </summary>
        /// <param name="fileName">The script's file</param>
        /// <param name="owner">Window that owns the result message</param>
        /// <param name="isShowResult">Tell the user that the tree was changed</param>
        /// <param name="isRegisterScript">Add the script to the received scripts of the local storage</param>
        /// <param name="isUpdateDistributionFile">Rebuild the distribution file from the changed tree</param>
        /// <param name="isDeleteFile">Delete the applied script file</param>
        public static void ChangeMembersTree(Script script, string fileName, object owner, bool isShowResult, bool isRegisterScript, bool isUpdateDistributionFile, bool isDeleteFile)
        {
            var items = LoadCollection();
            foreach (var item in script.OrganizationScriptItemList)
            {
                if (item is OrganizationAdd add)
                    foreach (var org in add.OrganizationList) addOrganization(items, org, org.ParentCode, script.CodeFrom);
                else if (item is OrganizationEdit edit)
                    foreach (var pair in edit.OrganizationPairList) editOrganization(items, pair);
                else
                    foreach (var org in ((OrganizationDelete)item).OrganizationList)
                    {
                        var member = findOrganization(items, org);
                        if (member == null || member.IsRemoved) continue;
                        member.RetroDate = script.CreationDate;
                        member.RemoveComment = script.AuthorDescription ?? script.Description;
                    }
            }
            SaveCollection(items, ConfigHelper.TreeFullFileName);

            if (isUpdateDistributionFile) CreateDistributionFile(items);
            if (isRegisterScript) registerScript(script);
            if (isDeleteFile) ConfigHelper.DeleteFile(fileName);
            if (isShowResult) showMessage(owner, "В системе было обновлено дерево организаций.");
        }

        static Member findOrganization(IEnumerable<Member> items, Organization org)
        {
            return Find(items, a => org.Id != Guid.Empty ? a.hasId(org.Id.ToString()) : a.Code == org.Code && !a.IsRemoved).FirstOrDefault();
        }

        /// <summary>
        /// The parent named by a script's ParentCode; none for a root (no code).
        /// </summary>
        static Member findParent(IEnumerable<Member> items, string code)
        {
            return string.IsNullOrEmpty(code) ? null : FindByCode(items, code);
        }

        /// <summary>
        /// Adds the organisation with its nested ones; without a parent code it becomes a root, and
        /// one whose parent is not in the tree is left out.
        /// </summary>
        static void addOrganization(ObservableCollection<Member> items, Organization org, string parentCode, string editorCode)
        {
            if (findOrganization(items, org) != null) return;
            var parent = findParent(items, parentCode);
            if (parent == null && !string.IsNullOrEmpty(parentCode)) return;

            var member = new Member(org.Id, org.Name) { Code = org.Code, AppLevel = parseAppLevel(org.AppLevel), NodeEditorCode = editorCode, SubtreeEditorCode = editorCode };
            member.UploadFolder.Name = member.DownloadFolder.Name = org.Code;
            if (parent == null) items.Add(member);
            else parent.addChild(member);

            if (org.Children != null)
                foreach (var child in org.Children) addOrganization(items, child, org.Code, editorCode);
        }

        /// <summary>
        /// Gives the node the name, code and level of the target; a new parent code moves it.
        /// </summary>
        static void editOrganization(ObservableCollection<Member> items, OrganizationPair pair)
        {
            var member = findOrganization(items, pair.OrganizationFrom);
            if (member == null) return;
            var to = pair.OrganizationTo;
            member.Name = to.Name;
            member.Code = to.Code;
            member.AppLevel = parseAppLevel(to.AppLevel);

            var parent = to.ParentCode == pair.OrganizationFrom.ParentCode ? null : findParent(items, to.ParentCode);
            if (parent == null || parent == member.Parent) return;
            (member.Parent == null ? items : member.Parent.Children).Remove(member);
            parent.addChild(member);
        }

        static void registerScript(Script script)
        {
            LocalStorage.Storage.Instance.Scripts.Receive.Add(script);
            LocalStorage.Storage.Instance.Save();
        }

        static void showMessage(object owner, string text)
        {
            var window = owner as System.Windows.Window;
            if (window != null) System.Windows.MessageBox.Show(window, text, "Мониторинг", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            else System.Windows.MessageBox.Show(text, "Мониторинг", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        /// <summary>
        /// Merges the initial tree into the working tree file: organisations missing from the
        /// working tree are added under their parents; with isUpdateExisting the others take the
        /// initial tree's data too. True if the working tree changed (it is then saved).
        /// </summary>
        public static bool MergeTreeFiles(string workTreeFileName, string initTreeFileName, bool isUpdateExisting)
        {
            var items = LoadCollection(workTreeFileName);
            bool isChanged = mergeInto(items, null, LoadCollection(initTreeFileName), isUpdateExisting);
            if (isChanged) SaveCollection(items, workTreeFileName);
            return isChanged;
        }

        static bool mergeInto(ObservableCollection<Member> items, Member parent, IEnumerable<Member> initItems, bool isUpdateExisting)
        {
            bool isChanged = false;
            foreach (var init in initItems)
            {
                var member = Find(items, a => a.hasId(init.Id)).FirstOrDefault();
                if (member == null)
                {
                    member = init.Clone(false);
                    member.Parent = null;
                    if (parent == null) items.Add(member);
                    else parent.addChild(member);
                    isChanged = true;
                }
                else if (isUpdateExisting && member.update(init))
                    isChanged = true;
                isChanged |= mergeInto(items, member, init.Children, isUpdateExisting);
            }
            return isChanged;
        }

        /// <summary>
        /// Brings the organisations of the working tree that the initial tree lacks into the initial
        /// tree file. Throws when the user's organisation is not in the working tree either.
        /// </summary>
        public static void TryUpdateInitTreeFromWorkTree()
        {
            string code = CurrentUser.Instance.Code;
            if (FindByCode(LoadCollection(), code) == null)
                throw new InvalidOperationException(string.Format("В дереве организаций не найдена организация с шифром \"{0}\"", code));
            MergeTreeFiles(ConfigHelper.InitTree, ConfigHelper.TreeFullFileName, false);
        }

        /// <summary>
        /// Copy of the source subtree with the nodes of the added subtree that it lacks (matched by
        /// Key, level by level).
        /// </summary>
        public static Member MergeMembersRecursive(Member source, Member added)
        {
            var result = source.Clone(true);
            mergeChildren(result, added);
            return result;
        }

        static void mergeChildren(Member target, Member added)
        {
            foreach (var child in added.Children)
            {
                var same = target.Children.FirstOrDefault(a => a.Key == child.Key);
                if (same == null) target.addChild(child.Clone(true));
                else mergeChildren(same, child);
            }
        }

        #endregion
    }
}
