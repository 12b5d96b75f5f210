/*
 * Plain data records for food items, catalogue lookups, people, vouchers, invoices and addresses,
 * sent to and from the backend as JSON. They have no navigation properties. Records point at each
 * other only through id fields, such as ChiTietMonAn.MonAnId, Anh.ChiTietMonAnId,
 * NhanVien.NguoiDungId and ChucVuId, HoaDonChiTiet.HoaDonId and DiaChi.KhachHangId, and the admin
 * services join them in memory. Most ids are Guids, while MonAn and GiamGia use string ids.
 */
using System.ComponentModel.DataAnnotations;

namespace API.Models
{
    public class MonAn
    {
        /// <summary>
        /// Other records store this string key as MonAnId, and the tests give it readable values
        /// such as "PHO" instead of a Guid.
        /// </summary>
        public string Id { get; set; } = "";
        public string Ten { get; set; } = "";
        public string? Mota { get; set; }
        public DateTime? HanSuDung { get; set; }
        public bool TrangThai { get; set; }
    }

    /// <summary>
    /// One stocked variant of a MonAn, where Soluong is the stock on hand. The sale tests expect a
    /// line to be priced at GiaGiam rather than Gia, e.g. 2 × 45000 = 90000.
    /// </summary>
    public class ChiTietMonAn
    {
        public Guid Id { get; set; }
        public string MonAnId { get; set; } = "";
        public Guid TheLoaiId { get; set; }
        public Guid ThuongHieuId { get; set; }
        public Guid NhaCungCapId { get; set; }
        public Guid DongGoiId { get; set; }
        public int Soluong { get; set; }
        public bool TrangThai { get; set; }
        public string? Mota { get; set; }
        public float Gia { get; set; }
        public float GiaGiam { get; set; }
    }

    public class Anh
    {
        public Guid Id { get; set; }
        public string Ten { get; set; } = "";
        public string DuongDan { get; set; } = "";
        public Guid ChiTietMonAnId { get; set; }
    }

    public class TheLoai
    {
        public Guid Id { get; set; }
        public string Ten { get; set; } = "";
        public string? Mota { get; set; }
    }

    public class ThuongHieu
    {
        public Guid Id { get; set; }
        public string Ten { get; set; } = "";
        public string? Mota { get; set; }
    }

    public class NhaCungCap
    {
        public Guid Id { get; set; }
        public string Ten { get; set; } = "";
        public string? Mota { get; set; }
    }

    public class DongGoi
    {
        public Guid Id { get; set; }
        public string Ten { get; set; } = "";
        public string? Mota { get; set; }
    }

    public class KhachHang
    {
        public Guid Id { get; set; }
        public string? Ho { get; set; }
        public string? Ten { get; set; }
        public string? Sdt { get; set; }
        public string? Gmail { get; set; }
        public string? GhiChu { get; set; }
        public DateTime NgaySinh { get; set; }
        public bool TrangThai { get; set; }
    }

    public class NguoiDung
    {
        public Guid Id { get; set; }
        public string? Ho { get; set; }
        public string? Ten { get; set; }
        public string? Sdt { get; set; }
        public string? Gmail { get; set; }
        public DateTime NgaySinh { get; set; }
    }

    public class NhanVien
    {
        public Guid Id { get; set; }
        public Guid NguoiDungId { get; set; }
        public Guid ChucVuId { get; set; }
        public bool TrangThai { get; set; }
        /// <summary>
        /// Set to local time when the object is constructed, and that also happens during JSON
        /// deserialization, so a payload without this field gets the time it was read.
        /// </summary>
        public DateTime NgayVaoLam { get; set; } = DateTime.Now;
    }

    public class ChucVu
    {
        public Guid Id { get; set; }
        public string Ten { get; set; } = "";
    }

    public class GiamGia
    {
        public string? Id { get; set; }
        /// <summary>
        /// These Required messages take effect only where the model is validated through data
        /// annotations; the record itself does not enforce them.
        /// </summary>
        [Required(ErrorMessage = "Vui lòng nhập tên voucher")]
        public string? Ten { get; set; }
        public string? MoTa { get; set; }
        /// <summary>
        /// The sale tests use a voucher with either a percentage here or a fixed SoTienKhuyenMai:
        /// 20 % off 180000 gives 144000, and 50000 off gives 130000.
        /// </summary>
        public int? PhanTramKhuyenMai { get; set; }
        [Required(ErrorMessage = "Vui lòng nhập số lượng")]
        public int? Soluong { get; set; }
        public int? DaSuDung { get; set; }
        public float? SoTienKhuyenMai { get; set; }
        public float? SoTienToiThieu { get; set; }
        public DateTime NgayBatDau { get; set; }
        public DateTime NgayKetThuc { get; set; }
        public bool TrangThai { get; set; }
        public bool ApDungSanPham { get; set; }
    }

    public class HoaDon
    {
        public Guid Id { get; set; }
        public Guid? KhachHangId { get; set; }
        public string? GiamGiaId { get; set; }
        /// <summary>
        /// A list of status strings rather than a single value, so a cancelled invoice can read
        /// ["Tạo Đơn Hàng", "Đã Hủy"] and a finished one contains "Hoàn Thành".
        /// </summary>
        public List<string> TrangThai { get; set; } = new();
        public float TongTien { get; set; }
        public float TongTienSauKhiGiam { get; set; }
        public string? GhiChu { get; set; }
        public DateTime NgayTao { get; set; } = DateTime.Now;
    }

    public class HoaDonChiTiet
    {
        public Guid Id { get; set; }
        public Guid HoaDonId { get; set; }
        /// <summary>
        /// Holds the MonAn's string id, not the ChiTietMonAn Guid, and the tests expect ThanhTien
        /// to be the line total before any voucher.
        /// </summary>
        public string MonAnId { get; set; } = "";
        public int Soluong { get; set; }
        public float ThanhTien { get; set; }
        public bool TrangThai { get; set; } = true;
    }

    public class DiaChi
    {
        public Guid Id { get; set; }
        public Guid KhachHangId { get; set; }
        public string? TinhThanhPho { get; set; }
        public string? QuanHuyen { get; set; }
        public string? XaPhuongThiTran { get; set; }
        public string? DiaChiCuThe { get; set; }
    }
}
