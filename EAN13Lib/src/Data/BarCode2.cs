using System;
using System.Text;

namespace EAN13Lib.Data
{
    /// <summary>
    /// Структура третьего штрифкода
    /// </summary>
    public class BarCode2 : BarCodeBase
    {
        /// <summary>
        /// Максимально возможное значение для поля "Серии паспорта"
        /// </summary>
        public const uint PASSPORT_SERIES_D = 9999u;

        protected string _passportData;
        /// <summary>
        /// Серия и номер паспорта заявителя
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
        /// Серия и номер паспорта заявителя
        /// </summary>
        public string PassportSeries { get; set; }

        /// <summary>
        /// Имя получателя справки
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Отчество получателя справки
        /// </summary>
        public string SecondName { get; set; }

        /// <summary>
        /// Хэш FirstName + SecondName
        /// </summary>
        public uint MiddleNameHash { get; set; }

        /// <summary>
        /// Конструктор для вызова ф-ции Parse
        /// </summary>
        public BarCode2()
        {
            
        }

        /// <summary>
        /// Констукрор
        /// </summary>
        /// <param name="passportData">Серия и номер паспорта заявителя</param>
        /// <param name="firstName">Имя получателя справки</param>
        /// <param name="secondName">Отчество получателя справки</param>
        public BarCode2(string passportData, string firstName, string secondName)
        {
            PassportData = passportData;
            FirstName = firstName;
            SecondName = secondName;
        }

        /// <summary>
        /// Получить цифровые данные
        /// </summary>
        /// <returns>Функция возвращает строку данных</returns>
        public override string GetData()
        {
            StringBuilder sb = new StringBuilder();

            //Серия паспорта заявителя
            var series = (PASSPORT_SERIES_D - uint.Parse(PassportData.Substring(0, 4))).ToString();
            series = series.PadLeft(4, '0');
            sb.Append(series);

            //Избавляемся от использования слэша в хэш-строке
            sb.Append(getHashMiddleNameHash(string.Format("{0}{1}", FirstName, SecondName)));

            return sb.ToString();
        }

        /// <summary>
        /// Разобрать данные и заполнить данные
        /// </summary>
        /// <param name="data">Цифровые данные</param>
        public static BarCode2 Parse(string data)
        {
            BarCode2 ret = new BarCode2();

            //Серия паспорта заявителя
            var series = (PASSPORT_SERIES_D - uint.Parse(data.Substring(0, 4))).ToString();
            series = series.PadLeft(4, '0');
            ret.PassportSeries = series;

            // Only the hash is recovered. FirstName and SecondName stay null.
            ret.MiddleNameHash = uint.Parse(data.Substring(4, 8));

            return ret;
        }
    }
}
