using Resto.Front.Api.UI;

namespace Plugin.App.Extensions
{
    /// <summary>
    /// Расширения для <see cref="IViewManager"/>.
    /// </summary>
    public static class ViewManagerExtensions
    {
        /// <summary>
        /// Проверить — имеет ли текущий пользователь административные права.
        /// </summary>
        /// <param name="viewManager">Менеджер видов экранов.</param>
        /// <returns>Успешность попытки получения прав.<value>true</value> если попытка получения прав прошла успешно.</returns>
        public static bool CheckAdminPermission(this IViewManager viewManager)
        {
            // Any non-null popup result counts as granted, and a null result counts as refused.
            return viewManager.ShowCheckPermissionPopup("B_ADM") != null;
        }
    }
}
