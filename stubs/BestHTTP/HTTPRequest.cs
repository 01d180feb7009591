// Stand-in for BestHTTP's HTTPRequest: Send runs the request through a static HttpClient on a worker task, and State, Response and Exception show how it went.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
	public class HTTPRequest
	{
		static readonly Dictionary<string, HttpClient> clients = new Dictionary<string, HttpClient>();
		/// <summary>One cookie jar for every request, as BestHTTP keeps.</summary>
		static readonly CookieContainer cookies = new CookieContainer();
		static readonly HttpRequestOptionsKey<TimeSpan> connectTimeoutKey = new HttpRequestOptionsKey<TimeSpan>("ConnectTimeout");
		static int inFlight;

		readonly Uri uri;
		readonly string ip;
		readonly HTTPMethods method;
		List<KeyValuePair<string, string>> fields;
		volatile HTTPRequestStates state = HTTPRequestStates.Initial;

		/// <summary>Requests in flight also count as pending work for the frame loop's RunUntil.</summary>
		static HTTPRequest()
		{
			var previous = UnityEngine.EngineLoop.pendingWork;
			UnityEngine.EngineLoop.pendingWork = () => Volatile.Read(ref inFlight) > 0 || (previous != null && previous());
		}

		/// <summary>
		/// Not in stock BestHTTP: ip, when given, is the address already resolved for the Uri's host.
		/// The connection goes to that address, while the request (Host header, TLS name) keeps the Uri.
		/// </summary>
		public HTTPRequest(Uri uri, string ip, HTTPMethods method)
		{
			this.uri = uri;
			this.ip = string.IsNullOrEmpty(ip) ? null : ip;
			this.method = method;
			Timeout = TimeSpan.FromSeconds(60);
			ConnectTimeout = TimeSpan.FromSeconds(20);
		}

		public TimeSpan Timeout { get; set; }
		public TimeSpan ConnectTimeout { get; set; }

		/// <summary>Nothing is cached here, so this changes nothing.</summary>
		public bool DisableCache { get; set; }

		public HTTPRequestStates State { get { return state; } }
		public Exception Exception { get; private set; }
		public HTTPResponse Response { get; private set; }

		/// <summary>The form's fields as they are now become the url-encoded body.</summary>
		public void SetFields(UnityEngine.WWWForm form)
		{
			fields = form == null ? null : form.Fields.ToList();
		}

		public HTTPRequest Send()
		{
			state = HTTPRequestStates.Queued;
			Interlocked.Increment(ref inFlight);
			Task.Run(Run);
			return this;
		}

		async Task Run()
		{
			var outcome = HTTPRequestStates.Finished;
			using (var deadline = new CancellationTokenSource())
			{
				try
				{
					state = HTTPRequestStates.Processing;
					deadline.CancelAfter(Timeout);
					using (var message = new HttpRequestMessage(method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, uri))
					{
						message.Options.Set(connectTimeoutKey, ConnectTimeout);
						if (fields != null)
							message.Content = new FormUrlEncodedContent(fields);
						using (var answer = await ClientFor(ip).SendAsync(message, deadline.Token))
						{
							var text = await answer.Content.ReadAsStringAsync(deadline.Token);
							Response = new HTTPResponse((int)answer.StatusCode, text);
						}
					}
				}
				catch (Exception e) when (IsConnectTimeout(e))
				{
					Exception = e;
					outcome = HTTPRequestStates.ConnectionTimedOut;
				}
				catch (OperationCanceledException e) when (deadline.IsCancellationRequested)
				{
					Exception = e;
					outcome = HTTPRequestStates.TimedOut;
				}
				catch (Exception e)
				{
					Exception = e;
					outcome = HTTPRequestStates.Error;
				}
			}
			state = outcome;
			Interlocked.Decrement(ref inFlight);
		}

		static bool IsConnectTimeout(Exception e)
		{
			for (; e != null; e = e.InnerException)
			{
				if (e is ConnectTimeoutException)
					return true;
			}
			return false;
		}

		/// <summary>One client per pinned address, so no connection made for one address serves another.</summary>
		static HttpClient ClientFor(string ip)
		{
			lock (clients)
			{
				HttpClient client;
				if (!clients.TryGetValue(ip ?? "", out client))
				{
					var handler = new SocketsHttpHandler
					{
						UseProxy = false,
						UseCookies = true,
						CookieContainer = cookies,
						AllowAutoRedirect = false,
						ConnectCallback = (context, token) => Connect(ip, context, token)
					};
					client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
					clients[ip ?? ""] = client;
				}
				return client;
			}
		}

		static async ValueTask<System.IO.Stream> Connect(string ip, SocketsHttpConnectionContext context, CancellationToken token)
		{
			TimeSpan limit;
			if (!context.InitialRequestMessage.Options.TryGetValue(connectTimeoutKey, out limit))
				limit = TimeSpan.FromSeconds(20);
			IPAddress address;
			EndPoint target = ip != null && IPAddress.TryParse(ip, out address)
				? (EndPoint)new IPEndPoint(address, context.DnsEndPoint.Port)
				: new DnsEndPoint(ip ?? context.DnsEndPoint.Host, context.DnsEndPoint.Port);
			var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
			using (var connecting = CancellationTokenSource.CreateLinkedTokenSource(token))
			{
				connecting.CancelAfter(limit);
				try
				{
					await socket.ConnectAsync(target, connecting.Token);
					return new NetworkStream(socket, true);
				}
				catch (OperationCanceledException) when (!token.IsCancellationRequested)
				{
					socket.Dispose();
					throw new ConnectTimeoutException(context.DnsEndPoint.Host);
				}
				catch
				{
					socket.Dispose();
					throw;
				}
			}
		}

		sealed class ConnectTimeoutException : TimeoutException
		{
			public ConnectTimeoutException(string host) : base("Connecting to " + host + " timed out.")
			{
			}
		}
	}
}
