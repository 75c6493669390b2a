using MonitoringInput.UpdatePack;

namespace MonitoringInput.Start
{
    /// <summary>
    /// Adds nothing to the base; the only difference is that it passes Down as the level.
    /// </summary>
    public class StartDownLevelViewModel : BaseLevelViewModel<StartDownLevelWindow>
    {

        public StartDownLevelViewModel(StartDownLevelWindow owner)
            : base(owner, AppLevelEnum.Down)
        {
        }
    }
}
