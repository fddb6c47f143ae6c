using BraneTec.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BraneTec.Common.Services.Data
{
    /// <summary>
    /// Локальный сервис доступа к данным (реализация паттерна репозиторий)
    /// </summary>
    public interface IDatabaseService
    {
        /// <summary>
        /// Очистить все данные
        /// </summary>
        /// <returns></returns>
        Task<int> CleanDb();

        /// <summary>
        /// Получение информации о пользователе
        /// </summary>
        /// <returns></returns>
        Task<UserProfile> GetPersonAsync();

        /// <summary>
        /// Сохранение информации о пользователе
        /// </summary>
        /// <param name="person">Информация о пользователе</param>
        /// <returns></returns>
        Task<int> SavePersonAsync(UserProfile person);

        Task<List<ApplicationParameters>> GetApplicationParametersAsync();

        Task<List<ApplicationControlSet>> GetApplicationControlSetAsync();


        Task<int> SaveApplicationParametersAsync(List<ApplicationParameters> styleSet);

        Task<int> SaveApplicationControlSetAsync(List<ApplicationControlSet> controlSet);

        #region EventQueue

        Task<int> SaveEventAsync(EventInfo row);

        Task<EventInfo> GetEventAsync(Guid id);

        Task<int> GetEventCounterAsync();

        Task<List<EventInfo>> GetAllEventAsync();

        Task<int> RemoveEventAsync(Guid id);

        #endregion
    }
}
