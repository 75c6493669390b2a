/*
 * Loads a report template through the base class and writes it back as Name$Revision.mrpt.
 * SaveToXml checks that name and revision are filled, compares them with the caller's old values
 * to detect a rename, asks before replacing an existing file only in that case, and gives a
 * renamed template a new GUID. It then fills a fixed XML skeleton from the properties, saves it
 * and records a checksum. The user is told about each outcome by a message box, and the returned
 * MessageBoxResult is Cancel or No when nothing was written and Yes after a save.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml;
using Converter;
using Wintellect.PowerCollections;

namespace ReportData
{
  public class ModelObj : BaseReportObj
  {
    /// <summary>
    /// Static, so shared by every instance; used whenever SaveToXml gets an empty directory.
    /// </summary>
    public static string Config_SaveDirModel;

    public ModelObj(string _file_name)
    {
      // Any exception from LoadFromFile, such as a root not named Root, propagates out of the
      // constructor.
      LoadFromFile(_file_name);
    }

    public MessageBoxResult SaveToXml(string _old_Name, string _old_Revision, string _file_Dir = "")
    {
      ClearFocus();
      // Models_Name and Models_Revision must be non-null here because Trim is called on them;
      // blank values stop the save with Cancel.
      if (Models_Name.Trim() == "")
      {
        MessageBox.Show("Не указано название отчета!\nСохранение не возможно", "Ошибка сохранения", MessageBoxButton.OK, MessageBoxImage.Error);
        return MessageBoxResult.Cancel;
      }
      if (Models_Revision.Trim() == "")
      {
        MessageBox.Show("Не указана версия отчета!\nСохранение не возможно", "Ошибка сохранения", MessageBoxButton.OK, MessageBoxImage.Error);
        return MessageBoxResult.Cancel;
      }
      // For example, name "Report" and revision "2" give "Report$2.mrpt".
      string name = string.Format("{0}${1}{2}", Models_Name, Models_Revision, ".mrpt");
      bool isRenamed = false;
      // The both-changed case is tested first so it gets its own message; every branch sets
      // isRenamed.
      if (_old_Name != Models_Name && _old_Revision != Models_Revision)
      {
        MessageBox.Show(string.Format("Вы изменили название и версию шаблона!\nДанный шаблон будет сохранен со следующим именем: {0}", name),
          "Сохранение шаблона", MessageBoxButton.OK, MessageBoxImage.Information);
        isRenamed = true;
      }
      else if (_old_Name != Models_Name)
      {
        MessageBox.Show(string.Format("Вы изменили название шаблона!\nДанный шаблон будет сохранен со следующим именем: {0}", name),
          "Сохранение шаблона", MessageBoxButton.OK, MessageBoxImage.Information);
        isRenamed = true;
      }
      else if (_old_Revision != Models_Revision)
      {
        MessageBox.Show(string.Format("Вы изменили версию шаблона!\nДанный шаблон будет сохранен со следующим именем: {0}", name),
          "Сохранение шаблона", MessageBoxButton.OK, MessageBoxImage.Information);
        isRenamed = true;
      }
      // The non-short-circuit & still calls File.Exists without a rename, but only a rename leads
      // to the prompt, so a save under the unchanged name replaces the file silently; answering
      // Yes continues.
      if (File.Exists(Path.Combine(string.IsNullOrEmpty(_file_Dir) ? Config_SaveDirModel : _file_Dir, name)) & isRenamed)
      {
        var res = MessageBox.Show(string.Format("Уже существует шаблон с данным именем ({0}).\nВы хотите обновить данный шаблон?", name)
          , "Сохранение шаблона", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        if (res == MessageBoxResult.Cancel || res == MessageBoxResult.No)
          return res;
      }
      // A renamed copy gets a fresh GUID, so it no longer shares the id of the template it came
      // from.
      if (isRenamed)
        Models_GUID = Guid.NewGuid();
      XmlDocument doc = new XmlDocument();
      // The skeleton fixes the order of the sections in the output; the lookups below just fetch
      // those empty elements for filling.
      doc.LoadXml("<?xml version='1.0' encoding='utf-16'?><Root><Sources></Sources><SendingData></SendingData><Styles></Styles>" +
                  "<Properties></Properties><Period></Period><Models></Models></Root>");
      XmlNode node_worksheet = doc.DocumentElement.SelectSingleNode("Models");
      XmlNode node_sources = doc.DocumentElement.SelectSingleNode("Sources");
      XmlNode node_sender = doc.DocumentElement.SelectSingleNode("SendingData");
      XmlNode node_styles = doc.DocumentElement.SelectSingleNode("Styles");
      XmlNode node_properties = doc.DocumentElement.SelectSingleNode("Properties");
      XmlNode node_period = doc.DocumentElement.SelectSingleNode("Period");

      if (Sources != null && Sources.Count > 0)
        foreach (Source source in Sources)
        {
          XmlNode node_source = AddElement(doc, node_sources, "Source");
          if (source.Parts != null && source.Parts.Count > 0)
          {
            XmlNode node_rule = AddElement(doc, node_source, "FileNameCreationRule");
            XmlNode node_parts = AddElement(doc, node_rule, "Parts");
            foreach (Part part in source.Parts)
              AddPart(doc, node_parts, part);
          }
          if (source.SheetNames != null && source.SheetNames.Count > 0)
            foreach (Pair<string, Pair<Guid, string>> item in source.SheetNames)
            {
              var pair = item;
              XmlNode node_sheet = AddElement(doc, node_source, "SheetName");
              if (pair.First != null) AddText(doc, node_sheet, pair.First);
              // ID is always written, while the sheet text and Description are added only when
              // non-null.
              AddAttributes(doc, node_sheet, "ID", pair.Second.First.ToString());
              if (pair.Second.Second != null) AddAttributes(doc, node_sheet, "Description", pair.Second.Second);
            }
        }

      XmlNode node_sender_sender = AddElement(doc, node_sender, "Sender");
      if (SendingData_Sender_Name != null) AddAttributes(doc, node_sender_sender, "Name", SendingData_Sender_Name);
      // An unset Id is written as Guid.Empty, which GetBaseObj reads back as the same value.
      AddAttributes(doc, node_sender_sender, "Id", SendingData_Sender_Id.ToString());
      if (SendingData_Sender_Code != null) AddAttributes(doc, node_sender_sender, "Code", SendingData_Sender_Code);

      XmlNode node_receiver_sender = AddElement(doc, node_sender, "Receiver");
      if (SendingData_Receiver_Name != null) AddAttributes(doc, node_receiver_sender, "Name", SendingData_Receiver_Name);
      AddAttributes(doc, node_receiver_sender, "Id", SendingData_Receiver_Id.ToString());
      if (SendingData_Receiver_Code != null) AddAttributes(doc, node_receiver_sender, "Code", SendingData_Receiver_Code);

      if (Styles != null && Styles.Count > 0)
        foreach (Style_ style in Styles)
        {
          XmlNode node_style = AddElement(doc, node_styles, "Style");
          style.AddToXml(doc, node_style);
        }

      // Year is always emitted, left empty when Properties_Year is null or empty.
      XmlNode node_year = AddElement(doc, node_properties, "Year");
      if (!string.IsNullOrEmpty(Properties_Year)) AddText(doc, node_year, Properties_Year);
      if (CanEmptyValuesPrevPeriods.Count > 0)
      {
        XmlNode node_can = AddElement(doc, node_properties, "CanEmptyValuesPrevPeriods");
        foreach (Pair<string, Interval> pair in CanEmptyValuesPrevPeriods)
        {
          XmlNode node_period_year = AddElement(doc, node_can, "Period");
          XmlNode node = AddElement(doc, node_period_year, "Year");
          AddText(doc, node, pair.First);
          if (pair.Second != null)
          {
            XmlNode node_interval = AddElement(doc, node_period_year, "Interval");
            pair.Second.AddToXml(doc, node_interval);
          }
        }
      }
      // FileNameCreationRule and Parts are written even with no rule, so reloading yields an empty
      // list rather than null.
      XmlNode node_rule_properties = AddElement(doc, node_properties, "FileNameCreationRule");
      XmlNode node_parts_rule = AddElement(doc, node_rule_properties, "Parts");
      if (Properties_FileNameCreationRule != null)
        foreach (Part part in Properties_FileNameCreationRule)
          AddPart(doc, node_parts_rule, part);
      XmlNode node_hash = AddElement(doc, node_properties, "CheckSum");
      AddText(doc, node_hash, Properties_CheckSum);

      if (Period_Name != null) AddAttributes(doc, node_period, "Name", Period_Name);
      XmlNode node_intervals = AddElement(doc, node_period, "Intervals");
      if (Intervals != null)
        foreach (Interval interval in Intervals)
        {
          XmlNode node_interval = AddElement(doc, node_intervals, "Interval");
          interval.AddToXml(doc, node_interval);
        }

      // StoreDate is always the current time, not the value read at load, in the format GetBaseObj
      // parses.
      AddAttributes(doc, node_worksheet, "StoreDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
      // StartedAt is omitted while it is still DateTime.MinValue, that is, never set.
      if (Models_StartedAt != DateTime.MinValue)
        AddAttributes(doc, node_worksheet, "StartedAt", Models_StartedAt.ToString("yyyy-MM-dd HH:mm:ss"));
      if (Models_Name != null) AddAttributes(doc, node_worksheet, "Name", Models_Name);
      if (Models_FullName != null) AddAttributes(doc, node_worksheet, "FullName", Models_FullName);
      if (Models_Code != null) AddAttributes(doc, node_worksheet, "Code", Models_Code);
      AddAttributes(doc, node_worksheet, "GUID", Models_GUID.ToString());
      if (Models_Revision != null) AddAttributes(doc, node_worksheet, "Revision", Models_Revision);
      AddAttributes(doc, node_worksheet, "IsFGO", Models_IsFGO.ToString());
      AddAttributes(doc, node_worksheet, "IsSubjectRF", Models_IsSubjectRF.ToString());
      if (Models != null)
        foreach (Model model in Models)
        {
          XmlNode node_model = AddElement(doc, node_worksheet, "Model");
          model.AddToXml(doc, node_model);
        }
      // Uses the same directory choice as the existence check, so the prompt and the write refer
      // to one file.
      string file_name = Path.Combine(string.IsNullOrEmpty(_file_Dir) ? Config_SaveDirModel : _file_Dir, name);
      doc.Save(file_name);
      // Converter.Utils.SaveCheckSum gets the path only after Save, so it works on the finished file. The
      // CheckSum element above carries the text kept from loading.
      Converter.Utils.SaveCheckSum(file_name);
      MessageBox.Show("Сохранение выполнено!", "Сохранение шаблона", MessageBoxButton.OK, MessageBoxImage.Information);
      return MessageBoxResult.Yes;
    }

    /// <summary>
    /// Writes a Part as plain text when Value is set, else as a Reference when Reference.First is
    /// set, else as an Operation whose Arguments become text or Reference elements.
    /// </summary>
    private void AddPart(XmlDocument _doc, XmlNode _node, Part _part)
    {
      XmlNode node = AddElement(_doc, _node, "Part");
      if (_part.Value != null)
        AddText(_doc, node, _part.Value);
      else
      {
        if (_part.Reference.First != null)
        {
          XmlNode node_ref = AddElement(_doc, node, "Reference");
          AddAttributes(_doc, node_ref, "Element", _part.Reference.First);
          if (!string.IsNullOrEmpty(_part.Reference.Second))
            AddAttributes(_doc, node_ref, "Attribute", _part.Reference.Second);
        }
        else
        {
          XmlNode node_operation = AddElement(_doc, node, "Operation");
          AddAttributes(_doc, node_operation, "Name", _part.Operation.Name);
          foreach (object arg in _part.Operation.Arguments)
          {
            XmlNode node_arg = AddElement(_doc, node_operation, "Argument");
            // Any argument that is not a string is cast to Pair<string, string>, so another type
            // throws InvalidCastException.
            if (arg is string)
              AddText(_doc, node_arg, (string) arg);
            else
            {
              XmlNode node_ref = AddElement(_doc, node_arg, "Reference");
              var pair = (Pair<string, string>) arg;
              AddAttributes(_doc, node_ref, "Element", pair.First);
              // Attribute is omitted when empty, matching how the single Reference above is
              // written.
              if (!string.IsNullOrEmpty(pair.Second)) AddAttributes(_doc, node_ref, "Attribute", pair.Second);
            }
          }
        }
      }
    }
  }
}
