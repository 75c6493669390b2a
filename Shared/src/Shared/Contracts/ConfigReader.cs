/*
 * Two classes each hold a single constant string named MNEMO.
 */
namespace Shared.Contracts
{
    public class ProcessCallerData
    {
        public const string MNEMO = "файлагентсервисадрес";
    }
    public class AwardFileNotifyData
    {
        public const string MNEMO = "наградыагентсервисадрес";
    }
}
