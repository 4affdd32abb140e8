/*
 * Holds a customer's loyalty profile as a serializable record: identity, card, contact, referral
 * and consent data, plus segment names that SegmentsString flattens for display.
 */
using System;

namespace Resto.Front.Api.Jalvevel
{
    [Serializable]
    public record Customer
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string CardNumber { get; set; }

        public string CardBarcode { get; set; }

        public string Phone { get; set; }

        public string Gender { get; set; }

        public string ReferalCode { get; set; }

        public string RefererName { get; set; }

        public string Comment { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Joins segments with "; ", so {"A", "B"} gives "A; B". A null array gives an empty string
        /// instead of throwing.
        /// </summary>
        public string SegmentsString => Segments != null ? string.Join("; ", Segments) : "";

        public string[] Segments { get; set; }

        public DateTime? Birthday { get; set; }

        public bool IsConsentSms { get; set; }

        public bool IsConsentAdvertising { get; set; }
    }
}
