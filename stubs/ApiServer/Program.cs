// Stand-in for the shop's backend API, which is not in this repository: per resource name, an
// in-memory list of JSON objects. GET /api/{res}, GET /api/{res}/{id}, POST /api/{res} (a new
// Guid id when "id" is missing, empty or all zeros), PUT /api/{res} (404 when the id is unknown).
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

StandInApi.Build(args).Run();

public static class StandInApi
{
    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var store = new ConcurrentDictionary<string, List<JsonObject>>(StringComparer.OrdinalIgnoreCase);
        List<JsonObject> Of(string res) => store.GetOrAdd(res, _ => new());
        static string? IdOf(JsonObject item) => item["id"]?.ToString();

        app.MapGet("/api/{res}", (string res) =>
        {
            var items = Of(res);
            lock (items) return Results.Json(items.ToArray());
        });
        app.MapGet("/api/{res}/{id}", (string res, string id) =>
        {
            var items = Of(res);
            lock (items)
            {
                var item = items.FirstOrDefault(x => string.Equals(IdOf(x), id, StringComparison.OrdinalIgnoreCase));
                return item == null ? Results.NotFound() : Results.Json(item);
            }
        });
        app.MapPost("/api/{res}", (string res, JsonObject body) =>
        {
            if (string.IsNullOrEmpty(IdOf(body)?.Trim('0', '-'))) body["id"] = Guid.NewGuid().ToString();
            var items = Of(res);
            lock (items) items.Add(body);
            return Results.Json(body);
        });
        app.MapPut("/api/{res}", (string res, JsonObject body) =>
        {
            var items = Of(res);
            lock (items)
            {
                var index = items.FindIndex(x => string.Equals(IdOf(x), IdOf(body), StringComparison.OrdinalIgnoreCase));
                if (index < 0) return Results.NotFound();
                items[index] = body;
                return Results.Json(body);
            }
        });
        return app;
    }
}
