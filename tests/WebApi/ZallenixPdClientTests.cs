/*
 * Tests ZallenixPdClient against a local HTTP server that answers exactly one request. The server
 * records the method, raw target and body it received, so each test checks the URL encoding and
 * JSON names after the client call has finished. One test starts a GET while the current
 * synchronization context drops all posted work. The other test checks that a POST answered with
 * status 400 surfaces as an ApiException carrying that status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TransducerLib.Models;
using Xunit;

namespace ToolServiceInterface.Tests
{
    public class ZallenixPdClientTests
    {
        /// <summary>
        /// A web server on 127.0.0.1 that answers one request with the given status and body and
        /// hands back the method, the request target and the body it was sent.
        /// </summary>
        private sealed class OneRequestServer : IDisposable
        {
            private readonly HttpListener m_Listener = new HttpListener();

            public string BaseUrl { get; }
            public Task<(string Method, string Target, string Body)> Request { get; }

            public OneRequestServer(int status, string body)
            {
                // Port 0 lets the operating system choose a free port; the probe is stopped so
                // that HttpListener can bind the same port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                BaseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                probe.Stop();
                // HttpListener requires each prefix to end with a slash, which BaseUrl does.
                m_Listener.Prefixes.Add(BaseUrl);
                m_Listener.Start();
                // Runs in the background and handles a single context, so each server instance
                // serves one call; awaiting Request gives what the client sent.
                Request = Task.Run(async () =>
                {
                    var context = await m_Listener.GetContextAsync();
                    // The request body is read fully before the reply is written.
                    var received = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // Closing the response sends it and ends the client's wait.
                    context.Response.Close();
                    // RawUrl keeps the path and query exactly as sent, percent-encoding included.
                    return (context.Request.HttpMethod, context.Request.RawUrl, received);
                });
            }

            /// <summary>
            /// Closing the listener frees the port and ends any pending GetContextAsync.
            /// </summary>
            public void Dispose() => m_Listener.Close();
        }

        /// <summary>
        /// Stands for the UI thread blocked in .Result: continuations posted to it never run.
        /// </summary>
        private sealed class BlockedContext : SynchronizationContext
        {
            /// <summary>
            /// Drops the callback, so any continuation captured on this context never runs.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
            }
        }

        [Fact]
        public async Task DefaultValuesArriveWhileTheCallersContextIsBlocked()
        {
            using (var server = new OneRequestServer(200, "[{\"valueId\":804,\"defaultValue\":\"1200\"}]"))
            {
                var client = new ZallenixPdClient(server.BaseUrl, new HttpClient());
                var previous = SynchronizationContext.Current;
                // Installed only while the call starts and then restored, so the test's own awaits
                // below are not captured by it.
                SynchronizationContext.SetSynchronizationContext(new BlockedContext());
                Task<ICollection<DefaultDataValue>> call;
                try
                {
                    call = client.DefaultDataValueAsync("alice", "EN 16/1");
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(previous);
                }

                // Without ConfigureAwait(false) the call would wait for the blocked context.
                Assert.Same(call, await Task.WhenAny(call, Task.Delay(10000)));
                // Awaited after the call has finished, so the server has already replied.
                var request = await server.Request;
                // The space and slash in the material number must arrive escaped as %20 and %2F in
                // the query.
                Assert.Equal(("GET", "/api/defaultdatavalues?userName=alice&matNo=EN%2016%2F1"), (request.Method, request.Target));
                // The JSON names valueId and defaultValue map onto ValueID and DefaultValue.
                var value = Assert.Single(await call);
                Assert.Equal(804, value.ValueID);
                Assert.Equal("1200", value.DefaultValue);
            }
        }

        [Fact]
        public async Task RevisionIsPostedAsJsonAndARefusalArrivesAsApiException()
        {
            using (var server = new OneRequestServer(400, "{\"message\":\"invalid serialNo\"}"))
            {
                var client = new ZallenixPdClient(server.BaseUrl, new HttpClient());
                var revision = new AssignedDataRevision
                {
                    MatNo = "T1-100001",
                    SerialNo = "1",
                    UserName = "alice",
                    AssignedDataValues = new List<AssignedDataValue> { new AssignedDataValue { Value = "25.5", ValueId = 12 } }
                };

                // A 400 reply must throw rather than return a result.
                var ex = await Assert.ThrowsAsync<ApiException>(() => client.AssignedDataAsync(revision));

                Assert.Equal(400, ex.StatusCode);
                var request = await server.Request;
                Assert.Equal(("POST", "/api/assigneddata"), (request.Method, request.Target));
                // The body is parsed as JSON to check the camel-case property names and the nested
                // value list.
                var json = JObject.Parse(request.Body);
                Assert.Equal("T1-100001", (string)json["matNo"]);
                Assert.Equal("1", (string)json["serialNo"]);
                Assert.Equal(12, (int)json["assignedDataValues"][0]["valueId"]);
                Assert.Equal("25.5", (string)json["assignedDataValues"][0]["value"]);
            }
        }
    }
}
