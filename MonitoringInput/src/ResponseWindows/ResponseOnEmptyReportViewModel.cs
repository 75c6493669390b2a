/*
 * Backs a window in which the current user records a request for permission to submit an empty
 * report, received by phone from a subordinate organization, together with the user's answer:
 * accept with a generated code, or reject. The constructor loads templates from the .mrpt files in
 * the template folder. Picking a template reloads its intervals, and picking a member refills the
 * sub-unit list from the organization tree. Each create command stores a request (member to
 * current user) and then a response (current user to member) in Storage, saving after each. It
 * warns when a matching response was already stored.
 */
using Converter;
using Converter.Data;
using Converter.ExcelConvert;
using LocalStorage;
using MonitoringInput.Distribute;
using MonitoringInput.Dialogs;
using MonitoringInput.ExternalData;
using MonitoringInput.Incoming;
using Shared.Base;
using Shared.Command;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Xml.Linq;

namespace MonitoringInput.ResponseWindows
{
  public class ResponseOnEmptyReportViewModel : BasePropertyChanged
  {
    #region Основные свойства

    /// <summary>
    /// Parent window for the dialogs and message boxes; CloseCommand closes it.
    /// </summary>
    private ResponseOnEmptyReportWindow _owner;

    private ObservableCollection<Template> _templates;
    public ObservableCollection<Template> Templates { get { return _templates; } set { _templates = value; RaisePropertyChanged("Templates"); } }

    private Template _selectedTemplate;
    /// <summary>
    /// The setter reloads Intervals through findIntervals; assigning null leaves the current
    /// intervals in place.
    /// </summary>
    public Template SelectedTemplate
    {
      get { return _selectedTemplate; }
      set
      {
        _selectedTemplate = value;
        RaisePropertyChanged("SelectedTemplate");
        CreateAcceptCommand.RaiseCanExecuteChanged();
        CreateRejectCommand.RaiseCanExecuteChanged();
        if (SelectedTemplate != null)
          findIntervals(SelectedTemplate);
      }
    }

    private ObservableCollection<Member> _members;
    public ObservableCollection<Member> Members
    {
      get { return _members; }
      set { _members = value; RaisePropertyChanged("Members"); }
    }

    public ListCollectionView _membersView;

    /// <summary>
    /// Default view over Members sorted by Name, set up in the constructor.
    /// </summary>
    public ListCollectionView MembersView
    {
      get { return _membersView; }
      set { _membersView = value; RaisePropertyChanged("MembersView"); }
    }

    private Member _selectedMember;
    /// <summary>
    /// Changing the member rebuilds SubMembers, so this setter throws InvalidOperationException
    /// when the code is not found exactly once in the organization tree.
    /// </summary>
    public Member SelectedMember
    {
      get { return _selectedMember; }
      set
      {
        _selectedMember = value;
        RaisePropertyChanged("SelectedMember");
        CreateAcceptCommand.RaiseCanExecuteChanged();
        CreateRejectCommand.RaiseCanExecuteChanged();
        fillSubMemberCollection();
      }
    }

    private ObservableCollection<Member> _subMembers;
    public ObservableCollection<Member> SubMembers
    {
      get { return _subMembers; }
      set { _subMembers = value; RaisePropertyChanged("SubMembers"); }
    }

    private ListCollectionView _subMembersView;

    public ListCollectionView SubMembersView
    {
      get { return _subMembersView; }
      set { _subMembersView = value; RaisePropertyChanged("SubMembersView"); }
    }

    private Member _selectedSubMember;
    public Member SelectedSubMember
    {
      get { return _selectedSubMember; }
      set
      {
        _selectedSubMember = value;
        RaisePropertyChanged("SelectedSubMember");
        // Both the accept and the reject checks read the sub-unit, so both are re-evaluated.
        CreateAcceptCommand.RaiseCanExecuteChanged();
        CreateRejectCommand.RaiseCanExecuteChanged();
      }
    }

    private int _year;
    /// <summary>
    /// Only accept checks the range: 2001 to 2099 enables it, while 2000 or 2100 disables it.
    /// </summary>
    public int Year
    {
      get { return _year; }
      set
      {
        _year = value;
        RaisePropertyChanged("Year");
        CreateAcceptCommand.RaiseCanExecuteChanged();
        CreateRejectCommand.RaiseCanExecuteChanged();
      }
    }

    private ObservableCollection<Interval> _intervals;
    public ObservableCollection<Interval> Intervals
    {
      get { return _intervals; }
      set { _intervals = value; RaisePropertyChanged("Intervals"); }
    }

