/*
 * Builds the Teams settings UI for every requested action type; the type id is not used.
 */
using System;

namespace Mivolix.Action
{
    public class SettingUIFactory3 : IActionSettingUIFactory3
    {
        IActionSettingUI3 IActionSettingUIFactory3.Create(Guid typeId)
        {
            return new TeamsActionUI2.TeamsSettingUI2();
        }
    }
}
