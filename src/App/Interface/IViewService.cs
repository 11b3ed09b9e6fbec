using Resto.Front.Api.UI;

namespace Plugin.App.Interface
{
	/// <summary>
	/// Сервис окон плагина.
	/// </summary>
	public interface IViewService
	{
		/// <summary>
		/// Показать окно настроек плагина.
		/// </summary>
		void ShowConfigurator(IViewManager viewManager);
	}
}