    private Interval _selectedInterval;
    public Interval SelectedInterval
    {
      get { return _selectedInterval; }
      set
      {
        _selectedInterval = value;
        RaisePropertyChanged("SelectedInterval");
        CreateAcceptCommand.RaiseCanExecuteChanged();
        CreateRejectCommand.RaiseCanExecuteChanged();
      }
    }

    /// <summary>
    /// Holds the checksum generated on accept; reject clears it before the response is built, and
    /// the response copies it.
    /// </summary>
    private string _kod;
    public string Kod
    {
      get { return _kod; }
      set
      {
        _kod = value;
        RaisePropertyChanged("Kod");
      }
    }

    private string _description;
    public string Description
    {
      get { return _description; }
      set { _description = value; RaisePropertyChanged("Description"); }
    }

    #endregion Основные свойства

    #region Комманды

    public DelegateCommand CreateAcceptCommand { get; set; }
    /// <summary>
    /// The request is saved before the response is built because getResponse links to request.Id.
    /// Kod must also be generated before getResponse, which copies it into the response.
    /// </summary>
    private void onCreateAcceptCommand(object data)
    {
      var request = registerRequest();
      Storage.Instance.PermissionOnEmptyRequests.Receive.Add(request);
      Storage.Instance.Save();

      // The code is derived from member, user, template code and revision, sub-unit, phone
      // transport, year, interval and the flag true.
      Kod = Converter.Utils.GenerateCheckSumForEmptyReport(SelectedMember.Code, CurrentUser.Instance.Code, SelectedTemplate.Code, SelectedTemplate.Revision, SelectedSubMember.Code, TransportEnum.ByPhone, Year, SelectedInterval, true);
      var response = getResponse(request);
      // The search runs before the new response is added, so it sees only earlier ones;
      // LastOrDefault takes the most recent match, whose CreationDate appears in the warning. The
      // new response is stored even when a match exists.
      var lastIndex = Storage.Instance.PermissionOnEmptyResponses.Send.LastOrDefault(a => a.CodeTemplate == SelectedTemplate.Code && a.RevisionTemplate == SelectedTemplate.Revision && a.CodeFrom == CurrentUser.Instance.Code && a.CodeTo == SelectedMember.Code
        && a.MemberCode == SelectedSubMember.Code && a.Interval.Equals(SelectedInterval) && a.Year == Year && a.Kod == Kod);
      Storage.Instance.PermissionOnEmptyResponses.Send.Add(response);
      Storage.Instance.Save();

      if (lastIndex == null)
        MessageBoxWindow.Show(_owner, string.Format("Сформированный код {0} зарегистрирован в системе", Kod), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);
      else
        MessageBoxWindow.Show(_owner, string.Format("Сформированный код {0} уже зарегистрирован в системе {1}", Kod, lastIndex.CreationDate), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    private bool canCreateAcceptCommand(object data)
    {
      return SelectedTemplate != null && Year > 2000 && Year < 2100 && SelectedInterval != null && SelectedMember != null && SelectedSubMember != null;
    }

    public DelegateCommand CreateRejectCommand { get; set; }
    private void onCreateRejectCommand(object data)
    {
      // Cleared first so both the stored response and the duplicate search below use the cleared
      // code.
      Kod = "";
      var request = registerRequest();
      Storage.Instance.PermissionOnEmptyRequests.Receive.Add(request);
      Storage.Instance.Save();

      var response = getResponse(request);
      var lastIndex = Storage.Instance.PermissionOnEmptyResponses.Send.LastOrDefault(a => a.CodeTemplate == SelectedTemplate.Code && a.RevisionTemplate == SelectedTemplate.Revision && a.CodeFrom == CurrentUser.Instance.Code && a.CodeTo == SelectedMember.Code
        && a.Interval.Equals(SelectedInterval) && a.MemberCode == SelectedSubMember.Code && a.Year == Year && a.Kod == Kod);
      Storage.Instance.PermissionOnEmptyResponses.Send.Add(response);
      Storage.Instance.Save();

      if (lastIndex == null)
        MessageBoxWindow.Show(_owner, string.Format("Сформированный отказ зарегистрирован в системе"), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);
      else
        MessageBoxWindow.Show(_owner, string.Format("Сформированный отказ уже зарегистрирован в системе {1}", Kod, lastIndex.CreationDate), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    private bool canCreateRejectCommand(object data)
    {
      // Unlike accept, there is no Year range check here.
      return SelectedTemplate != null && SelectedInterval != null && SelectedMember != null && SelectedSubMember != null;
    }

    public DelegateCommand CloseCommand { get; set; }
    private void onCloseCommand(object data)
    {
      _owner.Close();
    }

    private bool canCloseCommand(object data)
    {
      return true;
    }

    public DelegateCommand FindMemberCommand { get; set; }
    /// <summary>
    /// The dialog works on Members, and its choice is mapped back by Key. SingleOrDefault gives
    /// null when no key matches and throws when two members share a key. Cancel leaves the
    /// selection unchanged.
    /// </summary>
    private void onFindMemberCommand(object data)
    {
      var window = new SelectMemberWindow();
      var viewmodel = new SelectMemberViewModel(window, Members);
      window.ViewModel = viewmodel;
      window.Owner = _owner;
      window.ShowDialog();

      if (viewmodel.Result == MessageBoxResult.Cancel)
        return;

      if (viewmodel.SelectedMember != null)
        SelectedMember = Members.SingleOrDefault(a => a.Key == viewmodel.SelectedMember.Key);
    }

    private bool canFindMemberCommand(object data)
    {
      return true;
    }

    public DelegateCommand FindEmptyReportMemberCommand { get; set; }
    /// <summary>
    /// Same flow as member lookup, but over SubMembers, the current member's sub-units, and it sets
    /// SelectedSubMember.
    /// </summary>
    private void onFindEmptyReportMemberCommand(object data)
    {
      var window = new SelectMemberWindow();
      var viewmodel = new SelectMemberViewModel(window, SubMembers);
      window.ViewModel = viewmodel;
      window.Owner = _owner;
      window.ShowDialog();

      if (viewmodel.Result == MessageBoxResult.Cancel)
        return;

      if (viewmodel.SelectedMember != null)
        SelectedSubMember = SubMembers.SingleOrDefault(a => a.Key == viewmodel.SelectedMember.Key);
    }

    private bool canFindEmptyReportMemberCommand(object data)
    {
      return true;
    }
    #endregion Комманды

    /// <summary>
    /// The commands must exist before SelectedTemplate is assigned, because its setter calls
    /// RaiseCanExecuteChanged on them. The constructor never sets SelectedMember, so _treeItems is
    /// not needed until after it has loaded.
    /// </summary>
    public ResponseOnEmptyReportViewModel(ResponseOnEmptyReportWindow owner)
    {
      _owner = owner;
      this.Templates = new ObservableCollection<Template>();
      this.Members = new ObservableCollection<Member>();
      SubMembers = new ObservableCollection<Member>();
      SubMembersView = (ListCollectionView)CollectionViewSource.GetDefaultView(SubMembers);
      SubMembersView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
      Intervals = new ObservableCollection<Interval>();
      MembersView = (ListCollectionView)CollectionViewSource.GetDefaultView(Members);
      MembersView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

      CreateAcceptCommand = new DelegateCommand(onCreateAcceptCommand, canCreateAcceptCommand);
      CreateRejectCommand = new DelegateCommand(onCreateRejectCommand, canCreateRejectCommand);
      CloseCommand = new DelegateCommand(onCloseCommand, canCloseCommand);
      FindMemberCommand = new DelegateCommand(onFindMemberCommand, canFindMemberCommand);
      FindEmptyReportMemberCommand = new DelegateCommand(onFindEmptyReportMemberCommand, canFindEmptyReportMemberCommand);

      // Searches the whole tree under the folder. The extension test is an exact string
      // comparison, so ".MRPT" is skipped.
      string[] files = Directory.GetFiles(ConfigHelper.TemplateFolder, "*", SearchOption.AllDirectories);

      foreach (string file in files.Where(a => Path.GetExtension(a) == ".mrpt"))
        Templates.Add(Template.ParseFromFile(file));

      foreach (var member in CurrentUser.Instance.ChildrenListWithUnderTransit)
        Members.Add(member.Clone(false));

      // Selects the last template in file-listing order, which loads its intervals; with no
      // templates this assigns null and nothing loads.
      if (Templates != null)
        SelectedTemplate = Templates.LastOrDefault();

      _treeItems = Member.LoadCollection();
    }

    /// <summary>
    /// Whole organization tree, searched by fillSubMemberCollection to find sub-units.
    /// </summary>
    private ObservableCollection<MonitoringInput.Distribute.Member> _treeItems;

    /// <summary>
    /// Rereads every .mrpt file instead of using the Template object, and matches files by the GUID
    /// attribute of the Models element against t.Id. Files without Models are skipped. Intervals
    /// from every matching file are appended, and one is auto-selected only when exactly one has
    /// been collected.
    /// </summary>
    private void findIntervals(Template t)
    {
      Intervals.Clear();
      string[] files = Directory.GetFiles(ConfigHelper.TemplateFolder, "*", SearchOption.AllDirectories);

      foreach (string file in files.Where(a => Path.GetExtension(a) == ".mrpt"))
      {
        var xml = XElement.Parse(Converter.Utils.ReadFile(file));
        var x = xml.Element(XName.Get("Models"));

        if (x == null)
          continue;

        // A missing GUID attribute, or a value that is not a GUID, makes this line throw.
        if (t.Id != new Guid(x.Attribute(XName.Get("GUID")).Value))
          continue;

        var period = xml.Element(XName.Get("Period"));
        if (period != null)
        {
          var intervals = period.Element(XName.Get("Intervals"));
          foreach (var intervalEl in intervals.Elements(XName.Get("Interval")))
          {
            var i = Interval.Parse(intervalEl);
            Intervals.Add(i);
          }

          if (Intervals.Count == 1)
            SelectedInterval = Intervals[0];
        }
      }
    }

    /// <summary>
    /// Builds the answer from the current user to SelectedMember, linked to the request by
    /// IdPermissionOnEmptyRequest. It copies Description and Kod as they are at call time and
    /// clones the interval. It also throws if SelectedMember.Id is not a GUID string.
    /// </summary>
    private PermissionOnEmptyResponse getResponse(PermissionOnEmptyRequest request)
    {
      var item = new PermissionOnEmptyResponse
      {
        Author = String.Format("{0}({1})", CurrentUser.Instance.OrganizationName, CurrentUser.Instance.ResponsibleFullName),
        CreationDate = DateTime.Now,
        Description = this.Description,
        Id = Guid.NewGuid(),
        IdPermissionOnEmptyRequest = request.Id,
        IdFrom = CurrentUser.Instance.IdOrganization,
        IdTo = new Guid(SelectedMember.Id),
        Interval = SelectedInterval.Clone(),
        NameFrom = CurrentUser.Instance.OrganizationName,
        CodeFrom = CurrentUser.Instance.Code,
        NameTo = SelectedMember.Name,
        CodeTo = SelectedMember.Code,
        Transport = TransportEnum.ByPhone,
        CodeTemplate = SelectedTemplate.Code,
        RevisionTemplate = SelectedTemplate.Revision,
        Year = Year,
        MemberCode = SelectedSubMember.Code,
        MemberName = SelectedSubMember.Name,
        Kod = Kod,
      };

      return item;
    }

    /// <summary>
    /// The direction is the reverse of the response: sender is SelectedMember, receiver is the
    /// current user. It has a fixed phone description and a new Id that getResponse references.
    /// </summary>
    private PermissionOnEmptyRequest registerRequest()
    {
      var request = new PermissionOnEmptyRequest
      {
        Author = SelectedMember.Name,
        CodeFrom = SelectedMember.Code,
        CodeTemplate = SelectedTemplate.Code,
        RevisionTemplate = SelectedTemplate.Revision,
        CodeTo = CurrentUser.Instance.Code,
        CreationDate = DateTime.Now,
        Description = "Устный текст по телефону",
        Id = Guid.NewGuid(),
        IdFrom = new Guid(SelectedMember.Id),
        IdTo = CurrentUser.Instance.IdOrganization,
        Interval = SelectedInterval.Clone(),
        NameFrom = SelectedMember.Name,
        NameTo = CurrentUser.Instance.OrganizationName,
        Transport = TransportEnum.ByPhone,
        Year = Year,
        MemberCode = SelectedSubMember.Code,
        MemberName = SelectedSubMember.Name,
      };

      return request;
    }

    /// <summary>
    /// Clears first, so a null member leaves the list empty. It looks up SelectedMember.Code among
    /// non-removed tree nodes and requires exactly one match; zero or two matches throw with the
    /// code and count. It then adds that node's children from Member.GetNotTransitChildren.
    /// </summary>
    private void fillSubMemberCollection()
    {
      SubMembers.Clear();
      if (SelectedMember == null)
        return;

      var tmpMembers = Member.Find(_treeItems, a => !a.IsRemoved && a.Code == SelectedMember.Code).ToList();
      if (tmpMembers.Count != 1)
        throw new InvalidOperationException(string.Format("В дереве организаций с шифром {0} найдено организаций {1}", SelectedMember.Code, tmpMembers.Count));

      var tmpMember = tmpMembers[0];
      var results = Member.GetNotTransitChildren(tmpMember);
      foreach (var member in results)
        SubMembers.Add(member);
    }
  }
}
