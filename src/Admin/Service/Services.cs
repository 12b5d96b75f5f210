/*
 * Client-side services for the admin app. ApiService sends and reads JSON against the HttpClient's
 * base address. The per-entity services build display DTOs on top of it by fetching whole lists
 * and joining them in memory by id. UploadService stores image files on local disk, and
 * MappingProfile declares the AutoMapper conversions used by the pages and ChiTietMonAnService.
 */
using System.Net.Http.Json;
using Admin.Service.IService;
using API.Models;
using API.Models.DTO;
using AutoMapper;
using Microsoft.AspNetCore.Components.Forms;

namespace Admin.Service
{
    // Talks JSON to the backend at ApiBaseUrl (appsettings.json).
    public class ApiService : IApiService
    {
        private readonly HttpClient http;

        public ApiService(HttpClient http)
        {
            this.http = http;
        }

        /// <summary>
        /// GetFromJsonAsync throws on a non-success status instead of returning null. Null comes
        /// back only for a JSON null body, which is what the callers' ?? new() covers.
        /// </summary>
        public Task<T?> GetAsync<T>(string endpoint) => http.GetFromJsonAsync<T>(endpoint);

        public async Task<TResponse?> PostAsync<TRequest, TResponse>(string endpoint, TRequest body)
        {
            var response = await http.PostAsJsonAsync(endpoint, body);
            // A failed status yields default (null for reference types) rather than an exception,
            // so callers test the result against null.
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<TResponse>() : default;
        }

        public async Task<bool> PutAsync<T>(string endpoint, T body)
        {
            var response = await http.PutAsJsonAsync(endpoint, body);
            return response.IsSuccessStatusCode;
        }
    }

    public class KhachHangService : IKhachHangService
    {
        private readonly IApiService apiService;

        public KhachHangService(IApiService apiService)
        {
            this.apiService = apiService;
        }

        public async Task<List<KhachHangDTO>> GetAll() =>
            await apiService.GetAsync<List<KhachHangDTO>>("KhachHang") ?? new();
    }

    public class NhanVienService : INhanVienService
    {
        private readonly IApiService apiService;

        public NhanVienService(IApiService apiService)
        {
            this.apiService = apiService;
        }

        /// <summary>
        /// Fetches employees, people and positions in three sequential requests, then joins each
        /// employee to its NguoiDung and ChucVu by linear search. An employee with no matching
        /// person gets null name fields and a default NgaySinh. One with no matching position gets
        /// a null TenChucVu.
        /// </summary>
        public async Task<List<NhanVienDTO>> GetAll()
        {
            var nhanViens = await apiService.GetAsync<List<NhanVien>>("NhanVien") ?? new();
            var nguoiDungs = await apiService.GetAsync<List<NguoiDung>>("NguoiDung") ?? new();
            var chucVus = await apiService.GetAsync<List<ChucVu>>("ChucVu") ?? new();
            return nhanViens.Select(nv =>
            {
                var nd = nguoiDungs.FirstOrDefault(x => x.Id == nv.NguoiDungId) ?? new NguoiDung();
                return new NhanVienDTO
                {
                    Id = nv.Id,
                    NguoiDungId = nv.NguoiDungId,
                    ChucVuId = nv.ChucVuId,
                    TrangThai = nv.TrangThai,
                    NgayVaoLam = nv.NgayVaoLam,
                    Ho = nd.Ho,
                    Ten = nd.Ten,
                    Sdt = nd.Sdt,
                    Gmail = nd.Gmail,
                    NgaySinh = nd.NgaySinh,
                    TenChucVu = chucVus.FirstOrDefault(x => x.Id == nv.ChucVuId)?.Ten
                };
            }).ToList();
        }
    }

    public class ChiTietMonAnService : IChiTietMonAnService
    {
        private readonly IApiService apiService;
        private readonly IMapper _mapper;

        public ChiTietMonAnService(IApiService apiService, IMapper mapper)
        {
            this.apiService = apiService;
            _mapper = mapper;
        }

