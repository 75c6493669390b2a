using System;
using System.Text;

namespace EAN13Lib.Data
{
    /// <summary>
    /// Структура четвертого штрифкода
    /// </summary>
    public class BarCode3 : BarCodeBase
    {
        private byte _department;

        /// <summary>
        /// Ведомство, выдавшее штрихкод
        /// </summary>
        public byte Department
        {
            get { return _department; }
            set
            {
                if (value > 99)
                    throw new InvalidOperationException("Поле \"Ведомство\" превышает 2 символа");
                _department = value;
            }
        }

        /// <summary>
        /// Новый паспорт (признак)
        /// </summary>
        public bool IsRecentlyPassport { get; set; }

        private byte _sectionNumber;
        /// <summary>
        /// Номер раздела (1 - ...)
        /// </summary>
        public byte SectionNumber
        {
            get { return _sectionNumber; }
            set
            {
                if (value > 9)
                    throw new InvalidOperationException("Поле \"Номер раздела\" превышает 1 символ");
                _sectionNumber = value;
            }
        }

        private byte _pageNumberInSection;
        /// <summary>
        /// Номер страницы в разделе (1 - ...)
        /// </summary>
        public byte PageNumberInSection
        {
            get { return _pageNumberInSection; }
            set
            {
                _pageNumberInSection = value;
            }
        }

        /// <summary>
        /// Признак последней страницы в разделе (если true - PageNumberInSection в штрихуре будет одним целым больше)
        /// </summary>
        public bool IsLastPageInSection { get; set; }

        /// <summary>
        /// Составной тип справки
        /// </summary>
        public SpravkaTypeComplex SpravkaComplex { get; set; }

        /// <summary>
        /// Дата и время выдачи справки
        /// </summary>
        public DateTime DocumentDate { get; set; }

        /// <summary>
        /// Кол-во прошедших дней с начала года 
        /// </summary>
        public uint DaysCountInCurrentYear { get; set; }

        /// <summary>
        /// Год для документа
        /// </summary>
        public int YearOfDoc { get; internal set; }

        /// <summary>
        /// Конструктор для вызова ф-ции Parse
        /// </summary>
        public BarCode3()
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="documentDate">Дата и время выдачи справки</param>
        /// <param name="department">Ведомство, выдавшее штрихкод</param>
        /// <param name="isRecentlyPassport">Новый паспорт (признак)</param>
        /// <param name="sectionNumber">Номер раздела (1 - ...)</param>
        /// <param name="pageNumberInSection">Номер страницы в разделе (1 - 9)</param>
        /// <param name="isLastPageInSection">Признак последней страницы в разделе (если true - PageNumberInSection в штрихуре будет одним целым больше)</param>
        /// <param name="spravkaComplex">Составной тип справки</param>
        public BarCode3(DateTime documentDate, byte department, bool isRecentlyPassport, byte sectionNumber, byte pageNumberInSection, bool isLastPageInSection, SpravkaTypeComplex spravkaComplex)
        {
            this.DocumentDate = documentDate;
            this.Department = department;
            this.IsRecentlyPassport = isRecentlyPassport;
            this.SectionNumber = sectionNumber;
            this.PageNumberInSection = pageNumberInSection;
            this.IsLastPageInSection = isLastPageInSection;
            this.SpravkaComplex = spravkaComplex;
        }

