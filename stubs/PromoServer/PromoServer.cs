// Stand-in for both servers the scripts talk to: promo-api.example (the game's XML config, its images, the e-mail and
// ad click stores) and downloads-api.example (the install referrer). WWW reaches it through the HTTP_PROXY setting.
// A GET of a file under the data folder serves it; a .php request is stored in data/requests.log and answered "ok".
// Arguments: [port] [data folder]; by default 8080 and the data beside the program.
using System.Net;
using System.Text;

public static class PromoServer
{
	public static void Main(string[] args)
	{
		string port = args.Length > 0 ? args[0] : "8080";
		string data = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
		var listener = new HttpListener();
		listener.Prefixes.Add("http://*:" + port + "/");
		listener.Start();
		Console.WriteLine("Promo server stand-in on port " + port + ", data in " + data);
		while (true)
		{
			var context = listener.GetContext();
			var url = context.Request.Url;
			string file = Path.Combine(data, url.AbsolutePath.TrimStart('/'));
			byte[] body = [];
			if (url.AbsolutePath.EndsWith(".php"))
			{
				string request = url.Host + url.PathAndQuery;
				Console.WriteLine("Server stored " + request);
				File.AppendAllText(Path.Combine(data, "requests.log"), request + "\n");
				body = Encoding.UTF8.GetBytes("ok");
			}
			else if (File.Exists(file))
				body = File.ReadAllBytes(file);
			else
				context.Response.StatusCode = 404;
			context.Response.OutputStream.Write(body);
			context.Response.Close();
		}
	}
}
