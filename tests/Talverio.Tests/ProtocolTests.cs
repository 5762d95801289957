/*
 * Tests the local inter-process protocol. A NamedPipeServer and a NamedPipeClient exchange text
 * over a uniquely named pipe. ProtocolUtils wraps typed messages into strings and parses them back
 * along with their MessageType. The server's RequestReceived and the client's DataReceived fire
 * asynchronously, so the pipe tests wait on ManualResetEvents with timeouts. ConnectWhenListening
 * retries because the server may not accept a connection right after Start.
 */
using System;
using System.Threading;
using Talverio.Internal.Protocol;
using Talverio.IO;
using Xunit;

namespace Talverio.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void PipeServerAnswersARequestOnItsEndpoint()
        {
            // A fresh pipe name per test keeps servers from different tests or runs apart.
            string pipeId = "TalverioTests_" + Guid.NewGuid().ToString("N");
            var server = new NamedPipeServer(pipeId);
            server.RequestReceived += (s, e) =>
            {
                MessageType type;
                // Runs on the server side: it parses the request and answers through e.Endpoint,
                // the connection the request arrived on.
                var request = (DropFilesRequest)ProtocolUtils.Convert(e.Data, out type);
                // The response carries the request's Id so the client can pair it with what it
                // sent.
                var response = new DropFilesResponse(request.Id, request.Files[0]) { Finished = true, Success = true, DropUrl = "http://drop/1" };
                e.Endpoint.Send(ProtocolUtils.CreateMessage(MessageType.DropFilesResponse, response));
            };
            server.Start();

            string reply = null;
            var replied = new ManualResetEvent(false);
            var sent = new DropFilesRequest();
            sent.Files.Add("report.pdf");
            try
            {
                using (var client = new NamedPipeClient(pipeId))
                {
                    client.DataReceived += (s, e) => { reply = e.Data; replied.Set(); };
                    ConnectWhenListening(client);
                    client.Send(ProtocolUtils.CreateMessage(MessageType.DropFilesRequest, sent));
                    // WaitOne returns false on timeout, so a reply that never arrives fails the
                    // test rather than hanging it.
                    Assert.True(replied.WaitOne(10000));
                }
            }
            finally
            {
                server.Stop();
            }

            MessageType replyType;
            var answer = Assert.IsType<DropFilesResponse>(ProtocolUtils.Convert(reply, out replyType));
            Assert.Equal(sent.Id, answer.Id);
            Assert.Equal("report.pdf", answer.File);
            Assert.Equal("http://drop/1", answer.DropUrl);
            // Stop leaves the server reporting that it no longer runs.
            Assert.False(server.IsRunning);
        }

        [Fact]
        public void PipeCarriesTextAfterAFailedConnectAndAnEmptySend()
        {
            string pipeId = "TalverioTests_" + Guid.NewGuid().ToString("N");
            // A long string of non-ASCII characters checks that text is not cut or mangled in
            // transit.
            string text = "a" + new string('é', 3000);
            string received = null;
            var arrived = new ManualResetEvent(false);
            var server = new NamedPipeServer(pipeId);
            server.RequestReceived += (s, e) => { received = e.Data; arrived.Set(); };
            using (var client = new NamedPipeClient(pipeId))
            {
                // Connecting before the server exists throws IOException, and the same client can
                // still connect afterwards.
                Assert.Throws<System.IO.IOException>(() => client.Connect());
                server.Start();
                try
                {
                    ConnectWhenListening(client);
                    // An empty send goes first to show it does not disturb the message that
                    // follows.
                    client.Send("");
                    client.Send(text);
                    Assert.True(arrived.WaitOne(10000));
                }
                finally
                {
                    server.Stop();
                }
            }
            // The server receives the text with a trailing CRLF.
            Assert.Equal(text + "\r\n", received);
        }

        /// <summary>
        /// Retries up to 50 times, 100 ms apart. On attempt 50 the exception filter is false, so
        /// the last failure propagates to the test.
        /// </summary>
        private static void ConnectWhenListening(NamedPipeClient client)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    client.Connect();
                    return;
                }
                catch (Exception) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        [Fact]
        public void ConvertGivesBackEachMessageType()
        {
            // One instance of each concrete message type, matched by index with the types array
            // below.
            var messages = new Message[] { new DropFilesRequest(), new DropFilesResponse("1", "a.txt"), new ListDropsRequest(),
                new ListDropsResponse("2"), new ErrorResponse("3", "failed", ErrorResponse.ErrorCode.SignInRequired) };
            var types = new[] { MessageType.DropFilesRequest, MessageType.DropFilesResponse, MessageType.ListDropsRequest,
                MessageType.ListDropsResponse, MessageType.ErrorResponse };

            for (int i = 0; i < messages.Length; i++)
            {
                MessageType type;
                // Each message is wrapped and parsed back, and must return with the same type tag,
                // class and Id.
                Message message = ProtocolUtils.Convert(ProtocolUtils.CreateMessage(types[i], messages[i]), out type);
                Assert.Equal(types[i], type);
                Assert.IsType(messages[i].GetType(), message);
                Assert.Equal(messages[i].Id, message.Id);
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("talverio=;e30=")]
        [InlineData("talverio=unknownType;e30=")]
        [InlineData("talverio=dropFilesRequest")]
        public void ConvertRejectsPayloadsWithoutAKnownAlias(string data)
        {
            MessageType type;
            // Input that is null, empty, has an empty or unknown alias, or lacks a payload part
            // all give null with MessageType.Invalid.
            Assert.Null(ProtocolUtils.Convert(data, out type));
            Assert.Equal(MessageType.Invalid, type);
        }
    }
}
