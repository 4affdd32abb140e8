/*
 * Carries the values of a customer registration form; as a record it compares by value, the ?
 * marks on strings are annotations only, and Birthday may be empty.
 */
using System;
using Jalvevel.Api.Client;
using Resto.Front.Api.Jalvevel.UI.ViewModel.Base;

namespace Resto.Front.Api.Jalvevel.UI.ViewModel
{
    internal record CustomerRegistrationFormResult
    {
        public string? Phone { get; set; }
        public string? Email { get; set; }
        public DateTime? Birthday { get; set; }
        public string? ReferalCode { get; set; }
        public string Name { get; set; }
        public string Comment { get; set; }
        public bool IsConsentSms { get; set; }
        public bool IsConsentAdvertising { get; set; }
        public string? Gender { get; set; }
    }
}
