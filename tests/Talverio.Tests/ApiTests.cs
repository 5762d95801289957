/*
 * Runs the API client services end to end against a local DropServiceListener. The class fixture
 * starts one listener on a free loopback port and shares it across every test in ApiTests. Each
 * test gets a service signed in as a freshly registered user, so tests stay isolated without a new
 * listener. Success paths go through Run, which waits for the operation and asserts success. Error
 * paths call RequestUtils.ExecuteSynchronously directly and inspect IsSuccessful, StatusCode,
 * ErrorCode and ErrorDetails. Some tests start their own HttpListener or raw TcpListener to model
 * chunked replies, refused connections and a server that never answers.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DropService;
using Talverio.Api;
using Talverio.Api.Utils;
using Xunit;

namespace Talverio.Tests
{
    /// <summary>
    /// Starts the drop service stand-in on a free loopback port for the API tests.
    /// </summary>
    public class StubFixture : IDisposable
    {
        public StubFixture()
        {
            Stub = new DropServiceListener("http://127.0.0.1:" + FreePort() + "/");
            // The key pair registered here is the same one every service below is built with.
            Stub.AddApp("app_2_publickey", "app_2_privatekey");
            Stub.Start();
        }

        public DropServiceListener Stub { get; private set; }

        /// <summary>
        /// Binding port 0 lets the operating system choose an unused loopback port. The probe is
        /// stopped right away so the caller can bind the returned number itself.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            Stub.Dispose();
        }
    }

    public class ApiTests : IClassFixture<StubFixture>
    {
        /// <summary>
        /// Shared by all tests through IClassFixture, so tests must not rely on the listener
        /// holding only their own data.
        /// </summary>
        private readonly DropServiceListener stub;

        public ApiTests(StubFixture fixture)
        {
            stub = fixture.Stub;
        }

        /// <summary>
        /// Each test signs in as its own user, so drops of one test never show in another's lists.
        /// </summary>
        private DefaultTalverioService Service(string password = "secret", ulong maxUploadSize = DropServiceListener.DefaultMaxUploadSize)
        {
            // A GUID in "N" format (32 hex digits, no dashes) makes every registered email unique.
            string email = Guid.NewGuid().ToString("N") + "@example.com";
            // The user is always registered with "secret", and the password argument only changes
            // what the client signs with. Any other value therefore gives a signature mismatch,
            // which ServiceErrorsArriveAsCodesThatTheDictionaryMaps relies on.
            stub.AddUser(email, "secret", maxUploadSize);
            return SignedIn(new DefaultTalverioService("tests/1.0", new AppCredentials("app_2_publickey", "app_2_privatekey"), stub.Prefix), email, password);
        }

        /// <summary>
        /// Stores the SHA-1 hash of the password, not the plain text, as the default credentials.
        /// It is generic so callers keep the concrete service type for the next call.
        /// </summary>
        private static T SignedIn<T>(T service, string email, string password) where T : ITalverioService
        {
            service.DefaultUserCredentials = new UserCredentials(email, AuthUtils.Sha1Hash(password));
            return service;
        }

        /// <summary>
        /// Blocks for up to 20000 ms, then fails the test with the error code and details if the
        /// operation did not succeed. Callers therefore receive the typed Result directly.
        /// </summary>
        private static R Run<R>(AbstractServerOperation<R> operation)
        {
            RequestUtils.ExecuteSynchronously(operation, 20000);
            Assert.True(operation.IsSuccessful, operation.ErrorCode + " " + operation.ErrorDetails);
            return operation.Result;
        }

        [Fact]
        public void AccountDetails()
        {
            var service = Service();
            Account account = Run(service.AccountDetails());
            Assert.Equal(service.DefaultUserCredentials.Email, account.Email);
            Assert.Equal(AccountType.Regular, account.AccountType);
            // A newly registered user starts with no drops.
            Assert.Equal(0UL, account.DropCount);

            // A service may answer without a Content-Length, in chunks.
            var chunked = new HttpListener();
            string endpoint = "http://127.0.0.1:" + StubFixture.FreePort() + "/";
            chunked.Prefixes.Add(endpoint);
            chunked.Start();
            try
            {
                // BeginGetContext is called only once, so this listener answers a single request.
                // SendChunked means the reply carries no Content-Length header.
                chunked.BeginGetContext(result =>
                {
                    HttpListenerResponse response = chunked.EndGetContext(result).Response;
                    response.SendChunked = true;
                    byte[] body = Encoding.UTF8.GetBytes("{\"email\":\"me@example.com\",\"type\":\"regular\"}");
                    response.OutputStream.Write(body, 0, body.Length);
                    // Closing the response ends the chunked body, which is what lets the client
                    // finish reading.
                    response.Close();
                }, null);
                // This listener never checks the signature, so the email and password only need to
                // produce a request; the test checks that the chunked body is parsed.
                var fromChunks = SignedIn(new DefaultTalverioService("tests/1.0", new AppCredentials("app_2_publickey", "app_2_privatekey"), endpoint), "me@example.com", "secret");
                Assert.Equal("me@example.com", Run(fromChunks.AccountDetails()).Email);
            }
            finally
            {
                // Runs even when an assertion fails, so the one-off port is released.
                chunked.Close();
            }
        }

        [Fact]
        public void ShortenLink()
        {
            CreateDropResult result = Run(Service().ShortenLink("https://example.com/page"));
            Assert.Equal(DropType.Link, result.Type);
            Assert.Equal("https://example.com/page", result.Title);
            // The drop's public URL is the service prefix followed by its code.
            Assert.Equal(stub.Prefix + result.Code, result.AccessibleUrl());
        }

        [Fact]
        public void CreateNote()
        {
            CreateDropResult result = Run(Service().CreateNote("# Hello", DropNoteType.Markdown));
            Assert.Equal(DropType.Note, result.Type);
            // The note type arrives as the lowercase variant name.
            Assert.Equal("markdown", result.Variant);
            Assert.Equal("# Hello", result.Title);
        }

        [Fact]
        public void UploadFileFromDisk()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            // "twelve bytes" is 12 ASCII characters, which is where the 12 in the assertions below
            // comes from.
            File.WriteAllText(path, "twelve bytes");
            try
            {
                var service = Service();
                CreateDropResult result = Run(service.UploadFileFromDisk(path));
                Assert.Equal(DropType.File, result.Type);
                Assert.Equal(Path.GetFileName(path), result.Title);
                Assert.Equal(12U, result.Size);
                // Uploaded file bytes count toward UsedSpace, so one 12-byte upload gives 12.
                Assert.Equal(12UL, Run(service.AccountDetails()).UsedSpace);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UploadFileFromMemoryReportsProgressUpTo100()
        {
            var operation = Service().UploadFileFromMemory("shot.png", new byte[100000], "image/png", 1700000000000);
            double progress = 0;
            // Keeps the highest value any event reported, so the final assertion checks that
            // reporting reached exactly 100 at some point.
            operation.UploadProgress += (s, e) => progress = Math.Max(progress, RequestUtils.Progress(e));
            CreateDropResult result = Run(operation);
            // The image/png content type makes the service classify the drop as an image.
            Assert.Equal(DropType.Image, result.Type);
            Assert.Equal("shot.png", result.Title);
            Assert.Equal(100.0, progress);
        }

        [Fact]
        public void ListDropsWithAFilter()
        {
            var service = Service();
            Run(service.CreateNote("first", DropNoteType.Plain));
            Run(service.ShortenLink("http://example.com/"));
            Run(service.CreateNote("second", DropNoteType.Plain));

            // Amount 10, offset 0, notes only. The link is filtered out, and the notes come newest
            // first.
            var notes = Run(service.ListDrops(new ListFilter(10, 0, ListFilter.FilterType.Note)));
            Assert.Equal(new[] { "second", "first" }, notes.Select(d => d.Title));
            // An amount of 1 returns only the newest drop, regardless of type.
            var newest = Run(service.ListDrops(new ListFilter(1)));
            Assert.Equal("second", Assert.Single(newest).Title);
        }

        [Fact]
        public void ListDropsSince()
        {
            var service = Service();
            CreateDropResult created = Run(service.ShortenLink("http://example.com/"));
            // The bound is inclusive: the drop's own CreatedAt still returns it, while one unit
            // later returns nothing.
            Assert.Single(Run(service.ListDropsSince((long)created.CreatedAt)));
            Assert.Empty(Run(service.ListDropsSince((long)created.CreatedAt + 1)));
        }

        [Fact]
        public void ReadDrop()
        {
            var service = Service();
            CreateDropResult created = Run(service.CreateNote("read me", DropNoteType.Plain));
            Drop drop = Run(service.ReadDrop(created.Code));
            Assert.Equal(created.Code, drop.Code);
            Assert.Equal("read me", drop.Title);
            Assert.Equal(stub.Prefix + created.Code, drop.AccessibleUrl());
        }

        [Fact]
        public void DeleteDrop()
        {
            var service = Service();
            CreateDropResult created = Run(service.ShortenLink("http://example.com/"));
            Run(service.DeleteDrop(created.Code));

            // Runs without Run because this read is expected to fail.
            var read = service.ReadDrop(created.Code);
            RequestUtils.ExecuteSynchronously(read, 20000);
            Assert.False(read.IsSuccessful);
            Assert.Equal(HttpStatusCode.NotFound, read.StatusCode);
            // A deleted drop reads as a 404 carrying the service's ReadDropNoDrop code.
            Assert.Equal(ErrorL10nDictionary.ReadDropNoDrop, read.ErrorCode);
        }

        [Fact]
        public void ServiceErrorsArriveAsCodesThatTheDictionaryMaps()
        {
            // Registered with "secret" but signed with the hash of "wrong", so the service rejects
            // the signature.
            var signIn = Service("wrong").AccountDetails();
            RequestUtils.ExecuteSynchronously(signIn, 20000);
            Assert.False(signIn.IsSuccessful);
            Assert.Equal(ErrorL10nDictionary.AuthenticationSignatureMismatch, signIn.ErrorCode);
            var dictionary = new ErrorL10nDictionary();
            dictionary.RegisterMessageForErrorCode("Wrong email or password.", ErrorL10nDictionary.AuthenticationSignatureMismatch);
            // The raw error code only becomes readable text once it is registered in the
            // dictionary.
            Assert.Equal("Wrong email or password.", dictionary.GetLocalizedErrorDescription(signIn));

            // Only some URL schemes are accepted; an ftp link is refused with
            // CreateDropInvalidUrl.
            var link = Service().ShortenLink("ftp://example.com/");
            RequestUtils.ExecuteSynchronously(link, 20000);
            Assert.Equal(ErrorL10nDictionary.CreateDropInvalidUrl, link.ErrorCode);

            // The limit is 10 bytes and the body is 11, one byte over.
            var upload = Service(maxUploadSize: 10).UploadFileFromMemory("big.bin", new byte[11], "application/octet-stream", 0);
            RequestUtils.ExecuteSynchronously(upload, 20000);
            Assert.Equal(ErrorL10nDictionary.CreateDropMaxSizeExceeded, upload.ErrorCode);
        }

        [Fact]
        public void FailedConnectionFinishesWithoutAStatus()
        {
            // FreePort returns a port nothing listens on, so the connection is refused.
            var service = new DefaultTalverioService("tests/1.0", new AppCredentials("app_2_publickey", "app_2_privatekey"), "http://127.0.0.1:" + StubFixture.FreePort() + "/");
            var operation = SignedIn(service, "me@example.com", "secret").AccountDetails();
            RequestUtils.ExecuteSynchronously(operation, 20000);
            Assert.True(operation.IsFinished);
            Assert.False(operation.IsSuccessful);
            // No HTTP response was received, so StatusCode stays at 0.
            Assert.Equal((HttpStatusCode)0, operation.StatusCode);
            // With no status to report, the transport error text ends up in ErrorDetails.
            Assert.False(string.IsNullOrEmpty(operation.ErrorDetails));
        }

        [Fact]
        public void CancelAndConnectionTimeoutFinishAsCancelled()
        {
            // A server that accepts connections and never answers.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            // Connections complete at the TCP level even though Accept is never called, so
            // requests hang waiting for an answer.
            silent.Start();
            try
            {
                string endpoint = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/";
                var service = SignedIn(new DefaultTalverioService("tests/1.0", new AppCredentials("app_2_publickey", "app_2_privatekey"), endpoint), "me@example.com", "secret");

                var cancelled = service.AccountDetails();
                // Execute starts the request without waiting, so Cancel can hit it while it is
                // still running.
                cancelled.Execute();
                Assert.True(cancelled.Cancel());
                cancelled.Await(20000);
                Assert.True(cancelled.IsCancelled);
                // Once the operation has finished as cancelled, a second Cancel reports false.
                Assert.False(cancelled.Cancel());

                // A short ConnectionTimeout ends the wait on the silent server by itself. The
                // operation then finishes as cancelled, with "timed out" in its details.
                service.ConnectionTimeout = 300;
                var timedOut = service.AccountDetails();
                RequestUtils.ExecuteSynchronously(timedOut, 20000);
                Assert.True(timedOut.IsCancelled);
                Assert.Contains("timed out", timedOut.ErrorDetails);
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void WebClientVariantUploadsAndLists()
        {
            string email = Guid.NewGuid().ToString("N") + "@example.com";
            // Registered by hand because the Service helper only builds DefaultTalverioService.
            stub.AddUser(email, "secret");
            // Same ITalverioService calls, built on the WebClient-based implementation.
            var service = SignedIn(new WebClientTalverioService("tests/1.0", new AppCredentials("app_2_publickey", "app_2_privatekey"), stub.Prefix), email, "secret");

            CreateDropResult created = Run(service.UploadFileFromMemory("notes.txt", Encoding.UTF8.GetBytes("hello"), "text/plain", 0));
            Assert.Equal("notes.txt", created.Title);
            // The fresh user owns exactly this one drop.
            Assert.Equal(created.Code, Assert.Single(Run(service.ListDrops())).Code);

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, "twelve bytes");
            try
            {
                // No content type is passed for the disk upload, yet the drop read back reports
                // text/plain for this .txt file.
                Drop fromDisk = Run(service.ReadDrop(Run(service.UploadFileFromDisk(path)).Code));
                Assert.Equal(Path.GetFileName(path), fromDisk.Title);
                Assert.Equal("text/plain", fromDisk.Variant);
                Assert.Equal(12U, fromDisk.Size);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
