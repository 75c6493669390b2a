/*
 * A BaseUser subtype whose RootName override returns the fixed string "RunUser"; its constructor
 * only calls the base one.
 */
using System.Security.Permissions;
using System.Windows;

namespace MonitoringInput.ExternalData
{
    public class RunUser: BaseUser
    {
        public override string RootName
        {
            get { return "RunUser"; }
        }
        public RunUser():base()
        {

        }
        
    }
}
