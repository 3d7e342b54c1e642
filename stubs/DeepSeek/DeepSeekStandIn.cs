// Stand-in for the DeepSeek chat-completions API, which can't be reached from here: an HTTP server
// on 127.0.0.1 that answers each POST in the API's JSON shape with the user message upper-cased
// outside its markup and entities. An empty Bearer key gets 401. It prints a line a request.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DSTransPlugin.Stubs
{
	public static class DeepSeekStandIn
	{
		/// <summary>
		/// Usage: DeepSeekStandIn.exe PORT
		/// </summary>
		public static void Main(string[] args)
		{
			Start(int.Parse(args[0]));
			Console.WriteLine($"DeepSeek stand-in on http://127.0.0.1:{args[0]}/chat/completions");
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Serves from a background thread, one request at a time, for as long as the process runs.
		/// </summary>
		public static void Start(int port)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			listener.Start();
			new Thread(() =>
			{
				while (true)
				{
					answer(listener.GetContext());
				}
			}) { IsBackground = true }.Start();
		}

		private static void answer(HttpListenerContext context)
		{
			JObject request = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
			Console.WriteLine($"model={request["model"]} temperature={request["temperature"]} system={request["messages"][0]["content"]}");
			object reply;
			if (!Regex.IsMatch(context.Request.Headers["Authorization"] ?? "", @"^Bearer\s+\S"))
			{
				context.Response.StatusCode = 401;
				reply = new { error = new { message = "Authentication Fails (no API key)", type = "authentication_error" } };
			}
			else
			{
				string text = (string)request["messages"].Last["content"];
				string content = string.Concat(Regex.Split(text, "(<[^>]*>|&[^;]*;)").Select((part, i) => i % 2 == 0 ? part.ToUpperInvariant() : part));
				reply = new { model = request["model"], choices = new[] { new { index = 0, message = new { role = "assistant", content } } } };
			}
			byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}
}
