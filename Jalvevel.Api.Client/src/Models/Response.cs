/*
 * Generic JSON envelope; the payload sits under data.
 */
using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client.Models
{
    public class Response<T> where T : class
    {
        [JsonPropertyName("data")]
        public T? Data { get; set; }
    }
}
