/*
 * Exercises the reader's login posts, error mapping, encryption helpers, HTML stripping and
 * offline-data sync against loopback HttpListener servers. FreePort picks a port; AnswerOnce or
 * Serve answers with fixed JSON and records the decoded form bodies; Within caps every wait at 15
 * seconds. Answers raised through RESTService's events are turned into awaitable tasks with
 * TaskCompletionSource, and each handler is removed in finally because the singleton keeps it.
 * ServerSyncTests builds a new database through DatabaseTest, seeds offline rows, runs SyncCommand
 * and checks both the requests sent and the ids written back.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using WinOfflineReader.Commands;
using WinOfflineReader.Json;
using WinOfflineReader.Managers;
using WinOfflineReader.Services;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using Xunit;

// The tests share the program's singletons (RESTService and its events, DBManager's path): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinOfflineReader.Tests
{
    public class ServerTests
    {
        /// <summary>
        /// Binding port 0 makes the OS choose a free port; the probe is stopped so an HttpListener
        /// or, in the no-server test, nothing at all can take it.
        /// </summary>
        internal static int FreePort()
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
            // Only one request is served; any further request to this listener gets no answer.
            HttpListenerContext context = await listener.GetContextAsync();
            string body;
            // The body is read before answering; ParseQueryString then decodes the form encoding,
            // so values such as p&ss=word compare as plain text.
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            // Closing the response completes it, which lets the client's read finish.
            context.Response.Close();
            return HttpUtility.ParseQueryString(body);
        }

        /// <summary>
        /// If the 15-second delay wins, the assertion fails with a message instead of hanging;
        /// awaiting the task again rethrows any exception it ended with.
        /// </summary>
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
                // The server starts waiting before the post, and its reply carries S, TimeStamp
                // and Data for the parsed answer to be checked against.
                Task<NameValueCollection> request = AnswerOnce(listener, "{\"S\":\"1\",\"TimeStamp\":\"1700000000.25\",\"Data\":{\"ID\":\"42\",\"InstitutionId\":\"7\"}}");
                // TrySetResult keeps a second raise of the event from throwing.
                TaskCompletionSource<AuthResponseJParser> arrived = new TaskCompletionSource<AuthResponseJParser>();
                RESTService.AuthCompletedEventHandler handler = answer => arrived.TrySetResult(answer);
                RESTService.Instance.AuthCompletedEvent += handler;
                try
                {
                    // Values line up by index with APIsLoginParaName; the & and = in the password
                    // only come back intact if the post form-encodes them.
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
                    // Removed even on failure, so later tests' posts do not complete this test's
                    // source.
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
                // The port was free a moment ago and nothing listens on it, so the connection
                // fails and the event is expected to carry null.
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
                // This answer uses the tenant shape: STATUS, a token and nested UserData.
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
                    // The third value is read back below as tenantId.
                    RESTService.Instance.HttpPost(prefix + "account/v1/login?userData=true", APIsConstants.APIsLoginParaNameScholar, new string[] { "reader@example.com", "secret", "12" });

                    NameValueCollection form = await Within(request);
                    AuthResponse_ScholarJParser parsed = await Within(arrived.Task);
                    // The scholar answer has arrived; this pause gives the generic event time to
                    // fire if it were going to, so the False check below means something.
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

        /// <summary>
        /// Its execute does nothing; it exists to reach AbstractCommand's notifyError and
        /// ErrorEvent.
        /// </summary>
        private class ProbeCommand : AbstractCommand
        {
            public override void execute()
            {
            }
        }

        [Fact]
        public async Task TenantLookupAsksForTheUserAndReportsTheServicesError()
        {
            string prefix = "http://127.0.0.1:" + FreePort() + "/";
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                // The server reports which user was asked for through the query string and replies
                // with a JSON Status 404 and message under a normal HTTP 200.
                Task<string> asked = Task.Run(async () =>
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    string userName = context.Request.QueryString["userName"];
                    byte[] bytes = Encoding.UTF8.GetBytes("{\"Status\":\"404\",\"Error\":{\"Message\":\"No such user\"}}");
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                    return userName;
                });
                // The plus sign in the address only survives if it is encoded in the query;
                // unencoded it would decode as a space.
                ScholarLoginCommand lookup = new ScholarLoginCommand { EmailId = "reader+1@example.com", SiteUrl = prefix.TrimEnd('/') };
                string error = null;
                lookup.ErrorEvent += msg => error = msg;

                lookup.execute();

                Assert.Equal("reader+1@example.com", await Within(asked));
                Assert.Equal("No such user", error);
            }
        }

        [Fact]
        public void NotifyErrorMapsKnownCodesEmptyCodesAndPassesOthersThrough()
        {
            ProbeCommand command = new ProbeCommand();
            string shown = null;
            command.ErrorEvent += msg => shown = msg;

            // A known code is shown as its resource text, an empty code as the unknown-error text,
            // and any other code as it is.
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
            // The right key returns the original text, non-ASCII letter included.
            Assert.Equal("pässword 1", AESEncryption.Instance.Decrypt(cipher, "key-one", "CBC", true));
            AssertRefused(() => AESEncryption.Instance.Decrypt(cipher, "key-two", "CBC", true), "pässword 1");
        }

        /// <summary>
        /// A wrong key fails the padding check, or, about once in 256 tries when the padding
        /// happens to pass, gives other text.
        /// </summary>
        private static void AssertRefused(Func<string> decrypt, string plain)
        {
            // Either outcome counts as refusal; any exception other than CryptographicException
            // still fails the test.
            try
            {
                Assert.NotEqual(plain, decrypt());
            }
            catch (CryptographicException)
            {
            }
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
                // The key is written encrypted under the file password.
                SymetricDEncrypt.elsFileEncrypt(key, path, "file-password");

                // The key text must not appear when the file's bytes are read as UTF-8.
                Assert.DoesNotContain(key, Encoding.UTF8.GetString(File.ReadAllBytes(path)));
                Assert.Equal(key, SymetricDEncrypt.elsFileDecrypt(path, "file-password"));
                AssertRefused(() => SymetricDEncrypt.elsFileDecrypt(path, "other-password"), key);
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
                // A fixed seed makes the content the same on every run; the PDF header gives a
                // known prefix to look for.
                byte[] book = new byte[70000];
                new Random(3).NextBytes(book);
                Encoding.ASCII.GetBytes("%PDF-1.7").CopyTo(book, 0);
                File.WriteAllBytes(plain, book);

                SymetricDEncrypt.EncryptFile(plain, encrypted, "device-key");
                // DecryptImgFile undoes EncryptFile for book files as well as images.
                SymetricDEncrypt.DecryptImgFile(encrypted, decrypted, "device-key");

                // The encrypted file must not start with the plain PDF header.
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
            // Tags go, script content goes with its tag, &amp; is decoded and the two paragraphs
            // end up separated by a space; null gives an empty string.
            Assert.Equal("Salt & pepper B", ConvertToPlainText.StripHTML("<p>Salt &amp; <b>pepper</b></p><script>x()</script><p>B</p>"));
            Assert.Equal("", ConvertToPlainText.StripHTML(null));
        }
    }

    /// <summary>
    /// SyncCommand against a loopback site, on a new database made by the program's schema.
    /// </summary>
    [Collection("Database")]
    public class ServerSyncTests : DatabaseTest
    {
        /// <summary>
        /// The base constructor creates the database and points DBManager at it before any rows are
        /// inserted.
        /// </summary>
        public ServerSyncTests() : base("synctests")
        {
            // Sent to the site as deviceId, checked in the test.
            ReaderViewModel.Instance.physicalKey = "device-1";
            // Waiting: a new EPUB bookmark (id 1), a new PDF note (id 1, its text stored
            // encoded), a PDF bookmark deleted offline that the site has (id 2); sent already:
            // a PDF highlight (id 3). Another user's bookmark is not this account's.
            Exec("INSERT INTO ioffline_epub_bookmark(userid, damsid, site_id, bookmarktitle, serverbookmarkid) VALUES('7', '1001', 25, 'Chapter 2', 0)");
            // Exec takes name and value pairs after the SQL, here the encoded note text.
            Exec("INSERT INTO ioffline_pdf_notes(userid, site_id, damsid, type, servernoteid, notedescription) VALUES('7', 25, '1002', 'N', 0, @note)", "@note", StringEncryption.Encode("my note"));
            Exec("INSERT INTO ioffline_pdf_notes(userid, site_id, damsid, type, servernoteid, dataStatus) VALUES('7', 25, '1002', 'B', 5, 'delete')");
            Exec("INSERT INTO ioffline_pdf_notes(userid, site_id, damsid, type, servernoteid) VALUES('7', 25, '1002', 'H', 6)");
            Exec("INSERT INTO ioffline_epub_bookmark(userid, damsid, site_id, bookmarktitle, serverbookmarkid) VALUES('8', '1001', 25, 'Other', 0)");
        }

        /// <summary>
        /// Answers every request with answerFor(its path) and records its form by path.
        /// </summary>
        private static Dictionary<string, NameValueCollection> Serve(HttpListener listener, Func<string, string> answerFor, CancellationToken stop)
        {
            // Keyed by path, so a second request to the same path replaces the first form; the
            // lock covers writes from the serving task.
            Dictionary<string, NameValueCollection> forms = new Dictionary<string, NameValueCollection>();
            Task.Run(async () =>
            {
                // The token is only checked between requests; a pending wait ends when the using
                // block disposes the listener.
                while (!stop.IsCancellationRequested)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        lock (forms)
                        {
                            forms[context.Request.Url.AbsolutePath] = HttpUtility.ParseQueryString(reader.ReadToEnd());
                        }
                    }
                    // The reply depends only on the path, so one server stands in for every
                    // endpoint.
                    byte[] bytes = Encoding.UTF8.GetBytes(answerFor(context.Request.Url.AbsolutePath));
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
            return forms;
        }

        [Fact]
        public void EachKindOfOfflineReadingDataGoesToItsEndpointAndOnlyTheTakenOnesAreMarkedSent()
        {
            // A highlight the site refuses: the other kinds are still sent, the error reported.
            Exec("INSERT INTO ioffline_epub_highlight(userid, damsid, site_id, highlightText, serverhighlightid) VALUES('7', '1001', 25, @text, 0)", "@text", StringEncryption.Encode("marked"));
            string prefix = "http://127.0.0.1:" + ServerTests.FreePort() + "/";
            using (HttpListener listener = new HttpListener())
            using (CancellationTokenSource stop = new CancellationTokenSource())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                // The bookmark and note endpoints map local id 1 to server ids 901 and 902; the
                // highlight endpoint refuses with an error code; every other path gets a bare
                // success.
                Dictionary<string, NameValueCollection> forms = Serve(listener, p =>
                    p.EndsWith("syncOfflineBookmarks") ? "{\"S\":\"1\",\"Data\":[{\"id\":1,\"serverid\":901}]}"
                    : p.EndsWith("syncofflineusernotes") ? "{\"S\":\"1\",\"Data\":[{\"id\":1,\"serverid\":902}]}"
                    : p.EndsWith("syncOfflineHighlights") ? "{\"S\":\"0\",\"E\":\"SYNC_REFUSED\"}"
                    : "{\"S\":\"1\"}", stop.Token);
                SyncCommand sync = new SyncCommand { siteUrl = prefix, uid = "7", site_id = "25", action = "" };
                string error = null;
                sync.ErrorEvent += msg => error = msg;

                sync.execute();
                stop.Cancel();

                Assert.Equal("SYNC_REFUSED", error);
                // Exactly four endpoints are called, two under api/v2.0/epub and two under
                // webcall; the ordinal sorted set makes the comparison independent of request
                // order.
                Assert.Equal(new[] { "/api/v2.0/epub/syncOfflineBookmarks", "/api/v2.0/epub/syncOfflineHighlights", "/webcall/syncofflineuserbookmarks", "/webcall/syncofflineusernotes" }, new SortedSet<string>(forms.Keys, StringComparer.Ordinal));
                NameValueCollection epub = forms["/api/v2.0/epub/syncOfflineBookmarks"];
                Assert.Equal("7", epub["userId"]);
                Assert.Equal("device-1", epub["deviceId"]);
                // The other user's bookmark, titled Other, is not in the bookmarks sent.
                Assert.DoesNotContain("Other", epub["bookmarks"]);
                // The note goes out decoded, as its plain text.
                Assert.Contains("\"my note\"", forms["/webcall/syncofflineusernotes"]["notes"]);
                // The server id from the answer is written back to the local bookmark.
                Assert.Equal("901", DBManager.Instance.returnDataTable("SELECT serverbookmarkid FROM ioffline_epub_bookmark WHERE bookmarkid=1").Rows[0][0].ToString());
                // The refused highlight keeps server id 0.
                Assert.Equal("0", DBManager.Instance.returnDataTable("SELECT serverhighlightid FROM ioffline_epub_highlight").Rows[0][0].ToString());
                // Ordered by noteid: the deleted bookmark, noteid 2, is gone, the new note got
                // 902, and the highlight sent earlier, noteid 3, remains.
                DataTable pdf = DBManager.Instance.returnDataTable("SELECT noteid, servernoteid FROM ioffline_pdf_notes ORDER BY noteid");
                Assert.Equal(2, pdf.Rows.Count);
                Assert.Equal("902", pdf.Rows[0]["servernoteid"].ToString());
                Assert.Equal("3", pdf.Rows[1]["noteid"].ToString());
            }
        }
    }
}
