/*
 * Exposes the stored XmlUserConfig: b returns GetConfig() and d calls Save().
 */
using App.Services;
using Magic.Game.Common.User;

namespace App.Menus
{
    public class UserConfigState : ConfigStore<XmlUserConfig>
    {
        public XmlUserConfig b() { return GetConfig(); }

        public void d() { Save(); }
    }
}
