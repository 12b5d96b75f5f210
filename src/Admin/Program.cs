/*
 * Sets up and starts the Blazor Server admin app. It registers the admin services against the API
 * address from configuration, serves wwwroot plus node_modules under /lib, and maps the
 * interactive Razor components.
 */
using Admin.Components;
using Admin.Service;
using Admin.Service.IService;
using API.HeThong;
using API.HeThong.IHeThong;
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
// The ! only silences the null warning. If ApiBaseUrl is missing, new Uri throws when an
// IApiService client is first built, not at startup.
builder.Services.AddAdminServices(builder.Configuration["ApiBaseUrl"]!);

var app = builder.Build();

app.UseStaticFiles();
// sweetalert2 and Bootstrap, as npm installs them
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(builder.Environment.ContentRootPath, "node_modules")),
    RequestPath = "/lib"
});
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();

public static class AdminServices
{
    public static IServiceCollection AddAdminServices(this IServiceCollection services, string apiBaseUrl)
    {
        services.AddAutoMapper(typeof(MappingProfile));
        // This is a typed client, so relative endpoints resolve against this base. Without a
        // trailing slash, the base's last path segment is replaced rather than extended.
        services.AddHttpClient<IApiService, ApiService>(client => client.BaseAddress = new Uri(apiBaseUrl));
        services.AddScoped<IKhachHangService, KhachHangService>();
        services.AddScoped<INhanVienService, NhanVienService>();
        services.AddScoped<IChiTietMonAnService, ChiTietMonAnService>();
        services.AddScoped<IMonAnService, MonAnService>();
        services.AddScoped<IUploadService, UploadService>();
        // One shared instance is safe here because XuLyDiaChi keeps no fields and re-reads the
        // file on every call.
        services.AddSingleton<IXuLyDiaChi, XuLyDiaChi>();
        return services;
    }
}
