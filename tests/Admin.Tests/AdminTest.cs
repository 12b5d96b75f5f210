using System.Net.Http.Json;
using AngleSharp.Dom;
using API.HeThong;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Admin.Tests;

// Each test gets its own backend stand-in and the services as Program.cs registers them.
public abstract class AdminTest : BunitContext, IAsyncLifetime
{
    private WebApplication backend = null!;
    protected HttpClient Api = null!;
    // Requests, as "PUT /api/KhachHang", that the backend answers with 500.
    protected readonly HashSet<string> Refused = new();

    public async Task InitializeAsync()
    {
        // Port 0 lets the OS pick a free port, so each test's backend gets its own.
        backend = StandInApi.Build(["--urls", "http://127.0.0.1:0"]);
        backend.Use(async (context, next) =>
        {
            // A refused request never reaches the endpoints, so nothing is stored for it.
            if (Refused.Contains($"{context.Request.Method} {context.Request.Path}")) context.Response.StatusCode = 500;
            else await next();
        });
        await backend.StartAsync();
        // Urls holds the real port only after StartAsync. The trailing slash makes relative names
        // like "KhachHang" resolve under /api/ instead of replacing it.
        var url = backend.Urls.First() + "/api/";
        Api = new HttpClient { BaseAddress = new Uri(url) };
        Services.AddAdminServices(url);
        // In Loose mode, JS calls with no setup return default instead of failing the test.
        JSInterop.Mode = JSRuntimeMode.Loose;
        DefaultWaitTimeout = TimeSpan.FromSeconds(5);
        // By default every Swal dialog answers as confirmed. Tests call SwalAnswers(false) to
        // decline.
        SwalAnswers(true);
    }

    async Task IAsyncLifetime.DisposeAsync()
    {
        await DisposeAsync();
        await backend.DisposeAsync();
    }

    protected void SwalAnswers(bool confirmed) =>
        JSInterop.Setup<SwalResult>("Swal.fire", _ => true).SetResult(new SwalResult { IsConfirmed = confirmed });

    // The title and text of every Swal.fire call so far.
    protected List<string> SwalMessages() => JSInterop.Invocations["Swal.fire"]
        .Select(i => i.Arguments[0]!)
        .Select(a => $"{a.GetType().GetProperty("title")?.GetValue(a)} {a.GetType().GetProperty("text")?.GetValue(a)}")
        .ToList();

    protected async Task<T> Post<T>(string resource, T body)
    {
        var response = await Api.PostAsJsonAsync(resource, body);
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }

    protected async Task<List<T>> Get<T>(string resource) => (await Api.GetFromJsonAsync<List<T>>(resource))!;

    // Waits until the backend holds count items of the resource.
    protected async Task<List<T>> WaitFor<T>(string resource, int count)
    {
        // 50 tries of 100 ms each gives about 5 s before timing out.
        for (var i = 0; i < 50; i++)
        {
            var items = await Get<T>(resource);
            if (items.Count >= count) return items;
            await Task.Delay(100);
        }
        throw new TimeoutException($"{resource}: fewer than {count}");
    }

    // Renders the page and waits for the render that follows its first backend read, and for any after it.
    protected IRenderedComponent<T> RenderLoaded<T>() where T : Microsoft.AspNetCore.Components.IComponent
    {
        var cut = Render<T>();
        try
        {
            // If the read finished before the first render, RenderCount stays at 1 and this wait
            // fails. The catch below covers that case.
            cut.WaitForState(() => cut.RenderCount >= 2, TimeSpan.FromSeconds(2));
        }
        catch (Bunit.Extensions.WaitForHelpers.WaitForFailedException)
        {
            // the read finished before the first render
        }
        Settle(cut);
        return cut;
    }

    // Waits until the component has not rendered for a moment.
    protected static void Settle<T>(IRenderedComponent<T> cut) where T : Microsoft.AspNetCore.Components.IComponent
    {
        int seen;
        // The loop stops once two counts taken 200 ms apart match, or after 25 tries, about 5 s.
        var tries = 25;
        do
        {
            seen = cut.RenderCount;
            Thread.Sleep(200);
        } while (seen != cut.RenderCount && --tries > 0);
    }

    protected static IElement Button<T>(IRenderedComponent<T> cut, string text) where T : Microsoft.AspNetCore.Components.IComponent =>
        cut.FindAll("button").First(b => b.TextContent.Trim() == text);
}
