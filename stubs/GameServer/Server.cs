// Stand-in for the game's PHP server: an HttpListener on 127.0.0.1. Each endpoint is a method of this partial class
// marked [Endpoint("folder/verb_noun.php")], in the file of its area; it gets the form field `data` split on
// backquote + space and answers the tokens joined the same way, the last one the keyword the caller checks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

public partial class Server
{
	[AttributeUsage(AttributeTargets.Method)]
	public class Endpoint : Attribute
	{
		public readonly string Url;
		public Endpoint(string url) { Url = url; }
	}

	static readonly Dictionary<string, MethodInfo> endpoints = typeof(Server).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
		.Where(m => m.IsDefined(typeof(Endpoint))).ToDictionary(m => m.GetCustomAttribute<Endpoint>().Url);

	// every registered player by user id; handlers run one at a time under this lock
	public readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
	public readonly Dictionary<int, Alliance> alliances = new Dictionary<int, Alliance>();
	// the server's clock; a test may move it on
	public TimeSpan Skew;
	public DateTime Now => DateTime.Now + Skew;
	public int Port { get; private set; }
	HttpListener http;

	public void Start(int port)
	{
		http = new HttpListener();
		http.Prefixes.Add("http://127.0.0.1:" + port + "/");
		http.Start();
		Port = port;
		Task.Run(Serve);
	}

	public void Stop() => http.Close();

	async Task Serve()
	{
		while (http.IsListening) {
			HttpListenerContext ctx;
			try { ctx = await http.GetContextAsync(); }
			catch (Exception) { return; }
			Answer(ctx);
		}
	}

	void Answer(HttpListenerContext ctx)
	{
		string url = ctx.Request.Url.AbsolutePath.TrimStart('/');
		string data = HttpUtility.ParseQueryString(new StreamReader(ctx.Request.InputStream).ReadToEnd())["data"] ?? "";
		string reply;
		if (!endpoints.TryGetValue(url, out MethodInfo m)) {
			ctx.Response.StatusCode = 404;
			reply = "no endpoint " + url;
		} else {
			lock (players) {
				try { reply = (string)m.Invoke(this, new object[] { Regex.Split(data, "` ") }); }
				catch (Exception e) {
					ctx.Response.StatusCode = 500;
					reply = (e.InnerException ?? e).Message;
				}
			}
		}
		byte[] body = Encoding.UTF8.GetBytes(reply);
		ctx.Response.ContentType = "text/plain; charset=utf-8";
		ctx.Response.OutputStream.Write(body, 0, body.Length);
		ctx.Response.Close();
	}

	static string Reply(IEnumerable<object> tokens) => string.Join("` ", tokens.Select(t => Convert.ToString(t, CultureInfo.InvariantCulture)));

	// the player of this id and password, or null; what has ended meanwhile is handed over first (CatchUp), so that
	// every request sees the state the phone shows
	Player Auth(string user_id, string passwd)
	{
		if (!players.TryGetValue(user_id, out Player p) || p.passwd != passwd)
			return null;
		CatchUp(p);
		return Seen(p);
	}

	// seconds left until an end time (0 when none or past)
	int Left(DateTime end) => end > Now ? (int)Math.Ceiling((end - Now).TotalSeconds) : 0;

	// a time as the game's date number, yyyyMMddHHmmss
	static long Stamp(DateTime t) => long.Parse(t.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
}
