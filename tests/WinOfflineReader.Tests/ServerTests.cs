using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using WinOfflineReader.Commands;
using WinOfflineReader.Json;
using WinOfflineReader.Services;
using WinOfflineReader.Utils;
using Xunit;

namespace WinOfflineReader.Tests
{
    public class ServerTests
    {
        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Answers one request with answer and returns the form fields it carried.
        /// </summary>
        private static async Task<NameValueCollection> AnswerOnce(HttpListener listener, string answer)
        {
            HttpListenerContext context = await listener.GetContextAsync();
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            return HttpUtility.ParseQueryString(body);
        }

        private static async Task<T> Within<T>(Task<T> task)
        {
            Task done = await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(15)));
            Assert.True(done == task, "no answer in time");
            return await task;
        }

        [Fact]
        public async Task LoginPostCarriesTheNamesAndValuesAndTheAnswerArrivesParsed()
        {
            string prefix = "http://127.0.0.1:" + FreePort() + "/";
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                Task<NameValueCollection> request = AnswerOnce(listener, "{\"S\":\"1\",\"TimeStamp\":\"1700000000.25\",\"Data\":{\"ID\":\"42\",\"InstitutionId\":\"7\"}}");
                TaskCompletionSource<AuthResponseJParser> arrived = new TaskCompletionSource<AuthResponseJParser>();
                RESTService.AuthCompletedEventHandler handler = answer => arrived.TrySetResult(answer);
                RESTService.Instance.AuthCompletedEvent += handler;
                try
                {
                    string[] values = { "en_IN", "device-1", "1", "7.4.7", "reader@example.com", "p&ss=word" };
                    RESTService.Instance.HttpPost(prefix + "webcall/login", APIsConstants.APIsLoginParaName, values);

                    NameValueCollection form = await Within(request);
                    AuthResponseJParser parsed = await Within(arrived.Task);

                    for (int i = 0; i < values.Length; i++)
                    {
                        Assert.Equal(values[i], form[APIsConstants.APIsLoginParaName[i]]);
                    }
                    Assert.Equal("1", parsed.S);
                    Assert.Equal("1700000000.25", parsed.TimeStamp);
                    Assert.Equal("42", parsed.Data.ID);
                }
                finally
                {
                    RESTService.Instance.AuthCompletedEvent -= handler;
                }
            }
        }

        [Fact]
        public async Task LoginPostWithNoServerRaisesTheEventWithNull()
        {
            TaskCompletionSource<AuthResponseJParser> arrived = new TaskCompletionSource<AuthResponseJParser>();
            RESTService.AuthCompletedEventHandler handler = answer => arrived.TrySetResult(answer);
            RESTService.Instance.AuthCompletedEvent += handler;
            try
            {
                RESTService.Instance.HttpPost("http://127.0.0.1:" + FreePort() + "/webcall/login", APIsConstants.APIsLoginParaName, new string[] { "en_IN" });

                Assert.Null(await Within(arrived.Task));
            }
            finally
            {
                RESTService.Instance.AuthCompletedEvent -= handler;
            }
        }

        [Fact]
        public async Task TenantLoginAnswerGoesOnlyToTheTenantEvent()
        {
            string prefix = "http://127.0.0.1:" + FreePort() + "/";
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                Task<NameValueCollection> request = AnswerOnce(listener, "{\"STATUS\":\"200\",\"Data\":{\"TOKEN\":\"a.b.c\",\"UserData\":{\"ID\":\"9\"}}}");
                TaskCompletionSource<AuthResponse_ScholarJParser> arrived = new TaskCompletionSource<AuthResponse_ScholarJParser>();
                bool genericRaised = false;
                RESTService.AuthCompletedEvent_Scholar scholarHandler = answer => arrived.TrySetResult(answer);
                RESTService.AuthCompletedEventHandler genericHandler = answer => genericRaised = true;
                // AuthenticateUserCommand subscribes the generic event in every flow.
                RESTService.Instance.AuthCompletedEventScholar += scholarHandler;
                RESTService.Instance.AuthCompletedEvent += genericHandler;
                try
                {
                    RESTService.Instance.HttpPost(prefix + "account/v1/login?userData=true", APIsConstants.APIsLoginParaNameScholar, new string[] { "reader@example.com", "secret", "12" });

                    NameValueCollection form = await Within(request);
                    AuthResponse_ScholarJParser parsed = await Within(arrived.Task);
                    await Task.Delay(300);

                    Assert.Equal("12", form["tenantId"]);
                    Assert.Equal("200", parsed.STATUS);
                    Assert.Equal("9", parsed.Data.UserData.ID);
                    Assert.False(genericRaised);
                }
                finally
                {
                    RESTService.Instance.AuthCompletedEventScholar -= scholarHandler;
                    RESTService.Instance.AuthCompletedEvent -= genericHandler;
                }
            }
        }

        private class ProbeCommand : AbstractCommand
        {
            public override void execute()
            {
            }
        }

        [Fact]
        public void NotifyErrorMapsKnownCodesEmptyCodesAndPassesOthersThrough()
        {
            ProbeCommand command = new ProbeCommand();
            string shown = null;
            command.ErrorEvent += msg => shown = msg;

            command.notifyError(ErrorType.DEVICE_LIMIT_EXCEEDED1);
            Assert.Equal(WinOfflineReader.Properties.Resources.Device_limit_exceeded, shown);

            command.notifyError("");
            Assert.Equal(WinOfflineReader.Properties.Resources.Error_Unknown, shown);

            command.notifyError("SOME_NEW_CODE");
            Assert.Equal("SOME_NEW_CODE", shown);
        }

        [Fact]
        public void LoginPasswordEncryptionRoundTripsAndRefusesTheWrongKey()
        {
            string cipher = AESEncryption.Instance.Encrypt("pässword 1", "key-one");

            Assert.NotEqual("pässword 1", cipher);
            Assert.Equal("pässword 1", AESEncryption.Instance.Decrypt(cipher, "key-one", "CBC", true));
            Assert.ThrowsAny<CryptographicException>(() => AESEncryption.Instance.Decrypt(cipher, "key-two", "CBC", true));
        }

        [Fact]
        public void BlankPreEntitlementValueDecryptsToNull()
        {
            // ReadPreEntitlementCommand falls back from info8b to info8a when it decrypts to null.
            Assert.Null(AESEncryption.Instance.Decrypt("", "key-one", "CBC", true));
        }

        [Fact]
        public void KeyFileHidesTheKeyAndGivesItBackOnlyWithItsPassword()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                string key = NIKey.GenerateKey();
                SymetricDEncrypt.elsFileEncrypt(key, path, "file-password");

                Assert.DoesNotContain(key, Encoding.UTF8.GetString(File.ReadAllBytes(path)));
                Assert.Equal(key, SymetricDEncrypt.elsFileDecrypt(path, "file-password"));
                Assert.ThrowsAny<CryptographicException>(() => SymetricDEncrypt.elsFileDecrypt(path, "other-password"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void BookFileEncryptionRoundTrips()
        {
            string plain = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string encrypted = plain + ".enc";
            string decrypted = plain + ".dec";
            try
            {
                byte[] book = new byte[70000];
                new Random(3).NextBytes(book);
                Encoding.ASCII.GetBytes("%PDF-1.7").CopyTo(book, 0);
                File.WriteAllBytes(plain, book);

                SymetricDEncrypt.EncryptFile(plain, encrypted, "device-key");
                SymetricDEncrypt.DecryptImgFile(encrypted, decrypted, "device-key");

                Assert.NotEqual("%PDF-", Encoding.ASCII.GetString(File.ReadAllBytes(encrypted), 0, 5));
                Assert.Equal(book, File.ReadAllBytes(decrypted));
            }
            finally
            {
                File.Delete(plain);
                File.Delete(encrypted);
                File.Delete(decrypted);
            }
        }

        [Fact]
        public void BookDescriptionsAreStrippedToPlainText()
        {
            Assert.Equal("Salt & pepper B", ConvertToPlainText.StripHTML("<p>Salt &amp; <b>pepper</b></p><script>x()</script><p>B</p>"));
            Assert.Equal("", ConvertToPlainText.StripHTML(null));
        }
    }
}
