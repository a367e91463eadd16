// Stand-in server for the app's tours API and media hosts (none can be had here): serves what its
// data folder holds. Usage: dotnet run --project stubs/Server [-- --urls URL] [--data DIR]
using System.Collections.Concurrent;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Server
{
	public static class Program
	{
		// Starts counted per tour id.
		public static ConcurrentDictionary<string, int> Starts { get; } = new ConcurrentDictionary<string, int>();

		public static void Main(string[] args) => Build(args).Run();

		public static WebApplication Build(string[] args)
		{
			var builder = WebApplication.CreateBuilder(args);
			if (builder.Configuration["urls"] == null)
				builder.WebHost.UseUrls("http://127.0.0.1:5080");
			string data = Path.GetFullPath(builder.Configuration["data"] ?? Path.Combine(System.AppContext.BaseDirectory, "data"));
			builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
			var app = builder.Build();
			var types = new FileExtensionContentTypeProvider();

			app.MapGet("/allroutes", () => Results.File(Path.Combine(data, "allroutes.json"), "application/json"));

			app.MapGet("/tour/{tourId}", (string tourId) =>
			{
				string file = Path.Combine(data, "tour", tourId + ".json");
				return File.Exists(file) ? Results.File(file, "application/json") : Results.NotFound();
			});

			app.MapPost("/stats/tour/{tourId}", (string tourId) =>
			{
				int count = Starts.AddOrUpdate(tourId, 1, (id, n) => n + 1);
				app.Logger.LogInformation("Tour {TourId} started, {Count} starts", tourId, count);
				return Results.Ok(new { tourId, starts = count });
			});

			app.MapGet("/shuttle/{**path}", (string path) =>
			{
				string file = Path.Combine(data, "shuttle", path);
				if (!File.Exists(file))
					return Results.NotFound();
				return Results.File(file, types.TryGetContentType(file, out string type) ? type : "application/octet-stream");
			});

			return app;
		}
	}
}
