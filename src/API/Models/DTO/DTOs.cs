/*
 * Display and transfer shapes for the admin side. Most classes inherit an entity unchanged, while
 * some add fields that services fill from related records. The invoice classes mirror HoaDon and
 * HoaDonChiTiet without their Id, NgayTao and line TrangThai, so MappingProfile can turn them into
 * entities before they are posted.
 */
namespace API.Models.DTO
{
    public class GiamGiaDTO : GiamGia
    {
    }

    public class AnhDTO : Anh
    {
    }

    public class DiaChiDTO : DiaChi
    {
    }

    public class KhachHangDTO : KhachHang
    {
        /// <summary>
        /// Joins Ho and Ten with one space and trims the ends, so a null part leaves no stray
        /// space: Ho "Trần" with Ten null gives "Trần".
        /// </summary>
        public string HoTen => $"{Ho} {Ten}".Trim();
    }

    public class NhanVienDTO : NhanVien
    {
        public string? Ho { get; set; }
        public string? Ten { get; set; }
        public string? Sdt { get; set; }
        public string? Gmail { get; set; }
        public DateTime NgaySinh { get; set; }
        public string? TenChucVu { get; set; }
        public string HoTen => $"{Ho} {Ten}".Trim();
    }

    public class ChiTietMonAnDTO : ChiTietMonAn
    {
        public string? Ten { get; set; }
        public string? TheLoai { get; set; }
        public List<Anh> Anhs { get; set; } = new();
        public List<AnhDTO> DanhSachAnh { get; set; } = new();
        public int SoLuongDat { get; set; }
    }

    public class HoaDonDTO
    {
        public Guid? KhachHangId { get; set; }
        public string? GiamGiaId { get; set; }
        public List<string> TrangThai { get; set; } = new();
        public float TongTien { get; set; }
        public float TongTienSauKhiGiam { get; set; }
        public string? GhiChu { get; set; }
    }

    public class HoaDonChiTietDTO
    {
        public Guid HoaDonId { get; set; }
        public string MonAnId { get; set; } = "";
        public int Soluong { get; set; }
        public float ThanhTien { get; set; }
    }
}
