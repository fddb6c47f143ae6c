using System.Threading.Tasks;

namespace BraneTec.Common.Services.Routing
{
    /// <summary>
    /// Сервис маршрутов
    /// </summary>
    public interface IRoutingService
    {
        /// <summary>
        /// Переходим по адресу
        /// </summary>
        /// <param name="route"></param>
        Task NavigateTo(string route);

        /// <summary>
        /// Возвращаемся к предыдущей странице
        /// </summary>
        /// <returns></returns>
        Task GoBack();

        /// <summary>
        /// Вернуться назад в случае модального окна
        /// </summary>
        /// <returns></returns>
        Task GoBackModal();
    }
}
