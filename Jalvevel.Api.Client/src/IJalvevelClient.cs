using System.Threading;
using System.Threading.Tasks;
using Jalvevel.Api.Client.Models;
using Jalvevel.Api.Client.Models.Account;
using Jalvevel.Api.Client.Models.Bonus;
using Jalvevel.Api.Client.Models.Nomenclature;

namespace Jalvevel.Api.Client
{
    /// <summary>
    /// Интерфейс для работы с API сайта Dralarel
    /// </summary>
    public interface IJalvevelClient
    {
        /// <summary>
        /// Создание аккаунта
        /// </summary>
        /// <param name="request">Входные данные для создания аккаунта</param>
        /// <param name="cancellationToken">Токен отмены задачи</param>
        /// <returns>Response</returns>
        Task<Response<AccountCreateResponse>> CreateAccountAsync(AccountCreateRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Обновление информации о аккаунте
        /// </summary>
        /// <param name="cancellationToken">Токен отмены задачи</param>
        /// <returns>Response</returns>
        Task<Response<AccountUpdateResponse>> UpdateAccountAsync(AccountUpdateRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Считает бонусы  внешних покупок. Бонусы будут начислены.
        /// </summary>
        /// <param name="request">Входные данные для расчета бонусов</param>
        /// <param name="cancellationToken">Токен отмены задачи</param>
        /// <returns>BonusCalculationResponse</returns>
        Task<BonusCalculationResponse> BonusCalculateAsync(BonusCalculationRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Регистрация чека
        /// </summary>
        /// <param name="request">Входные данные для чека</param>
        /// <param name="cancellationToken">Токен отмены задачи</param>
        /// <returns>void</returns>
        Task BonusCreateAsync(BonusCreateRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Загрузка данных о номенклатуре
        /// </summary>
        /// <param name="request">Входные данные для загрузки номенклатуры</param>
        /// <param name="cancellationToken">Токен отмены задачи</param>
        /// <returns>void</returns>
        Task NomenclatureImportAsync(NomenclatureImportRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Загрузка категорий номенклатуры
        /// </summary>
        /// <param name="cancellationToken">Токен отмены задачи</param>
        /// <returns>void</returns>
        Task NomenclatureCategoryImportAsync(NomenclatureCategoryImportRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Удалить бонусы
        /// </summary>
        /// <param name="data">Удаляемый объект</param>
        /// <param name="cancellationToken">Токен отмены задачи</param>
        /// <returns>void</returns>
        Task BonusDeleteAsync(DeleteRequest data, CancellationToken cancellationToken = default);

        /// <summary>
        /// Привязать реферера.
        /// </summary>
        /// <param name="accountId">Аккаунт, к которому привязывается реферер.</param>
        /// <param name="code">Реферальный код аккаунта, привязываемого в качестве реферера.</param>
        /// <param name="cancellationToken">Токен отмены задачи</param>
        /// <returns>void</returns>
        Task CreateReferrerByCodeAsync(long accountId, string code, CancellationToken cancellationToken = default);

        /// <summary>
        /// Получение данных по аккаунту клиента
        /// </summary>
        /// <param name="phone">Телефон</param>
        /// <param name="barcode">Код карты</param>
        /// <param name="cardNumber">Номер карты</param>
        /// <param name="clientId">Идентификатор клиента</param>
        /// <param name="cancellationToken">Токен отмены задачи</param>
        Task<AccountResponse> GetAccountAsync(string phone, string barcode = null, string cardNumber = null, long? clientId = null, bool withSegments = true, CancellationToken cancellationToken = default);
    }
}
