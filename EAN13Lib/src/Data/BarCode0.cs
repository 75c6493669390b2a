using System;
using System.Text;

namespace EAN13Lib.Data
{
    /// <summary>
    /// Структура первого штрифкода
    /// </summary>
    public class BarCode0 : BarCodeBase
    {
        protected string _passportData;
        /// <summary>
        /// Номер паспорта
        /// </summary>
        public string PassportData
        {
            get { return _passportData; }
            set
            {
                long resLong = 0;
                if (!Int64.TryParse(value, out resLong))
                    throw new InvalidOperationException("Поле \"Номер паспорта\" содержит недопустимые символы");
                _passportData = value;
            }
        }

        /// <summary>
        /// Номер паспорта
        /// </summary>
        public string PassportNumber { get; internal set; }

        /// <summary>
        /// Дата и время создания
        /// </summary>
        public DateTime CreationDate { get; internal set; }

        /// <summary>
        /// Максимально возможное значение для поля "Серии и номера паспорта"
        /// </summary>
        public const uint PASSPORT_NUM_D = 999999u;

        /// <summary>
        /// Конструктор для вызова ф-ции Parse
        /// </summary>
        public BarCode0()
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="passportData">Номер паспорта</param>
        /// <param name="creationDate">Дата и время создания</param>
        public BarCode0(string passportData, DateTime creationDate)
        {
            PassportData = passportData;
            CreationDate = creationDate;
        }

        /// <summary>
        /// Получить цифровые данные
        /// </summary>
        /// <returns>Функция возвращает строку данных</returns>
        public override string GetData()
        {
            StringBuilder sb = new StringBuilder();
            // The leading '0' fills the first of 12 digits and is skipped by Parse.
            sb.Append('0');
                            
            //Серия и номер паспорта заявителя 
            var num = (PASSPORT_NUM_D - uint.Parse(PassportData.Substring(4, 6))).ToString();
            num = num.PadLeft(6, '0');
            sb.Append(num);

            //Время создания 
            DateTime dtNow = new DateTime(CreationDate.Year, CreationDate.Month, CreationDate.Day);
            // Seconds since midnight of CreationDate, from 0 to 86399, so it always fits the 5
            // digits. For example, 13:30:00 gives 48600.
            TimeSpan etlSec = TimeSpan.FromTicks(CreationDate.Ticks - dtNow.Ticks);
            var timeNow = ((uint)etlSec.TotalSeconds).ToString();
            timeNow = timeNow.PadLeft(5, '0');
            sb.Append(timeNow);
            
            return sb.ToString();
        }

        /// <summary>
        /// Разобрать данные и заполнить данные. 
        /// Есть ограничение: дата создания... 
        /// </summary>
        /// <param name="data">Цифровые данные</param>
        public static BarCode0 Parse(string data)
        {
            BarCode0 ret = new BarCode0();

            //Пропускаем первый символ
            var num = (PASSPORT_NUM_D - uint.Parse(data.Substring(1, 6))).ToString();
            num = num.PadLeft(6, '0');
            ret.PassportNumber = num;
            //Дата создания не получается вытащить, т.к. не сохраняется

            return ret;
        }
    }
}
