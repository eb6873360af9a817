/*
 * Controls are enabled only when settings are unlocked and the app runs as admin.
 */
using Torritix.App.Core;
using Torritix.App.Core.Configuration;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class Common
    {
        public static bool IsControlEnabled()
        {
            return !(bool)DCUCfg.LockSettings && App.IsAdmin;
        }
    }
}
