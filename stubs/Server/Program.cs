// Stand-in for the board server: host entry. Listens on http://127.0.0.1:80 unless --urls says
// otherwise; tests start it in-process with BoardServer.StartAsync and stop it with StopAsync.
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

namespace JalvaLix.Server
{
	public static class BoardServer
	{
		public const string DefaultUrl = "http://127.0.0.1:80";

		/// <summary>
		/// The client's JSON conventions: C# member names as written, names read ignoring case,
		/// nulls left out, enums as names (read as names or numbers).
		/// </summary>
		public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
		{
			PropertyNamingPolicy = null,
			PropertyNameCaseInsensitive = true,
			IncludeFields = true,
			DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			ReadCommentHandling = JsonCommentHandling.Skip,
			Converters = { new JsonStringEnumConverter() }
		};

		/// <summary>Builds the server with fresh state from the seed (default: seed.json beside the assembly).</summary>
		public static WebApplication Build(string[] args, string seedPath = null)
		{
			var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ApplicationName = typeof(BoardServer).Assembly.GetName().Name });
			if (string.IsNullOrEmpty(builder.Configuration["urls"]))
				builder.WebHost.UseUrls(DefaultUrl);
			builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
			var app = builder.Build();
			seedPath ??= Path.Combine(Path.GetDirectoryName(typeof(BoardServer).Assembly.Location), "seed.json");
			Routes.Map(app, State.Load(seedPath, app.Logger));
			return app;
		}

		public static async Task<WebApplication> StartAsync(string url = DefaultUrl, string seedPath = null)
		{
			var app = Build(new[] { "--urls", url }, seedPath);
			await app.StartAsync();
			return app;
		}

		public static void Main(string[] args)
		{
			Build(args).Run();
		}
	}
}
