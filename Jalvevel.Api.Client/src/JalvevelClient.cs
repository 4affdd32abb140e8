/*
 * Talks to the loyalty program HTTP API as a typed client registered by AddJalvevelClient, which
 * gives every HttpClient it creates the same base address and bearer key. Each public method
 * builds a relative endpoint URI, plus a request object for body calls, and hands them to a
 * private GetAsync, PostAsync, PutAsync or DeleteAsync helper. The helpers send JSON as UTF-8,
 * then read the whole response body as a string. That body always goes through
 * ThrowExceptionIfNotSuccessStatus, so every failure status becomes an exception; helpers with a
 * result type deserialize the body only after that check passes.
 */
using Microsoft.Extensions.DependencyInjection;
using Jalvevel.Api.Client.Extensions;
using Jalvevel.Api.Client.Models;
using Jalvevel.Api.Client.Models.Account;
using Jalvevel.Api.Client.Models.Bonus;
using Jalvevel.Api.Client.Models.Errors;
using Jalvevel.Api.Client.Models.Nomenclature;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Jalvevel.Api.Client;

public static class JalvevelClientDependencyInjection
{
    /// <summary>
    /// The configure delegate runs each time a client is built, so a host that is not an absolute
    /// URI makes new Uri throw when IJalvevelClient is resolved, not during registration. Every
    /// endpoint path starts with a slash, so only the scheme, host and port of host take part in
    /// requests; a path inside host is replaced.
    /// </summary>
    public static IServiceCollection AddJalvevelClient(this IServiceCollection services, string host, string apiKey)
    {
        services.AddHttpClient<IJalvevelClient, JalvevelClient>(client =>
        {
            client.BaseAddress = new Uri(host);
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", apiKey);
        });

        return services;
    }
}

internal class JalvevelClient : IJalvevelClient
{
    private readonly HttpClient _httpClient;

