using System;
using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client.Models.Account {
    /// <summary>
    /// Информация по аккаунту клиента
    /// </summary>
    public class AccountResponseData {
        /// <summary>
        /// Идентификатор аккаунта
        /// </summary>
        [JsonPropertyName("id")]
        public long Id { get; set; }

        /// <summary>
        /// Комментарий
        /// </summary>
        [JsonPropertyName("comment")]
        public string Comment { get; set; }

        /// <summary>
        /// Пол
        /// </summary>
        [JsonPropertyName("gender")]
        public string Gender { get; set; }

        /// <summary>
        /// Дата создания
        /// </summary>
        [JsonPropertyName("created_at")]
        public DateTimeOffset CreatedAt { get; set; }

        /// <summary>
        /// Наименование канала
        /// </summary>
        [JsonPropertyName("client_name")]
        public string ClientName { get; set; }

        /// <summary>
        /// Реферальный код
        /// </summary>
        [JsonPropertyName("refer_code")]
        public string ReferCode { get; set; }

        /// <summary>
        /// Связанный аккаунт
        /// </summary>
        [JsonPropertyName("referrer_account")]
        public ReferrerAccount ReferrerAccount { get; set; }

        /// <summary>
        /// Согласие получать SMS
        /// </summary>
        [JsonPropertyName("consent_sms")]
        public bool ConsentSms { get; set; }

        /// <summary>
        /// Согласие получать рекламные материалы
        /// </summary>
        [JsonPropertyName("consent_advertising")]
        public bool ConsentAdvertising { get; set; }

        /// <summary>
        /// Номер аккаунта
        /// </summary>
        [JsonPropertyName("number")]
        public string Number { get; set; }

        /// <summary>
        /// Номер карты
        /// </summary>
        [JsonPropertyName("barcode")]
        public string Barcode { get; set; }

        /// <summary>
        /// Дата рождения
        /// </summary>
        [JsonPropertyName("birthday")]
        public DateTime? Birthday { get; set; }

        /// <summary>
        /// Данные о пользователей аккаунта
        /// </summary>
        [JsonPropertyName("user")]
        public DataUser User { get; set; }

        /// <summary>
        /// Балансы бонусных единиц
        /// </summary>
        [JsonPropertyName("bonus_unit_balances")]
        public BonusUnitBalance[] BonusUnitBalances { get; set; }

        /// <summary>
        /// Сегменты
        /// </summary>
        [JsonPropertyName("segments")]
        public Segment[] Segments { get; set; }

        /// <summary>
        /// Объекты сгорания баллов
        /// </summary>
        [JsonPropertyName("expire_bonus_scores")]
        public ExpireBonusScore[] ExpireBonusScores { get; set; }
    }
}
