/*
 * Integration tests that resolve the Jalvevel client from its dependency-injection registration
 * and run it against a LoyaltyServer on a free port. xUnit builds a new class instance for each
 * test, so each test gets its own server and Dispose stops it afterwards. The tests create
 * accounts with distinct phones and move balances with credit, debit and delete operations. They
 * also import categories and products, and check that not-found, validation, wrong-key and
 * non-JSON gateway replies come back as typed exceptions carrying the status code.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Jalvevel.Api.Client;
using Jalvevel.Api.Client.Enums;
using Jalvevel.Api.Client.Models;
using Jalvevel.Api.Client.Models.Account;
using Jalvevel.Api.Client.Models.Bonus;
using Jalvevel.Api.Client.Models.Nomenclature;
using LoyaltyService;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Jalvevel.Tests
{
    public class ClientTests : IDisposable
    {
        private const string Key = "client-test-key";
        /// <summary>
        /// The server accepts Key, and the client below is built with the same key; building a
        /// client with any other key gives the 401 checked in the error test.
        /// </summary>
        private readonly LoyaltyServer _server = LoyaltyServer.StartOnFreePort(Key);
        private readonly IJalvevelClient _client;

        public ClientTests()
        {
            _client = CreateClient(_server.BaseAddress, Key);
        }

        public void Dispose() => _server.Dispose();

        /// <summary>
        /// Shared with PluginHarness. Each call builds a new ServiceCollection and provider, so
        /// clients with different hosts or keys don't share registration.
        /// </summary>
        internal static IJalvevelClient CreateClient(string host, string key)
            => new ServiceCollection().AddJalvevelClient(host, key).BuildServiceProvider().GetRequiredService<IJalvevelClient>();

        private Task<Response<AccountCreateResponse>> Create(string phone, string name, string referCode = null)
            => _client.CreateAccountAsync(new AccountCreateRequest { Phone = phone, Name = name, Email = name + "@mail.test", Gender = Gender.F, ReferCode = referCode });

        /// <summary>
        /// Single() throws unless the account has exactly one bonus-unit balance, so the test fails
        /// loudly if the service returns more.
        /// </summary>
        private async Task<decimal> Balance(long id)
            => (await _client.GetAccountAsync(null, clientId: id)).Data.BonusUnitBalances.Single().Balance;

        /// <summary>
        /// The external id together with the system "TEST" identifies the operation, and the delete
        /// test later uses that pair to remove it.
        /// </summary>
        private static BonusCreateRequest Operation(string id, long accountId)
            => BonusCreateRequest.Create(id, accountId, "TEST").SetStore("1", "Store").SetOperator("2", "Cashier");

        [Fact]
        public async Task CreatedAccountIsFoundByPhoneBarcodeAndNumber()
        {
            var created = (await Create("+79990000001", "Anna")).Data;

            var byPhone = (await _client.GetAccountAsync("+79990000001")).Data;
            var byBarcode = (await _client.GetAccountAsync(null, barcode: created.Barcode)).Data;
            var byNumber = (await _client.GetAccountAsync(null, cardNumber: created.Number)).Data;

            Assert.All(new[] { byPhone, byBarcode, byNumber }, a => Assert.Equal(created.Id, a.Id));
            Assert.Equal("Anna", byPhone.ClientName);
            Assert.Equal("Anna@mail.test", byPhone.User.Email);
            Assert.Equal("f", byPhone.Gender);
            Assert.NotNull(byPhone.Segments);
        }

        [Fact]
        public async Task UpdateChangesTheAccount()
        {
            var id = (await Create("+79990000002", "Boris")).Data.Id;

            var updated = await _client.UpdateAccountAsync(new AccountUpdateRequest
            {
                Id = id, Phone = "+79990000003", ClientName = "Boris B", Gender = Gender.M, Birthday = new DateTime(1990, 5, 1), ConsentSms = true
            });

            Assert.Equal("Boris B", updated.Data.ClientName);
            var account = (await _client.GetAccountAsync("+79990000003")).Data;
            Assert.Equal(id, account.Id);
            Assert.Equal(new DateTime(1990, 5, 1), account.Birthday);
            Assert.True(account.ConsentSms);
        }

        [Fact]
        public async Task ReferrerIsLinkedByCode()
        {
            var referrer = (await Create("+79990000004", "Vera")).Data;
            var guest = (await Create("+79990000005", "Gleb")).Data;

            await _client.CreateReferrerByCodeAsync(guest.Id, referrer.ReferCode);

            Assert.Equal("Vera", (await _client.GetAccountAsync("+79990000005")).Data.ReferrerAccount.ClientName);
        }

        [Fact]
        public async Task CalculationGivesAccrualAndTheMostToSpend()
        {
            // The account is seeded with 30 bonus points through a real credit operation. The two
            // calculations then run against that balance.
            var id = (await Create("+79990000006", "Dina")).Data.Id;
            await _client.BonusCreateAsync(Operation("seed", id).SetCreditBonusProgram(30m));
            var request = BonusCalculationRequest.Create(id, "TEST").SetStore("1", "Store").SetCreditBonusProgram();
            request.AddOrderPosition(Guid.NewGuid(), 100m, 2m);

            // The same request object is sent twice, first as credit and then after
            // SetDebitBonusProgram. Debit's BalanceAfter of 0 from the seeded 30 shows that the
            // credit calculation stored nothing.
            var credit = await _client.BonusCalculateAsync(request);
            var debit = await _client.BonusCalculateAsync(request.SetDebitBonusProgram());

            // Worked figures for one position at 100 × 2 = 200. Credit accrues 10, taking 30 to
            // 40. The receipt discount of 6 over two units gives 100 − 3 = 97 per unit. Debit
            // offers the whole balance of 30 and leaves 0.
            Assert.Equal(OperationType.Credit, credit.BonusProgram.OperationType);
            Assert.Equal(10m, credit.BonusProgram.BonusValue);
            Assert.Equal(40m, credit.BonusProgram.BalanceAfter);
            Assert.Equal(6m, credit.ReceiptDiscount);
            Assert.Equal(97m, credit.Positions.Single().DiscountedPrice);
            Assert.Equal(OperationType.Debit, debit.BonusProgram.OperationType);
            Assert.Equal(30m, debit.BonusProgram.BonusValue);
            Assert.Equal(0m, debit.BonusProgram.BalanceAfter);
        }

        [Fact]
        public async Task CreditDebitAndDeleteMoveTheBalance()
        {
            var id = (await Create("+79990000007", "Egor")).Data.Id;

            // Balance trace: credit 50 gives 50, debit 20 gives 30, and deleting the debit by its
            // external id restores 50.
            await _client.BonusCreateAsync(Operation("order-1", id).SetCreditBonusProgram(50m));
            Assert.Equal(50m, await Balance(id));
            await _client.BonusCreateAsync(Operation("order-2", id).SetDebitBonusProgram(20m));
            Assert.Equal(30m, await Balance(id));
            await _client.BonusDeleteAsync(new DeleteRequest { ExternalSystem = "TEST", ExternalId = "order-2" });
            Assert.Equal(50m, await Balance(id));
        }

        [Fact]
        public async Task CategoriesAndProductsAreImported()
        {
            var parent = Guid.NewGuid();
            var child = Guid.NewGuid();
            await _client.NomenclatureCategoryImportAsync(new NomenclatureCategoryImportRequest
            {
                Categories = new[] { new Category { Uuid = parent, Name = "Drinks" }, new Category { Uuid = child, ParentCategoryUuid = parent, Name = "Tea" } }
            });
            await _client.NomenclatureImportAsync(new NomenclatureImportRequest
            {
                Nomenclatures = new[] { new Nomenclature { Uuid = Guid.NewGuid(), CategoryUuid = child, Name = "Green tea", SalePrice = 15000m } }
            });

            // Checks the server's stored state directly. The child category counts separately from
            // its parent, and the sale price survives as 15000 in the raw stored fields.
            Assert.Equal(2, _server.Categories.Count);
            Assert.Equal(15000m, (decimal)_server.Nomenclatures.Values.Single()["sale_price"]);
        }

        [Fact]
        public async Task ErrorStatusesBecomeExceptions()
        {
            // An unknown phone and an unknown operation id both map to the not-found exception.
            await Assert.ThrowsAsync<JalvevelNotFoundException>(() => _client.GetAccountAsync("+79995555555"));
            await Assert.ThrowsAsync<JalvevelNotFoundException>(() => _client.BonusDeleteAsync(new DeleteRequest { ExternalSystem = "TEST", ExternalId = "none" }));

            await Create("+79990000008", "Zhanna");
            // A second account with the same phone is rejected with 422, and the message starts
            // with the offending field in brackets.
            var duplicate = await Assert.ThrowsAsync<JalvevelResponseException>(() => Create("+79990000008", "Zoya"));
            Assert.Equal(422, duplicate.ResponseCode);
            Assert.StartsWith("[phone] ", duplicate.Message);

            var wrongKey = await Assert.ThrowsAsync<JalvevelResponseException>(() => CreateClient(_server.BaseAddress, "wrong").GetAccountAsync("+79990000008"));
            Assert.Equal(401, wrongKey.ResponseCode);

            // A gateway in front of the service answers with its own page.
            var gateway = new TcpListener(IPAddress.Loopback, 0);
            gateway.Start();
            var answer = Task.Run(() =>
            {
                using var connection = gateway.AcceptTcpClient();
                var stream = connection.GetStream();
                var reader = new StreamReader(stream);
                // Reads header lines until the blank line that ends them; ReadLine also gives null
                // at the end of the stream, which stops the loop too.
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                // A fixed 502 reply with an HTML body instead of JSON. Content-Length 24 is
                // exactly the length of "<html>Bad Gateway</html>" (6 + 11 + 7).
                var page = Encoding.ASCII.GetBytes("HTTP/1.1 502 Bad Gateway\r\nContent-Type: text/html\r\nContent-Length: 24\r\nConnection: close\r\n\r\n<html>Bad Gateway</html>");
                stream.Write(page, 0, page.Length);
            });
            var badGateway = await Assert.ThrowsAsync<JalvevelResponseException>(() => CreateClient($"http://127.0.0.1:{((IPEndPoint)gateway.LocalEndpoint).Port}/", Key).GetAccountAsync("+79990000008"));
            // The client still turns the non-JSON reply into a JalvevelResponseException with the
            // HTTP status and the message "Bad Gateway".
            Assert.Equal(502, badGateway.ResponseCode);
            Assert.Equal("Bad Gateway", badGateway.Message);
            // Awaiting the gateway task surfaces any exception thrown inside it, and stopping the
            // listener releases the port.
            await answer;
            gateway.Stop();
        }
    }
}