        /// <summary>
        /// Получить цифровые данные
        /// </summary>
        /// <returns>Функция возвращает строку данных</returns>
        public override string GetData()
        {
            StringBuilder sb = new StringBuilder();

            //Ведомство, выдавшее штрихкод
            sb.Append(Department.ToString().PadLeft(2, '0'));

            //Составной тип справки
            var typeBin = SpravkaComplex.GetData();
            // SpravkaTypeComplex.GetData returns at most 77, so two digits are enough.
            sb.Append(typeBin.ToString().PadLeft(2, '0'));

            //Новый паспорт 
            string recentlyPassport = IsRecentlyPassport ? "1" : "0";
            sb.Append(recentlyPassport);

            //Дата и время выдачи справки
            DateTime dtNow = new DateTime(DocumentDate.Year, 1, 1);
            // Day of year counted from 0, so 1 January is 000 and 31 December of a leap year is
            // 365.
            TimeSpan etlDays = TimeSpan.FromTicks(DocumentDate.Ticks - dtNow.Ticks);
            var daysNow = ((uint)etlDays.TotalDays).ToString();
            daysNow = daysNow.PadLeft(3, '0');
            sb.Append(daysNow);
            /* В разметке хотят добавить год для того, чтобы избежать коллизии.
             * В противном случае, если после нового года будут рассматриваться документы (по заявлению) справки 
                выданные в прошлом году, такие документы будет impossible создать.
               Первый диапазон, который нам потребуется, это с 1 января 2015 года до 1 января 2017, т.е. 2 года. Это с учетом, 
                что Справка теоретически может действительная в течении двух лет (в экстренных случаях)
               Мы не будем делать меньше, т.к. в разметку не закладывались другие способы.
             */
            int yearOffset = DocumentDate.Year - Spravka4Ean13.SPRAVKA_START_DATE;
            if (yearOffset < 0 || yearOffset > 9)
                throw new InvalidOperationException("Поле \"Год\" превышает 1 символ");
            sb.Append(yearOffset.ToString());

            //Номер раздела (1 - 9)
            sb.Append(SectionNumber);

            //Номер страницы в разделе (1 - 9)
            if (PageNumberInSection > Spravka4Ean13.MAX_PAGES_IN_SECTION)
            {
                // The clamp writes back to the property, so calling GetData changes
                // PageNumberInSection for pages above 50.
                PageNumberInSection = Spravka4Ean13.MAX_PAGES_IN_SECTION;
            }

            // The page and the last-page flag share two digits: (page - 1) * 2, plus 1 if last.
            // For example, page 3 as the last page is 05, and page 3 otherwise is 04.
            int pageNum = (PageNumberInSection - 1) * 2;
            if (IsLastPageInSection)
                pageNum++;
            // With the clamp to 50 the largest value is 49 * 2 + 1 = 99, which still fits two
            // digits.
            if (pageNum > 99)
                throw new InvalidOperationException(string.Format("Поле \"Номер страницы в разделе\" превышает {0}", 99));
            var pageNIS = pageNum.ToString();
            pageNIS = pageNIS.PadLeft(2, '0');
            sb.Append(pageNIS);

            return sb.ToString();
        }

        /// <summary>
        /// Разобрать данные и заполнить данные
        /// </summary>
        /// <param name="data">Цифровые данные</param>
        public static BarCode3 Parse(string data)
        {
            BarCode3 ret = new BarCode3();

            //Ведомство, выдавшее штрихкод
            ret.Department = byte.Parse(data.Substring(0, 2));

            //Составной тип справки
            ret.SpravkaComplex = SpravkaTypeComplex.Parse(byte.Parse(data.Substring(2, 2)));
            
            //Новый паспорт
            ret.IsRecentlyPassport = byte.Parse(data.Substring(4, 1)) == 1;

            //Дата и время выдачи справки
            ret.DaysCountInCurrentYear = uint.Parse(data.Substring(5, 3));
            var yr = int.Parse(data.Substring(8, 1));
            // Mirrors DocumentDate.Year - SPRAVKA_START_DATE in GetData. The time of day is lost.
            ret.DocumentDate = new DateTime(yr + Spravka4Ean13.SPRAVKA_START_DATE, 1, 1).AddDays(ret.DaysCountInCurrentYear);

            //Номер раздела (1 - 9)
            ret.SectionNumber = byte.Parse(data.Substring(9, 1));

            //Номер страницы в разделе (1 - 9)
            byte pgNum = byte.Parse(data.Substring(10, 2));
            //Если число нечетное, то признак последней страницы установлен
            ret.IsLastPageInSection = false;
            // An odd value means the flag was set. A value of 1 is already odd.
            if (pgNum % 2 > 0 || pgNum == 1)
            {
                // Undoes the encoding: 5 gives (5 - 1) / 2 + 1 = 3.
                ret.PageNumberInSection = (byte)((pgNum - 1) / 2 + 1);
                ret.IsLastPageInSection = true;
            }
            else
            {
                // Undoes the encoding: 4 gives 4 / 2 + 1 = 3.
                ret.PageNumberInSection = (byte)(pgNum / 2 + 1);
            }

            return ret;
        }
    }
}
