using System;
using System.Text.RegularExpressions;
using Resto.Front.Api.Attributes.JetBrains;

namespace Resto.Front.Api.Jalvevel.Helpers
{
    /// <summary>
    /// Input checks used by the entry dialogs; apart from ValidateEmail, a null input makes
    /// Regex.Match throw ArgumentNullException.
    /// </summary>
    internal static class ValidationUtils
    {
        /// <summary>
        /// Проверяет корректность ввода адреса электронной почты.
        /// </summary>
        /// <param name="email">Проверяемый электронный адрес</param>
        /// <returns>Возвращает логическое значение True , если адрес корректный.
        /// Иначе возвращается логическое значение False.
        /// Также возвращается False, если <paramref name="email"/> является null.
        /// </returns>
        [Pure]
        public static bool ValidateEmail([CanBeNull] string email)
        {
            // Blank input is rejected before MailAddress is constructed.
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            try
            {
                new System.Net.Mail.MailAddress(email);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public static bool ValidateRefCode(string refcode)
        {

            // Exactly eight digits, for example "12345678"; "1234567" or "123456789" fail.
            var regex = new Regex(@"^(\d{8})$");
            return regex.Match(refcode).Success;
        }

        public static bool ValidatePhone(this string phone)
        {

            // Because of the "+" after the group, repeated prefixes such as "77" followed by ten
            // digits also match.
            var regex = new Regex(@"^((\+7|7|8)+([0-9]){10})$");
            return regex.Match(phone).Success;
        }

        public static bool ValidateCardNumber(this string card)
        {

            // One to twenty digits; an empty string fails.
            var regex = new Regex(@"^\d{1,20}$");
            return regex.Match(card).Success;
        }

        public static bool ValidateBarcode(this string barcode)
        {

            var regex = new Regex(@"^([0-9]){16}$");
            return regex.Match(barcode).Success;
        }
    }
}
