using System;
using System.Text;

namespace EAN13Lib.Data
{
    /// <summary>
    /// Структура второго штрифкода
    /// </summary>
    public class BarCode1 : BarCodeBase
    {
        /// <summary>
        /// Фамилия. Используется первые 41 символ. Строка должна содержать только русские заглавные буквы
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Хэш фамилии получателя справки
        /// </summary>
        public uint LastNameHash { get; internal set; }

        /// <summary>
        /// Дата рождения. Ни в коем случае не раньше 01.01.1900г.
        /// </summary>
        public DateTime Birthday { get; set; }

        /// <summary>
        /// Начало отчета для даты рождения. В штрихе храним кол-во дней, начиная с этой даты
        /// </summary>
        public const int BIRTHDAY_START = 1900;

        /// <summary>
        /// Конструктор для вызова ф-ции Parse
        /// </summary>
        public BarCode1()
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <exception cref="ArgumentException">Бросается когда недопустимое значение фамилии</exception>
        /// <param name="lastName">Фамилия</param>
        /// <param name="birthday">Дата рождения. Ни в коем случае не раньше 01.01.1900г.</param>
        public BarCode1(string lastName, DateTime birthday)
        {
            // Neither value is checked here. Spravka4Ean13 checks the birthday lower bound before
            // building this object.
            LastName = lastName;
            Birthday = birthday;
        }

        /// <summary>
        /// Получить цифровые данные
        /// </summary>
        /// <returns>Функция возвращает строку данных</returns>
        public override string GetData()
        {
            StringBuilder sb = new StringBuilder();

            //Фамилия заявителя 
            sb.Append(getLastNameHash(LastName));

            //Дата рождения заявителя 
            DateTime dtBD = new DateTime(BIRTHDAY_START, 1, 1);
            // Whole days since 01.01.1900, with the time of day dropped. For example, 15.05.1990
            // gives 32872 + 134 = 33006.
            TimeSpan etl = TimeSpan.FromTicks(Birthday.Ticks - dtBD.Ticks);
            var days = ((uint)etl.TotalDays).ToString();
            // Five digits allow at most 99999 days, so birthdays past that limit are rejected
            // rather than widening the block.
            if (days.Length > 5)
                throw new ArgumentException(string.Format("Дата рождения {0} превышает расчетный предел", Birthday));
            sb.Append(days.PadLeft(5, '0'));

            return sb.ToString();
        }

        /// <summary>
        /// Разобрать данные и заполнить данные
        /// </summary>
        /// <param name="data">Цифровые данные</param>
        public static BarCode1 Parse(string data)
        {
            BarCode1 ret = new BarCode1();

            // Only the hash is recovered. The surname text cannot be rebuilt from it.
            ret.LastNameHash = uint.Parse(data.Substring(0, 7));
            int bDays = int.Parse(data.Substring(7, 5));
            // Only the date part is restored, because the time of day was never stored.
            ret.Birthday = new DateTime(BIRTHDAY_START, 1, 1).AddDays(bDays);

            return ret;
        }
    }
}
