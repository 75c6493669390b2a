/*
 * State-machine output items carry one string; Lexem and SomeData differ only by type, marking
 * which store action emitted them.
 */
namespace Converter.Service
{
    public abstract class OutItem
    {
        public string Value { get; set; }
    }

    public class Lexem : OutItem
    {
        public Lexem(string data)
        {
            Value = data;
        }
    }

    public class SomeData : OutItem
    {
        public SomeData(string data)
        {
            Value = data;
        }
    }

}