    public JalvevelClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// Sends phone, barcode and cardNumber only when they are not blank, and clientId only when it
    /// has a value; withSegments adds with[0]=segments. For phone "123" alone the query is
    /// phone=123&amp;with[0]=segments, with the brackets URL-encoded. With every filter empty and
    /// withSegments false the URI ends in a bare question mark.
    /// </summary>
    public async Task<AccountResponse> GetAccountAsync(string phone, string? barcode = null, string? cardNumber = null, long? clientId = null, bool withSegments = true, CancellationToken cancellationToken = default)
    {
        // An empty parsed collection whose ToString joins the added pairs as key=value with
        // ampersands, URL-encoding keys and values.
        var query = HttpUtility.ParseQueryString(string.Empty);
        if (!string.IsNullOrWhiteSpace(phone)) query.Add("phone", phone);
        if (!string.IsNullOrWhiteSpace(barcode)) query.Add("barcode", barcode);
        if (!string.IsNullOrWhiteSpace(cardNumber)) query.Add("number", cardNumber);
        if (clientId.HasValue) query.Add("id", clientId.ToString());
        if (withSegments) query.Add("with[0]", "segments");

        var uri = new Uri("/program-api/loyalty/account?" + query, UriKind.Relative);

        // A 404 arrives as JalvevelNotFoundException, never as a null result.
        return await GetAsync<AccountResponse>(uri, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Create posts and update puts to the same account path; both unwrap the payload from the data
    /// envelope of Response&lt;T&gt;.
    /// </summary>
    public Task<Response<AccountCreateResponse>> CreateAccountAsync(AccountCreateRequest request, CancellationToken cancellationToken = default)
    {
        var uri = new Uri("/program-api/loyalty/account", UriKind.Relative);
        return PostAsync<Response<AccountCreateResponse>, AccountCreateRequest>(uri, request, cancellationToken);
    }

    public Task<Response<AccountUpdateResponse>> UpdateAccountAsync(AccountUpdateRequest request, CancellationToken cancellationToken = default)
    {
        var uri = new Uri("/program-api/loyalty/account", UriKind.Relative);
        return PutAsync<Response<AccountUpdateResponse>, AccountUpdateRequest>(uri, request, cancellationToken);
    }

    public Task CreateReferrerByCodeAsync(long accountId, string code, CancellationToken cancellationToken = default)
    {
        // code is escaped, so characters such as & or # stay part of its value.
        var uri = new Uri($"/program-api/loyalty/account/referrer/code?account_id={accountId}&refer_code={Uri.EscapeDataString(code)}", UriKind.Relative);

        // The null body picks the result-less PostAsync, which sends no content; object? only
        // fills the type parameter.
        return PostAsync<object?>(uri, null, cancellationToken);
    }

    /// <summary>
    /// The only bonus call with a result; create and delete report just success or an exception.
    /// </summary>
    public Task<BonusCalculationResponse> BonusCalculateAsync(BonusCalculationRequest request, CancellationToken cancellationToken = default)
    {
        var uri = new Uri("/program-api/loyalty/sale/bonus/calc", UriKind.Relative);
        return PostAsync<BonusCalculationResponse, BonusCalculationRequest>(uri, request, cancellationToken);
    }

    public Task BonusCreateAsync(BonusCreateRequest request, CancellationToken cancellationToken = default)
    {
        var uri = new Uri("/program-api/loyalty/sale/bonus/create", UriKind.Relative);
        // With two arguments this resolves to the result-less PostAsync, so the response body is
        // read only to build an error message.
        return PostAsync(uri, request, cancellationToken);
    }

    public Task BonusDeleteAsync(DeleteRequest data, CancellationToken cancellationToken = default)
    {
        var uri = new Uri("/program-api/loyalty/sale/bonus/delete", UriKind.Relative);
        // The DeleteRequest travels as the JSON body of an HTTP DELETE.
        return DeleteAsync(uri, data, cancellationToken);
    }

    public Task NomenclatureImportAsync(NomenclatureImportRequest request, CancellationToken cancellationToken = default)
    {
        var uri = new Uri("/program-api/loyalty/nomenclature/import", UriKind.Relative);
        return PostAsync(uri, request, cancellationToken);
    }

    public Task NomenclatureCategoryImportAsync(NomenclatureCategoryImportRequest request, CancellationToken cancellationToken = default)
    {
        var uri = new Uri("/program-api/loyalty/nomenclature/category/import", UriKind.Relative);
        return PostAsync(uri, request, cancellationToken);
    }

    /// <summary>
    /// Nothing in the client calls this method.
    /// </summary>
    private void ValidateConfiguration()
    {
        if (string.IsNullOrWhiteSpace(_httpClient.BaseAddress.Host))
        {
            throw new InvalidOperationException("Укажите host в настройках!");
        }
    }

    /// <summary>
    /// Sends the GET, then lets ParseResponse check the status and deserialize.
    /// </summary>
    private async Task<T> GetAsync<T>(Uri uri, CancellationToken cancellationToken = default) where T : class
    {
        var httpResponse = await _httpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false);
        return await ParseResponse<T>(httpResponse, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Used where a typed result is expected; body is always serialized and sent as UTF-8
    /// application/json.
    /// </summary>
    private async Task<TResult> PostAsync<TResult, T>(Uri uri, T body, CancellationToken cancellationToken = default) 
        where TResult : class
        where T : class
    {
        var content = new StringContent(body.SerializeToJson(), Encoding.UTF8, "application/json");
        var response = await _httpClient.PostAsync(uri, content, cancellationToken).ConfigureAwait(false);
        return await ParseResponse<TResult>(response, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns no result: the body is read only so a failure status can become an exception
    /// carrying the server's message.
    /// </summary>
    private async Task PostAsync<T>(Uri uri, T? body, CancellationToken cancellationToken = default) 
        where T : class
    {
        HttpResponseMessage response;
        if (body != null)
        {
            var content = new StringContent(body.SerializeToJson(), Encoding.UTF8, "application/json");
            response = await _httpClient.PostAsync(uri, content, cancellationToken).ConfigureAwait(false);
        }
        else
            response = await _httpClient.PostAsync(uri, null, cancellationToken).ConfigureAwait(false);

        var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        ThrowExceptionIfNotSuccessStatus(response, responseBody);
    }

    /// <summary>
    /// Unlike the POST helpers, T has no class constraint. HttpClient.DeleteAsync has no content
    /// parameter, so a body needs an HttpRequestMessage with HttpMethod.Delete sent through
    /// SendAsync; without a body the plain DeleteAsync is used.
    /// </summary>
    private async Task DeleteAsync<T>(Uri uri, T? body, CancellationToken cancellationToken = default)
    {
        HttpResponseMessage response;
        if (body != null)
        {
            var content = new StringContent(body.SerializeToJson(), Encoding.UTF8, "application/json");
            var request = new HttpRequestMessage(HttpMethod.Delete, uri);
            request.Content = content;
            response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
        else
            response = await _httpClient.DeleteAsync(uri, cancellationToken).ConfigureAwait(false);

        var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        ThrowExceptionIfNotSuccessStatus(response, responseBody);
    }

    /// <summary>
    /// Same flow as the typed PostAsync, using PUT.
    /// </summary>
    private async Task<TResult> PutAsync<TResult, T>(Uri uri, T body, CancellationToken cancellationToken = default) 
        where TResult : class
        where T : class
    {
        var content = new StringContent(body.SerializeToJson(), Encoding.UTF8, "application/json");
        var response = await _httpClient.PutAsync(uri, content, cancellationToken).ConfigureAwait(false);
        return await ParseResponse<TResult>(response, cancellationToken).ConfigureAwait(false);
    }

    private static async Task<T> ParseResponse<T>(HttpResponseMessage httpResponse, CancellationToken cancellationToken)
        where T : class
    {
        if (httpResponse == null)
            throw new ArgumentNullException(nameof(httpResponse));

        // The body is read before the status check so the error path can use the server's message;
        // on success the same string is deserialized into T.
        var body = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        ThrowExceptionIfNotSuccessStatus(httpResponse, body);
        return body.DeserializeFromJson<T>();
    }

    /// <summary>
    /// Any non-success status becomes an exception, and 404 is split out as
    /// JalvevelNotFoundException.
    /// </summary>
    private static void ThrowExceptionIfNotSuccessStatus(HttpResponseMessage response, string body)
    {
        if (response.IsSuccessStatusCode) 
            return;

        // An error body that is empty or not JSON of the ErrorResponse shape, such as a gateway's
        // error page, leaves the status's reason phrase as the message.
        ErrorResponse? errorInfo = null;
        try
        {
            errorInfo = body.DeserializeFromJson<ErrorResponse>();
        }
        catch (JsonException)
        {
        }

        // No parsed error body gives ReasonPhrase; a parsed one without Validation gives its
        // Message; otherwise one line per field, so {"phone": ["required", "invalid"]} becomes
        // [phone] required; invalid, with lines joined by CRLF.
        var message = errorInfo == null ? response.ReasonPhrase : errorInfo.Validation == null ? errorInfo.Message : string.Join("\r\n", errorInfo.Validation.Select(s => "[" + s.Key + "] " + string.Join("; ", s.Value)).ToArray());
        // JalvevelNotFoundException does not derive from JalvevelResponseException and holds no
        // status code, so a catch for JalvevelResponseException alone misses 404s.
        if (response.StatusCode == HttpStatusCode.NotFound)
            throw new JalvevelNotFoundException(message);

        // Any other non-success status keeps its number, e.g. 422 becomes ResponseCode 422.
        throw new JalvevelResponseException(message, (int)response.StatusCode);
    }
}
