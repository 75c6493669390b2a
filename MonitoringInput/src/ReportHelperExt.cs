/*
 * Works out, for each template version, which reporting intervals since its start needed a report
 * and whether one was sent, and finds the template revision in force on a given date.
 * GetTemplateRemindeInfo groups template files by their Models Code and orders each group by
 * StartedAt, using defaultStartAt when the attribute is absent. Each version covers dates up to
 * one second before the next version's StartedAt, and the last version covers dates up to now.
 * checkReportsForTemplate uses findStartInterval to choose the first interval, then walks interval
 * by interval up to that stop date. Each IntervalArg it adds to the reminder records whether a
 * sent report exists and whether the delivery deadline has passed. All public entry points hold
 * the shared __locker.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using MonitoringInput.Distribute;
using MonitoringInput.Dialogs;
using MonitoringInput.ExternalData;
using System.IO;
using Converter.Data;
using Converter.ExcelConvert;
using MonitoringInput.Wrappers;
using Wintellect.PowerCollections;
using LocalStorage;

#endregion

namespace MonitoringInput
{
    public static partial class ReportHelper
    {
        //Стартовая дата начала сбора статистики
        static readonly DateTime defaultStartAt = new DateTime(2015, 01, 01);

        #region Напоминание о отправке

        /// <summary>
        /// Получить список информации по созданию отчетов
        /// </summary>
        public static IEnumerable<RemindTemplateArgs> GetTemplateRemindeInfo(BaseUser user)
        {
            // stopDate is read once, so every template in this call is measured against the same
            // moment.
            lock (__locker)
            {
                //Конечная дата 
                DateTime stopDate = DateTime.Now;

                List<RemindTemplateArgs> result = new List<RemindTemplateArgs>();

                // Every template file must have a Models element with a Code attribute, or the
                // query below throws a NullReferenceException.
                var templateFiles = Directory.GetFiles(ConfigHelper.TemplateFolder, "*", SearchOption.AllDirectories).Where(a => Path.GetExtension(a) == ".mrpt");
                //раскладываем по макетам
                var q = templateFiles
                    .Select(file => new { file, e = XElement.Parse(Converter.Utils.ReadFile(file)) })
                    .Select(a => new { a, code = a.e.Element("Models").Attribute("Code").Value })
                    .Select(a => new { a, startedAt = a.a.e.Element("Models").Attribute("StartedAt") })
                    .Select(a => new { code = a.a.code, a.startedAt, a.a })
                    .GroupBy(a => a.code)
                    .Select(a => a).ToList();

                // One group per template code; each group holds that code's versions.
                foreach (var fileGroup in q)
                {
                    //упорядочиваем макеты по датам демона
                    var tempFileByCode = fileGroup
                        .Select(a => new
                        {
                            startedAt = a.startedAt,
                            a.a.a.file,
                            a.a.a.e
                        }).OrderBy(a => a.startedAt == null ? defaultStartAt : DateTime.Parse(a.startedAt.Value)).ToList();

                    //проверяем отчеты по этим макетам
                    foreach (var template in tempFileByCode)
                    {
                        //информация по макету
                        RemindTemplateArgs reminde = new RemindTemplateArgs();
                        reminde.Template = template.e;
                        reminde.TemplateFileName = template.file;
                        // Versions without StartedAt are treated as starting on defaultStartAt,
                        // which matches the ordering above.
                        reminde.StartedAt = template.startedAt == null ? defaultStartAt : DateTime.Parse(template.startedAt.Value);

                        // Each version's window ends at stopDate unless a later version of the
                        // same code takes over.
                        var currentStopDate = stopDate;

                        // IndexOf works because anonymous types compare by value and each item has
                        // its own file path. Example: versions starting 2016-01-01 and 2017-01-01
                        // give the first a stop of 2016-12-31 23:59:59, while the last one keeps
                        // stopDate.
                        if (tempFileByCode.IndexOf(template) < tempFileByCode.Count - 1)
                        {
                            var nextTemplate = tempFileByCode[tempFileByCode.IndexOf(template) + 1];
                            if (nextTemplate.startedAt != null) currentStopDate = DateTime.Parse(nextTemplate.startedAt.Value).AddSeconds(-1);
                        }

                        // Fills reminde.IntervalsByYear. A reminder is added to the result even
                        // when the check returns early and leaves it empty.
                        checkReportsForTemplate(user, reminde, currentStopDate);

                        result.Add(reminde);
                    }
                }
                return result;
            }
        }

        private static void checkReportsForTemplate(BaseUser user, RemindTemplateArgs reminde, DateTime stopDate)
        {
            //проверяем статус ФГО и формы
            bool isFGOForm = false;
            // A missing IsFGO attribute means the template is not an FGO form.
            var fgoAttr = reminde.Template.Element("Models").Attribute("IsFGO");
            if (fgoAttr != null) isFGOForm = bool.Parse(fgoAttr.Value);
            // Only templates whose FGO flag matches the user's get intervals; the others return
            // with none.
            if (user.IsFGO != isFGOForm) return;

            //проверяем отчеты
            var period = Period.Parse(reminde.Template.Element("Period"));
            var interval = period.Intervals.First();
            Interval nextInterval = null;
            //находим стартовый интервал и год 
            int startYear;//стартовый год
            // Overwrites the initial interval with the one containing the start date, or null if
            // none does.
            findStartInterval(period, reminde.StartedAt, out interval, out startYear);

            //а вот и основная проверка
            int year = startYear;
            // Nothing is recorded when no interval contains the start date, when the stop date
            // still lies in the starting interval, or when the start year is past the stop date's
            // year.
            if (interval == null || interval.ContainsDate(year, stopDate) || year > stopDate.Year) return;

            string tCode = reminde.Template.Element("Models").Attribute("Code").Value;
            string tRevision = reminde.Template.Element("Models").Attribute("Revision").Value;

            var nextIntervalStarted = false;
            // Each pass records the current interval and year, then moves on, until the stop date
            // falls inside the next interval.
            while (!nextIntervalStarted)
            {
                IntervalArg ia = new IntervalArg(tCode) { Interval = interval, Year = year };

                nextInterval = period.FindNextInterval(interval);

                //проверяем отчет
                var isReport = Storage.Instance.Reports.Send.Where(r => r.Code == tCode &&
                    r.Revision == tRevision &&
                    r.CodeFrom == user.Code && r.CodeTo == UpLevelUser.Instance.Code &&
                    r.Period.Interval.Equals(interval) && r.Year == year);
                ia.IsExistReport = isReport.Any();

                // A next key not above the current one means the period wrapped, so the year moves
                // on. Example: with quarter keys 1–4, key 4 is followed by key 1, so 2016 becomes
                // 2017.
                if (int.Parse(nextInterval.Key) <= int.Parse(interval.Key)) year++;

                //или конец интервала или конец отсчета, в любом слуае прерываем цикл
                if (nextInterval.ContainsDate(year, stopDate))
                {
                    var deltaYear =0;
                    // deltaYear undoes the increment above, so the deadline is computed in the
                    // current interval's own year.
                    if (int.Parse(nextInterval.Key) <= int.Parse(interval.Key)) deltaYear =1;
                    nextIntervalStarted = true;
                    DateTime dateStartDelivery;
                    if (interval.Present.IsDeltaUsed)
                    {
                        // Last second of the interval's end month plus Delta days. Example: end
                        // month 3 in 2017 gives 2017-04-01 minus one second = 2017-03-31 23:59:59;
                        // with Delta 10 that becomes 2017-04-10 23:59:59.
                        var intervalEnd = new DateTime(year - deltaYear, interval.End.Month, 1);
                        intervalEnd = intervalEnd.AddMonths(1);
                        intervalEnd = intervalEnd.AddSeconds(-1);

                        dateStartDelivery = intervalEnd.AddDays(interval.Present.Delta);
                    }
                    else dateStartDelivery = new DateTime(year - deltaYear, interval.Present.Month, interval.Present.Day);

                    // Without delta, the deadline is the fixed Present day and month in that year.
                    ia.IsDeliveryIntervalClosed = stopDate > dateStartDelivery;

                }
                else
                {
                    //не прерываем цикл т.к. мы в предстоящем интервале
                    ia.IsDeliveryIntervalClosed = true;
                    interval = nextInterval;
                }

                reminde.IntervalsByYear.Add(ia);

                // An upper bound on the walk: once the year passes the stop year by more than two,
                // the loop ends even if no interval matched.
                if (stopDate.Year + 2 < year) nextIntervalStarted = true;
            }
        }

        /// <summary>
        /// устанавливаем стартовый интервал
        /// </summary>
        /// <param name="templateStartedAt">Дата демона</param>
        private static void findStartInterval(Period period, DateTime templateStartedAt, out Interval interval, out int startYear)
        {
            //первоначальное значение
            interval = period.Intervals.First();

            //первоначальный год
            startYear = DateTime.Now.Year;

            // Reminders start from the later of the system folder's creation time and the
            // template's StartedAt.
            DateTime start = Directory.GetCreationTime(ConfigHelper.SystemFolder);


            if (templateStartedAt > start) start = templateStartedAt;

            startYear = start.Year;

            // Null when no interval of the period contains the start date, which makes the caller
            // skip the template.
            interval = period.Intervals.FirstOrDefault(a => a.ContainsDate(start.Year, start));
        }

        #endregion


        #region Работа с макетами


        /// <summary>
        /// Получить ревизию на определенную дату
        /// </summary>
        /// <param name="templateCode">Код макета</param>
        /// <param name="year">Год</param>
        /// <param name="interval">Интервал</param>
        public static string GetTemplateRevisionOnDate(string templateCode, int year, Interval interval)
        {
            lock (__locker)
            {
                // Only top-level template files are searched, unlike the recursive searches
                // elsewhere. Every file must have the Revision attribute, or the query throws.
                var files = Directory.GetFiles(ConfigHelper.TemplateFolder, "*", SearchOption.TopDirectoryOnly).Where(a => Path.GetExtension(a) == ".mrpt").ToList();
                //дата из входных данных
                var startIntervalDate = new DateTime(year, interval.Start.Month, interval.Start.Day);
                //коллекция с минимальной разницей и макетом
                //в тч - с отрицательным значением бливкой к нулю
                var q =
                    files.Select(file => new {file, e = XElement.Parse(Converter.Utils.ReadFile(file))})
                        .Select(a => new {a, code = a.e.Element("Models").Attribute("Code").Value})
                        .Select(
                            a =>
                                new
                                {
                                    a,
                                    startedAt =
                                    a.a.e.Element("Models").Attribute("StartedAt") == null ? defaultStartAt :
                                    DateTime.Parse(a.a.e.Element("Models").Attribute("StartedAt").Value)
                                })
                        .Select(
                            a =>
                                new {a, revision = a.a.a.e.Element("Models").Attribute("Revision").Value})
                        .Select(a => new {a, isFgo = a.a.a.a.e.Element("Models").Attribute("IsFGO") != null && bool.Parse(a.a.a.a.e.Element("Models").Attribute("IsFGO").Value) })
                        .Where(a => a.a.a.a.code == templateCode &&
                        a.a.a.startedAt <= startIntervalDate 
                            && a.isFgo ==  CurrentUser.Instance.IsFGO)
                        .OrderBy(a => a.a.a.startedAt)
                        .Select(
                            a =>
                                new
                                {
                                    file = a.a.a.a.a.file,
                                    startedAt = a.a.a.startedAt,
                                    code = a.a.a.a.code,
                                    revision = a.a.revision,
                                    diff = startIntervalDate - a.a.a.startedAt
                                }).ToList();


                // Only versions with this code and the user's FGO flag, starting on or before the
                // interval's start date, remain; if none do, the result is null.
                if (!q.Where(a => a.diff.Days >= 0).Any()) return null;

                // The smallest gap picks the latest version starting on or before the date.
                // Example: versions from 2016-01-01 (revision "2") and 2017-01-01 (revision "3")
                // with an interval start of 2017-04-01 give gaps of 456 and 90 days, so "3".
                var minDiff = q.Where(a => a.diff.Days >= 0).Min(a => a.diff);

                // Among versions with the same StartedAt, the first in the stable ordering wins.
                var mq = q.First(a => a.diff == minDiff);

                return mq.revision;
            }
        }
        #endregion
    }
}
