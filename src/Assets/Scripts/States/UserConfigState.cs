using App.Services;
using Magic.Game.Common.User;

namespace App.Menus
{
    public class UserConfigState : ConfigStore<XmlUserConfig>
    {
    }
}
