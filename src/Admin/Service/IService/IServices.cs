/*
 * Declares the contracts the admin side uses to reach the API. These are a generic get/post/put
 * transport, per-entity services that return DTO lists, and an image upload/delete service.
 */
using API.Models.DTO;
using Microsoft.AspNetCore.Components.Forms;

namespace Admin.Service.IService
{
    public interface IApiService
    {
        /// <summary>
        /// The result is nullable, so callers must handle a missing value.
        /// </summary>
        Task<T?> GetAsync<T>(string endpoint);
        Task<TResponse?> PostAsync<TRequest, TResponse>(string endpoint, TRequest body);
        /// <summary>
        /// Unlike the other calls, this one reports only success or failure, with no response body.
        /// </summary>
        Task<bool> PutAsync<T>(string endpoint, T body);
    }

    public interface IKhachHangService
    {
        Task<List<KhachHangDTO>> GetAll();
    }

    public interface INhanVienService
    {
        Task<List<NhanVienDTO>> GetAll();
    }

    public interface IChiTietMonAnService
    {
        Task<List<ChiTietMonAnDTO>> GetAll();
        Task<List<ChiTietMonAnDTO>> GetChiTiet(string monAnId);
    }

    public interface IMonAnService
    {
    }

    public record UploadResult(string Url, string FileName);

    public interface IUploadService
    {
        /// <summary>
        /// A null result means no upload result was produced, so callers should check for it before
        /// using Url or FileName.
        /// </summary>
        Task<UploadResult?> UploadImageAsync(IBrowserFile file);
        Task<bool> DeleteImageAsync(string fileName);
    }
}