        public async Task<List<ChiTietMonAnDTO>> GetAll()
        {
            var chiTiets = await apiService.GetAsync<List<ChiTietMonAn>>("ChiTietMonAn") ?? new();
            var monAns = await apiService.GetAsync<List<MonAn>>("MonAn") ?? new();
            var theLoais = await apiService.GetAsync<List<TheLoai>>("TheLoai") ?? new();
            var anhs = await apiService.GetAsync<List<Anh>>("Anh") ?? new();
            return chiTiets.Select(ct =>
            {
                // Copies the shared fields through the ReverseMap in MappingProfile. The name,
                // category and images are then filled by lookup, and DanhSachAnh is not filled
                // here.
                var dto = _mapper.Map<ChiTietMonAnDTO>(ct);
                dto.Ten = monAns.FirstOrDefault(x => x.Id == ct.MonAnId)?.Ten;
                dto.TheLoai = theLoais.FirstOrDefault(x => x.Id == ct.TheLoaiId)?.Ten;
                dto.Anhs = anhs.Where(x => x.ChiTietMonAnId == ct.Id).ToList();
                return dto;
            }).ToList();
        }

        /// <summary>
        /// Downloads all four lists through GetAll and only then filters, with an exact
        /// case-sensitive match on MonAnId.
        /// </summary>
        public async Task<List<ChiTietMonAnDTO>> GetChiTiet(string monAnId) =>
            (await GetAll()).Where(x => x.MonAnId == monAnId).ToList();
    }

    public class MonAnService : IMonAnService
    {
    }

    // Keeps uploaded images (only image file types) under wwwroot/uploads, served back from /uploads.
    public class UploadService : IUploadService
    {
        private const string Folder = "wwwroot/uploads";
        private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".gif", ".webp", ".bmp"];

        public async Task<UploadResult?> UploadImageAsync(IBrowserFile file)
        {
            var extension = Path.GetExtension(file.Name);
            // A name without an extension gives an empty string, which is not in the list, so the
            // file is refused with null.
            if (!ImageExtensions.Contains(extension.ToLowerInvariant())) return null;
            Directory.CreateDirectory(Folder);
            // The stored name is a new Guid plus the original extension, so the client's file name
            // is never used on disk.
            var fileName = Guid.NewGuid() + extension;
            await using var target = File.Create(Path.Combine(Folder, fileName));
            // OpenReadStream rejects files larger than 10 × 1024 × 1024 = 10485760 bytes.
            await file.OpenReadStream(10 * 1024 * 1024).CopyToAsync(target);
            return new UploadResult("/uploads/" + fileName, fileName);
        }

        public Task<bool> DeleteImageAsync(string fileName)
        {
            // Path.GetFileName keeps only the last path segment, so only files directly in the
            // upload folder can be removed. That folder is relative to the process's working
            // directory.
            var path = Path.Combine(Folder, Path.GetFileName(fileName));
            if (!File.Exists(path)) return Task.FromResult(false);
            File.Delete(path);
            return Task.FromResult(true);
        }
    }

    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            CreateMap<NguoiDung, KhachHang>();
            CreateMap<NguoiDung, NguoiDung>();
            CreateMap<KhachHangDTO, KhachHang>();
            CreateMap<KhachHang, KhachHangDTO>();
            CreateMap<NhanVienDTO, NhanVien>();
            CreateMap<HoaDonDTO, HoaDon>();
            CreateMap<HoaDonChiTietDTO, HoaDonChiTiet>();
            // ReverseMap adds the opposite direction, which ChiTietMonAnService relies on to map
            // ChiTietMonAn into ChiTietMonAnDTO.
            CreateMap<GiamGiaDTO, GiamGia>().ReverseMap();
            CreateMap<ChiTietMonAnDTO, ChiTietMonAn>().ReverseMap();
            CreateMap<ChiTietMonAnDTO, ChiTietMonAnDTO>();
            CreateMap<AnhDTO, Anh>();
        }
    }
}
