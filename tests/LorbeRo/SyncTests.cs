using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using LorbeRo;
using LorbeRo.Common;
using Xunit;

namespace Back.Tests.LorbeRo
{
    public class SyncTests
    {
        class SyncPull : Pull { }

        static readonly string Url = Stub.Server.BaseUrl;
        const string Text = "Code|Name\r\n1007|Sharma Medicals\r\n";

        [Fact]
        public async Task Push_uploads_compressed_and_encrypted_and_the_service_reads_the_same_text()
        {
            // Forget clears what the stub recorded for the path, so Received returns only this
            // test's upload.
            Stub.Forget("api/v2/EdxUploads/Products");
            Assert.True(await new Push().Products(Url, "V1", "U1", "pw", Encoding.UTF8.GetBytes(Text)));
            // The stub undoes the upload's encoding, so the text must equal the bytes handed to
            // Push.
            Assert.Equal(new[] { Text }, Stub.Received("api/v2/EdxUploads/Products", "cy"));
        }

        [Fact]
        public async Task Statements_and_SSOrders_go_unprocessed()
        {
            Stub.Forget("api/v2/EdxUploads/Statements");
            Stub.Forget("api/v2/EdxUploads/SSOrders");
            await new Push().Statements(Url, "V1", "U1", "pw", Encoding.UTF8.GetBytes("statement"));
            await new Push().SSOrders(Url, "V1", "U1", "pw", Encoding.UTF8.GetBytes(Text));
            Assert.Equal(new[] { "statement" }, Stub.Received("api/v2/EdxUploads/Statements", "txt"));
            Assert.Equal(new[] { Text }, Stub.Received("api/v2/EdxUploads/SSOrders", "txt"));
        }

        [Fact]
        public async Task Customers_of_the_Smart_developer_take_the_Smart_route()
        {
            Stub.Forget("api/SmartUploads/Customers");
            // Nothing listens at this URL, yet the upload reaches the stub. For this developer the
            // address comes from elsewhere, and the name matches whatever its case.
            await new Push().Customers("http://127.0.0.1:1/", "sMaRt", "U1", "pw", Encoding.UTF8.GetBytes(Text));
            Assert.Equal(new[] { Text }, Stub.Received("api/SmartUploads/Customers", "cy"));
        }

        [Fact]
        public async Task Completion_reaches_UploadCompleted_with_the_UserState_and_without_subscribers_an_error_throws()
        {
            // UserState reaches the event arguments unchanged.
            var push = new Push { UserState = "Customers|7" };
            RequestCompleteEventArgs completed = null;
            push.UploadCompleted += (sender, e) => completed = e;
            await push.Customers(Url, "V1", "U1", "pw", Encoding.UTF8.GetBytes(Text));
            Assert.Equal("Customers|7", completed.UserState);
            Assert.Equal(HttpStatusCode.OK, completed.HttpResponse.StatusCode);

            // Empty bytes with a subscriber arrive as a 500 response in the event. Without one,
            // the same input throws.
            await push.Customers(Url, "V1", "U1", "pw", new byte[0]);
            Assert.Equal(HttpStatusCode.InternalServerError, completed.HttpResponse.StatusCode);

            var error = await Assert.ThrowsAnyAsync<Exception>(() => new Push().Customers(Url, "V1", "U1", "pw", new byte[0]));
            Assert.Contains("Improper File!", error.Message);
        }

        [Fact]
        public void Pull_reads_encoded_and_plain_answers_and_a_confirmed_batch_is_not_served_again()
        {
            // One answer is stored encoded and one plain. Both must come back as the same readable
            // text.
            Stub.Pending("SalesOrders", "B1.txt", "BatchId|Item\nB1|Paracetamol");
            Stub.Pending("Invoices", "B2.plain", "BatchId|Amount\nB2|10");
            var pull = new SyncPull();
            Assert.Equal("BatchId|Item\nB1|Paracetamol", Encoding.UTF8.GetString(pull.SalesOrders(Url, "V1", "U1", "pw")));
            Assert.Equal("BatchId|Amount\nB2|10", Encoding.UTF8.GetString(pull.Invoices(Url, "V1", "U1", "pw")));

            // Confirming B1 stops only SalesOrders from serving it. Invoices keeps B2 until B2 is
            // confirmed.
            pull.ConfirmDownload(Url, "V1", "B1");
            Assert.Empty(pull.SalesOrders(Url, "V1", "U1", "pw"));
            Assert.NotEmpty(pull.Invoices(Url, "V1", "U1", "pw"));
            // B2 is confirmed so no later test is served it.
            pull.ConfirmDownload(Url, "V1", "B2");
        }

        [Fact]
        public void GetUrl_asks_the_registry_and_falls_back_when_it_fails()
        {
            Assert.Equal(Url, CommonUtils.GetUrl("InfoSyncUpload"));
            // The proxy points at a free port with nothing behind it, so the lookup fails and
            // GetUrl returns its fallback address.
            Stub.UseProxy("http://127.0.0.1:" + Stub.FreePort() + "/");
            try
            {
                Assert.Equal("http://sync.central.example/", CommonUtils.GetUrl("InfoSyncUpload"));
            }
            finally
            {
                // Restored in finally, or every later GetUrl call would fail.
                Stub.UseProxy(Url);
            }
        }

        [Fact]
        public void Settings_come_from_PromptERP_exe_config()
        {
            Assert.Equal("|", CommonUtils.GetSetting("delimiter"));
            // A key missing from the config returns the given default.
            Assert.Equal("fallback", CommonUtils.GetSetting("NoSuchKey", "fallback"));
            Assert.Equal("http://127.0.0.1:8080/", CommonUtils.GetBaseUrl());
        }

        [Fact]
        public void Processed_bytes_round_trip_through_the_reverse_routine()
        {
            var uploads = new global::LorbeRo.EdxUploads.EdxUploads(Url);
            // This overload encodes the bytes and leaves the headers on uploads. Only with those
            // headers copied can the reverse overload decode.
            var sent = CommonUtils.GetProcessedByteArray(uploads, Encoding.UTF8.GetBytes(Text));
            Assert.NotEqual(Text, Encoding.UTF8.GetString(sent));
            using (var carrier = new HttpResponseMessage())
            {
                foreach (var header in uploads.Headers) carrier.Headers.TryAddWithoutValidation(header.Key, header.Value);
                Assert.Equal(Text, Encoding.UTF8.GetString(CommonUtils.GetProcessedByteArray(sent, carrier.Headers)));
            }
            // A response with no headers leaves the bytes untouched.
            using (var plain = new HttpResponseMessage())
                Assert.Equal(Text, Encoding.UTF8.GetString(CommonUtils.GetProcessedByteArray(Encoding.UTF8.GetBytes(Text), plain.Headers)));
        }
    }
}
