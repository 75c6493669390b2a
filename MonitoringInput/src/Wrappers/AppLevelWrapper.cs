/*
 * Pairs an AppLevelEnum value with a display name. Only Name raises change notification, so
 * bindings are not told when AppLevel changes.
 */
using Contracts;

namespace MonitoringInput.Wrappers
{
    public class AppLevelWrapper : Shared.Base.BasePropertyChanged
    {
        public AppLevelEnum AppLevel { get; set; }

        private string _name;
        public string Name 
        {
            get { return _name; }
            set 
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        public AppLevelWrapper(AppLevelEnum appLevel, string name)
        {
            AppLevel = appLevel;
            Name = name;
        }
    }
}
