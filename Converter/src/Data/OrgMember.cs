/*
 * Holds one record of an organisation tree (full name, post, rank, start date, phones, emails and
 * nested Children) as a change-notifying object for data binding, and moves such trees to and from
 * XML. Setters raise property notifications, and handlers on the phone and email collections also
 * refresh the derived Phones, Emails and PhonesEmailsSplitter strings. EqualsEx compares two trees
 * recursively, building on MainPropertyEquals, PhonesEquals, EmailsEquals and OrgMemberComparer
 * for the children. Clone, Merge, Make and Dispose copy or walk the same structure. The static
 * Parse overloads, SaveToFile and LoadFromFile share one lock and read or write an OrgMembers root
 * element built from ToXElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Base;
using Contracts;
using System.Collections.ObjectModel;
using System.Xml.Linq;
namespace Converter.Data
{
    /// <summary>
    /// Implements IToXElement through ToXElement and IDisposable through Dispose, which may run
    /// only once per instance.
    /// </summary>
    public class OrgMember:BasePropertyChanged, IToXElement, IDisposable
    {
        /// <summary>
        /// Shared by both static Parse overloads, SaveToFile and LoadFromFile. C# locks are
        /// re-entrant, so the nested Parse calls made while it is held on the same thread do not
        /// block.
        /// </summary>
        public static object __locker = new object();

        /// <summary>
        /// Возвращает идентификатор записи используемый для сравнения (Ф.И.О.)
        /// </summary>
        public string Key
        {
            // Normalises FullName by lower-casing, trimming and collapsing runs of spaces, so "
            // Foo   Bar " becomes "foo bar". EqualsString applies the same steps, so records whose
            // FullName compares equal there share one Key. OrgMemberComparer hashes this value.
            get
            {
                if (FullName == null) return null;
                return removeSpaces(FullName.ToLower().Trim());
            }
        }

        /// <summary>
        /// Выделяет текущую запись из всех записей
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// Выделяет текущую запись из всех записей
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Разворачивает текущую запись в tree
        /// </summary>
        private bool _isExpanded;

        /// <summary>
        /// Разворачивает текущую запись в tree
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Указывает, что текущая запись является подчиненной для управляющей записи
        /// </summary>
        private bool _isLatest = false;

        /// <summary>
        /// Указывает, что текущая запись является подчиненной для управляющей записи
        /// </summary>
        public bool IsLatest
        {
            get { return _isLatest; }
            set
            {
                _isLatest = value;
                RaisePropertyChanged("IsLatest");
            }
        }

        /// <summary>
        /// Фамилия Имя отчество
        /// </summary>
        private string _fullName;

        /// <summary>
        /// Фамилия Имя отчество
        /// </summary>
        public string FullName
        {
            get { return _fullName; }
            set
            {
                _fullName = value;
                RaisePropertyChanged("FullName");
            }

        }

        /// <summary>
        /// Должность
        /// </summary>
        private string _post;

        /// <summary>
        /// Должность
        /// </summary>
        public string Post
        {
            get { return _post; }
            set
            {
                _post = value;
                RaisePropertyChanged("Post");
            }
        }

        /// <summary>
        /// Звание
        /// </summary>
        private string _rank;

        /// <summary>
        /// Звание
        /// </summary>
        public string Rank
        {
            get { return _rank; }
            set
            {
                _rank = value;
                RaisePropertyChanged("Rank");
            }
        }
        /// <summary>
        /// Дата назначения
        /// </summary>
        private DateTime? _startedAt;
        /// <summary>
        /// Дата назначения
        /// </summary>
        public DateTime? StartedAt
        {
            get { return _startedAt; }
            set
            {
                _startedAt = value;
                // StartedAtView is derived from StartedAt, so both names are announced together.
                RaisePropertyChanged("StartedAt", "StartedAtView");
            }
        }

        /// <summary>
        /// Возвращает дату назначения
        /// </summary>
        public DateTime StartedAtView
        {
            // Maps a missing start date to DateTime.MinValue so it can serve as a non-nullable
            // sort key. Undated records therefore sort first in a parent's ascending ChildrenView.
            get { return StartedAt.HasValue == false ? DateTime.MinValue : StartedAt.Value; }
        }

        /// <summary>
        /// Телефон
        /// </summary>
        private ObservableCollection<Phone> _phoneCollection;
        /// <summary>
        /// Телефон
        /// </summary>
        public ObservableCollection<Phone> PhoneCollection
        {
            get { return _phoneCollection; }
            set
            {
                // The handler is detached only when the property is being set to null. Merge and
                // Dispose reach this path after emptying the collection.
                if (value == null && PhoneCollection != null) PhoneCollection.CollectionChanged -= PhoneCollection_CollectionChanged;
                    
                _phoneCollection = value;
                // Phones and PhonesEmailsSplitter are computed from the collection, so they are
                // announced along with it.
                RaisePropertyChanged("PhoneCollection", "Phones", "PhonesEmailsSplitter");

                // After this, every add, remove or reset on the new collection re-announces the
                // derived strings through PhoneCollection_CollectionChanged.
                if (PhoneCollection != null) PhoneCollection.CollectionChanged += PhoneCollection_CollectionChanged;
            }
        }

        /// <summary>
        /// Обработчик добавления / удаления телефона
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PhoneCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any change to the phone list can alter both the joined Phones text and whether a
            // separator is needed, so both are re-announced.
            RaisePropertyChanged("Phones", "PhonesEmailsSplitter");
        }

        /// <summary>
        /// E-mail
        /// </summary>
        private ObservableCollection<Email> _emailCollection;
        /// <summary>
        /// E-mail
        /// </summary>
        public ObservableCollection<Email> EmailCollection
        {
            get { return _emailCollection; }
            set
            {
                // Mirrors the PhoneCollection setter: it detaches only on null, announces the
                // derived Emails and PhonesEmailsSplitter, then attaches to the new collection.
                if (EmailCollection != null && value == null) EmailCollection.CollectionChanged -= EmailCollection_CollectionChanged;
                 
                _emailCollection = value;
                RaisePropertyChanged("EmailCollection", "Emails", "PhonesEmailsSplitter");
                                
                if (EmailCollection != null) EmailCollection.CollectionChanged += EmailCollection_CollectionChanged;
            }
        }

        /// <summary>
        /// Обработчик добавления / удаления email
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void EmailCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("Emails", "PhonesEmailsSplitter");
        }

        /// <summary>
        /// Подчиненные записи
        /// </summary>
        private ObservableCollection<OrgMember> _children;
        /// <summary>
        /// Подчиненные записи
        /// </summary>
        public ObservableCollection<OrgMember> Children
        {
            get { return _children; }
            set
            {
                _children = value;
                RaisePropertyChanged("Children");
                                 
                // Setting Children to null leaves the previous ChildrenView in place.
                if (Children != null)
                {
                    // GetDefaultView returns the view that WPF bindings use for this collection.
                    // The cast expects a ListCollectionView, which is the kind WPF creates for an
                    // ObservableCollection.
                    ChildrenView = (System.Windows.Data.ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(Children);
                    // Sorting on StartedAtView instead of StartedAt keeps null dates out of the
                    // sort key.
                    ChildrenView.SortDescriptions.Add(new System.ComponentModel.SortDescription("StartedAtView", System.ComponentModel.ListSortDirection.Ascending));

                }
            }
        }

        /// <summary>
        /// Представление подчиенных записей
        /// </summary>
        private System.Windows.Data.ListCollectionView _childrenView;
        /// <summary>
        /// Представление подчиенных записей
        /// </summary>
        public System.Windows.Data.ListCollectionView ChildrenView
        {
            get { return _childrenView; }
            set
            {
                _childrenView = value;
                RaisePropertyChanged("ChildrenView");
            }
        }

        /// <summary>
        /// Телефоны, записанные в строку
        /// </summary>
        public string Phones
        {
            get
            {
                // Returns an empty string for a missing or empty collection. This also keeps the
                // Substring below from running on an empty string.
                if (PhoneCollection == null || PhoneCollection.Count == 0) return "";
                string phonesPack = "";
                foreach (var phone in PhoneCollection)
                {
                    // Each phone is prefixed with ';' and followed by its DataType in parentheses,
                    // leaving empty parentheses when there is none. For example, phones 123 (work)
                    // and 456 (no type) build ";123(work);456()".
                    phonesPack = string.Format("{0};{1}({2})", phonesPack, phone.Value, string.IsNullOrEmpty(phone.DataType) ? "" : phone.DataType);
                }
                // Drops the leading ';' added by the first iteration, giving "123(work);456()".
                phonesPack = phonesPack.Substring(1, phonesPack.Length - 1);
                // Removes the empty type markers, giving "123(work);456".
                phonesPack = phonesPack.Replace("()", "");
                return phonesPack;
            }
        }

        /// <summary>
        /// E-mails, записанные в строку
        /// </summary>
        public string Emails
        {                                   
            get
            {
                // Builds the same format as Phones from EmailCollection: values joined by ';',
                // each followed by its non-empty DataType in parentheses.
                if (EmailCollection == null || EmailCollection.Count == 0) return "";
                string emailPack = "";
                foreach (var email in EmailCollection)
                {
                    emailPack = string.Format("{0};{1}({2})", emailPack, email.Value, string.IsNullOrEmpty(email.DataType) ? "" : email.DataType);
                }
                emailPack = emailPack.Substring(1, emailPack.Length - 1);
                emailPack = emailPack.Replace("()", "");
                return emailPack;
            }
        }

        /// <summary>
        /// Разделитель
        /// </summary>
        public string PhonesEmailsSplitter
        {
            get
            {
                // The result is "; " only when both Phones and Emails are non-empty. The three
                // other combinations give an empty string.
                if (string.IsNullOrEmpty(Phones) && string.IsNullOrEmpty(Emails)) return "";
                if (!string.IsNullOrEmpty(Phones) && string.IsNullOrEmpty(Emails)) return "";
                if (string.IsNullOrEmpty(Phones) && !string.IsNullOrEmpty(Emails)) return "";
                if (!string.IsNullOrEmpty(Phones) && !string.IsNullOrEmpty(Emails)) return "; ";
                return "";
            }
        }

        /// <summary>
        /// Признак удалённой записи
        /// </summary>
        private bool _isDisposed = false;

        /// <summary>
        /// Конструктор
        /// </summary>
        public OrgMember()
        {
            // Both contact collections start empty, not null, and are assigned through the setters
            // so their change handlers are attached. Parse and Clone add items to these instances
            // directly.
            PhoneCollection = new ObservableCollection<Phone>();
            EmailCollection = new ObservableCollection<Email>();            
        }

        /// <summary>
        /// Убирает двойные пробелы
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        private string removeSpaces(string v)
        {
            // Collapses repeated spaces by replacing pairs until none remain: three spaces become
            // two after one pass and one after the next. Only the space character is affected, not
            // tabs, and the argument must not be null.
            string replaceString = v.Clone() as string;
            while (replaceString.Contains("  ")) replaceString = replaceString.Replace("  ", " ");
            return replaceString;
        }
                
        /// <summary>
        /// Осуществляет сравнение записей orgMembers по основным свойствам (ФИО, Должность, Звание)
        /// </summary>
        /// <param name="orgMember"></param>
        /// <returns></returns>
        public bool MainPropertyEquals(OrgMember orgMember)
        {
            // FullName, Post and Rank each go through EqualsString, so case, outer whitespace and
            // repeated inner spaces are ignored. StartedAt and the contact lists take no part in
            // this check.
            if (orgMember == null) return false;
            return EqualsString(this.FullName, orgMember.FullName)
                && EqualsString(this.Post, orgMember.Post)
                && EqualsString(this.Rank, orgMember.Rank);
        }

        /// <summary>
        /// Осуществляет сравнение записей orgMembers по списку телефонов (колличество телефонов, номера телефонов)
        /// </summary>
        /// <param name="orgMember"></param>
        /// <returns></returns>
        public bool PhonesEquals(OrgMember orgMember)
        {
            PhoneComparer phoneComparer = new PhoneComparer();
            // Two null collections count as equal and exactly one null as different. The orgMember
            // argument is dereferenced, so it must not be null.
            if (this.PhoneCollection == null && orgMember.PhoneCollection == null) return true;
            if (this.PhoneCollection != null && orgMember.PhoneCollection == null) return false;
            if (this.PhoneCollection == null && orgMember.PhoneCollection != null) return false;
            // deletedRange holds phones found only in orgMember and newRange phones found only in
            // this record, both matched by PhoneComparer. Except returns distinct items, so
            // repeated phones do not change the outcome.
            var deletedRange = orgMember.PhoneCollection.Except(this.PhoneCollection, phoneComparer).ToList();
            var newRange = PhoneCollection.Except(orgMember.PhoneCollection, phoneComparer).ToList();
            // Phones present on both sides under the same Key but differing by Equals are
            // collected here. The lists count as equal only when all three ranges are empty.
            var updatedRange = (from oldItem in PhoneCollection
                                join newItem in orgMember.PhoneCollection
                                on oldItem.Key equals newItem.Key
                                where !oldItem.Equals(newItem)
                                select newItem).ToList();

            return   
                !deletedRange.Any() &&
                !newRange.Any() &&
                !updatedRange.Any();
        }

        /// <summary>
        /// Осуществляет сравнение записей orgMembers по списку e-mail
        /// </summary>
        /// <param name="orgMember"></param>
        /// <returns></returns>
        public bool EmailsEquals(OrgMember orgMember)
        {
            // Applies the same three-range test as PhonesEquals to EmailCollection. It uses
            // EmailComparer for the set differences and Key plus Equals for changed entries.
            EmailComparer emailComparer = new EmailComparer();
            if (this.EmailCollection == null && orgMember.EmailCollection == null) return true;
            if (this.EmailCollection != null && orgMember.EmailCollection == null) return false;
            if (this.EmailCollection == null && orgMember.EmailCollection != null) return false;
            var deletedRange = orgMember.EmailCollection.Except(this.EmailCollection, emailComparer).ToList();
            var newRange = EmailCollection.Except(orgMember.EmailCollection, emailComparer).ToList();
            var updatedRange = (from oldItem in EmailCollection
                                join newItem in orgMember.EmailCollection
                                on oldItem.Key equals newItem.Key
                                where !oldItem.Equals(newItem)
                                select newItem).ToList();

            return
                !deletedRange.Any() &&
                !newRange.Any() &&
                !updatedRange.Any();
        }

        /// <summary>
        /// Осуществляет сравнение с orgMember по всем свойствам и подчиненным записям.
        /// Переход к рекурсии при сравнении подчиненных записей
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool EqualsEx(object obj)
        {
            OrgMember orgMember = obj as OrgMember;
            if (orgMember == null) return false;
            // Null and non-OrgMember arguments have already returned false. Children are compared
            // only when MainPropertyEquals, PhonesEquals and EmailsEquals all pass, so the
            // recursion stops at the first record whose own fields differ.
            bool result = this.MainPropertyEquals(orgMember)
                && this.PhonesEquals(orgMember)
                && this.EmailsEquals(orgMember);

            if (result == false) return result;

            // As with the contact lists, two null Children collections are equal and one null side
            // is a difference. An empty collection does not equal null.
            if (orgMember.Children == null && Children == null) return true;
            if (orgMember.Children != null && Children == null) return false;
            if (orgMember.Children == null && Children != null) return false;
            if (orgMember.Children != null && Children != null)
            {
                // OrgMemberComparer.Equals calls EqualsEx, so Except matches children by deep
                // equality. A child whose phones changed therefore lands in both deletedRange and
                // newRange, and the Key join also lists it in updatedRange. GetHashCode reads
                // Key.Length, so every child needs a non-null FullName here.
                OrgMemberComparer orgMemberComparer = new OrgMemberComparer();
                var deletedRange = orgMember.Children.Except(this.Children, orgMemberComparer).ToList(); 
                var newRange = Children.Except(orgMember.Children, orgMemberComparer).ToList();
                // The join pairs children by normalised Key and recurses through EqualsEx for each
                // pair, so the comparison descends the whole tree.
                var updatedRange = (from oldItem in Children
                                    join newItem in orgMember.Children
                                    on oldItem.Key equals newItem.Key
                                    where !oldItem.EqualsEx(newItem)
                                    select newItem).ToList();

                return
                    !deletedRange.Any() &&
                    !newRange.Any() &&
                    !updatedRange.Any();
            }
            return false;
        }

        /// <summary>
        /// Сравнивает val1 и val2 с удалением лишних символов
        /// </summary>
        /// <param name="val1"></param>
        /// <param name="val2"></param>
        /// <returns></returns>
        private bool EqualsString(string val1, string val2)
        {
            if (val1 == null && val2 == null) return true;
            if (val1 != null && val2 == null) return false;
            if (val1 == null && val2 != null) return false;
            // Both sides are lower-cased, trimmed and space-collapsed before comparing, so " Head
            // of Unit" equals "head of unit".
            if (val1 != null && val2 != null) return removeSpaces(val1.ToLower().Trim()) == removeSpaces(val2.ToLower().Trim());
            //STUB : на данный момент сюда попасть никогда не получиться
            return false;
        }

        /// <summary>
        /// Возвращает xml с зашитой записью
        /// </summary>
        /// <returns></returns>
        public XElement ToXElement()
        {
            // Null text fields are written as empty attributes, so after a round trip through
            // Parse they come back as empty strings rather than null.
            XElement curElement = new XElement("OrgMember");
            curElement.Add(new XAttribute("FullName", FullName ?? ""));
            curElement.Add(new XAttribute("Post", Post ?? ""));
            curElement.Add(new XAttribute("Rank", Rank ?? ""));
            // StartedAt is omitted when absent. Otherwise DateTime.ToString writes it in the
            // current culture, and Parse reads it back with DateTime.Parse, which also uses the
            // current culture.
            if (StartedAt != null) curElement.Add(new XAttribute("StartedAt", StartedAt.Value.ToString()));
            // Phones, Emails and Children elements are written only for non-null collections, and
            // an empty collection still produces an empty element. Parse creates Children only
            // when that element exists, so null and empty Children each round-trip as they were.
            if (PhoneCollection != null)
            {
                XElement phonesElements = new XElement("Phones");
                foreach (var item in PhoneCollection) phonesElements.Add(item.ToXElement());
                curElement.Add(phonesElements);
            }
            if (EmailCollection != null)
            {
                XElement emailElements = new XElement("Emails");
                foreach (var item in EmailCollection) emailElements.Add(item.ToXElement());
                curElement.Add(emailElements);
            }

            if (Children != null)
            {
                XElement childrenElements = new XElement("Children");
                foreach (var item in Children) childrenElements.Add(item.ToXElement());
                curElement.Add(childrenElements);
            }
            return curElement;
        }

        /// <summary>
        /// Клонирует текущую запись с дочерними записями
        /// </summary>
        /// <returns></returns>
        public OrgMember Clone()
        {
            // The copy starts with the empty phone and email collections from its constructor.
            // Contacts are added as the results of each item's Clone.
            var clonedOrgMember = new OrgMember
            {
                FullName = this.FullName,
                Post = this.Post,
                Rank = this.Rank,
                StartedAt = this.StartedAt,
            };
            // A null source collection leaves the clone with its empty constructor collection
            // instead of null.
            if (PhoneCollection != null) foreach (var item in PhoneCollection) clonedOrgMember.PhoneCollection.Add(item.Clone() as Phone);
            if (EmailCollection != null) foreach (var item in EmailCollection) clonedOrgMember.EmailCollection.Add(item.Clone() as Email);
            // Children are cloned recursively through this method, so the whole subtree is copied.
            // A null Children stays null in the clone.
            if (Children != null)
            {
                clonedOrgMember.Children = new ObservableCollection<OrgMember>();
                foreach (var item in Children) clonedOrgMember.Children.Add(item.Clone());
            }
            return clonedOrgMember;
        }
        /// <summary>
        /// Осуществляет слияние записей и их дочерних записей записи
        /// </summary>
        /// <param name="item"></param>
        public void Merge(OrgMember item)
        {
            // Scalar fields are assigned only when they differ, so unchanged values raise no
            // notifications. This comparison is exact and case-sensitive, unlike EqualsString.
            if (this.FullName != item.FullName) this.FullName = item.FullName;
            if (this.Post != item.Post) this.Post = item.Post;
            if (this.Rank != item.Rank) this.Rank = item.Rank;
            if (this.StartedAt != item.StartedAt) this.StartedAt = item.StartedAt;
            //фиксация телефонов
            if (this.PhoneCollection != null)
            {
                // Clear raises CollectionChanged while the handler is still attached, so bound
                // views see the list emptied before the setter detaches it. The replacement is
                // filled with clones of item's phones. A null source leaves this record's
                // collection null.
                this.PhoneCollection.Clear();
                this.PhoneCollection = null;
            }
            if (item.PhoneCollection != null)
            {
                this.PhoneCollection = new ObservableCollection<Phone>();
                foreach (var phone in item.PhoneCollection) this.PhoneCollection.Add(phone.Clone() as Phone);
            }
            //фиксация email
            if (this.EmailCollection != null)
            {
                this.EmailCollection.Clear();
                this.EmailCollection = null;
            }
            if (item.EmailCollection != null)
            {
                this.EmailCollection = new ObservableCollection<Email>();
                foreach (var email in item.EmailCollection) this.EmailCollection.Add(email.Clone() as Email);
            }
        }

        /// <summary>
        /// Выов exec рекурсивно относительно текущей записи и дочерних записей
        /// </summary>
        /// <param name="exec"></param>
        public void Make(Action<OrgMember> exec)
        {
            // Visits the record before its children, depth first, so exec runs on a parent before
            // any descendant. A null exec does nothing, and a null Children ends the walk at this
            // record.
            if (exec == null) return;
            exec(this);
            if (Children == null) return;
            foreach (var item in Children)
            {
                item.Make(exec);
            }
        }

        /// <summary>
        /// Парсит xml запись
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static OrgMember Parse(XElement e)
        {
            lock (__locker)
            {
                // Missing FullName, Post, Rank or StartedAt attributes leave the property null.
                // Phones and Emails go into the collections the constructor created, while
                // Children is created only when its element exists.
                var orgMember = new OrgMember();
                if (e.Attribute("FullName") != null) orgMember.FullName = e.Attribute("FullName").Value;
                if (e.Attribute("Post") != null) orgMember.Post = e.Attribute("Post").Value;
                if (e.Attribute("Rank") != null) orgMember.Rank = e.Attribute("Rank").Value;
                // The text must be parseable by DateTime.Parse under the current culture;
                // otherwise the parse of the whole tree throws.
                if (e.Attribute("StartedAt") != null) orgMember.StartedAt = DateTime.Parse(e.Attribute("StartedAt").Value);
                if (e.Element("Phones") != null)
                {
                    foreach (var item in e.Element("Phones").Elements())
                        orgMember.PhoneCollection.Add(Phone.Parse(item));
                }
                if (e.Element("Emails") != null)
                {
                    foreach (var item in e.Element("Emails").Elements())
                        orgMember.EmailCollection.Add(Email.Parse(item));
                }

                if (e.Element("Children") != null)
                {
                    orgMember.Children = new ObservableCollection<OrgMember>();
                    // The recursive call re-enters __locker on the same thread, which C# locks
                    // allow.
                    foreach (var item in e.Element("Children").Elements()) orgMember.Children.Add(Parse(item));
                }

                return orgMember;
            }
        }

        /// <summary>
        /// Парсит xml записи
        /// </summary>
        /// <param name="elements"></param>
        /// <returns></returns>
        public static IEnumerable<OrgMember> Parse(IEnumerable<XElement> elements)
        {
            lock (__locker)
            {
                // Builds a List inside the lock, so every element is parsed before the lock is
                // released rather than lazily by the caller.
                List<OrgMember> orgMembers = new List<OrgMember>();
                foreach (var item in elements) orgMembers.Add(OrgMember.Parse(item));
                return orgMembers;
            }
        }

        /// <summary>
        /// Сохраняет записи в файл
        /// </summary>
        /// <param name="orgMembers"></param>
        /// <param name="fileName"></param>
        public static void SaveToFile(IEnumerable<OrgMember> orgMembers, string fileName)
        {
            lock (__locker)
            {
                // A previous save marks the file read-only, and File.Delete fails on read-only
                // files, so the attribute is reset first.
                if (System.IO.File.Exists(fileName))
                {
                    System.IO.File.SetAttributes(fileName, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(fileName);
                }
                XElement root = new XElement("OrgMembers");
                foreach (var item in orgMembers) root.Add(item.ToXElement());
                Utils.WriteFile(fileName, root.ToString());
                // The next SaveToFile clears this attribute before deleting, so repeated saves to
                // the same path keep working.
                System.IO.File.SetAttributes(fileName, System.IO.FileAttributes.ReadOnly);
            }
        }

        /// <summary>
        /// Загружает записи из файла
        /// </summary>
        /// <param name="fileName"></param>
        public static IEnumerable<OrgMember> LoadFromFile(string fileName)
        {
            lock (__locker)
            {
                if (!System.IO.File.Exists(fileName)) throw new System.IO.FileNotFoundException(string.Format("File \"{0}\" not found", fileName));
                var s = Utils.ReadFile(fileName);
                XElement rootElement = XElement.Parse(s);
                // Only direct OrgMember children of the root are read, and the root element's name
                // is not checked.
                IEnumerable<OrgMember> members = OrgMember.Parse(rootElement.Elements("OrgMember"));
                return members;
            }
        }

        /// <summary>
        /// Освобождает ресурсы
        /// </summary>
        public void Dispose()
        {
            // A second call throws InvalidOperationException. Each contact list is cleared while
            // its handler is attached, then set to null, which detaches the handler. Children are
            // disposed recursively, but the Children collection itself is kept.
            if (_isDisposed) throw new InvalidOperationException("Alredy disposed");
            if (this.PhoneCollection != null)
            {
                this.PhoneCollection.Clear();
                this.PhoneCollection = null;
            }
            if (this.EmailCollection != null)
            {
                this.EmailCollection.Clear();
                this.EmailCollection = null;
            }
            if (this.Children != null)
            {
                foreach (var item in this.Children)
                {
                    item.Dispose();
                }
            }
            _isDisposed = true;
        }
    }
}
