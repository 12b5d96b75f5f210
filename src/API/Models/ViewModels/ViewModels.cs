/*
 * View state for the sales, voucher management and statistics screens. Order holds one open sale
 * tab: its products, an optional customer and address, the invoice details typed in, and the
 * amount the customer pays. ThongTinHoaDon carries the recipient and area fields that matter when
 * IsDelivery is set.
 */
using API.Models.DTO;

namespace API.Models.ViewModels.BanHang
{
    public class Order
    {
        public List<ChiTietMonAnDTO> Products { get; set; } = new();
        public KhachHangDTO? Customer { get; set; }
        public ThongTinHoaDon ThongTinHoaDon { get; set; } = new();
        public DiaChiDTO? Address { get; set; }
        /// <summary>
        /// The tests expect a shortfall warning on confirm while this is below the order total.
        /// </summary>
        public float CustomerPay { get; set; }
    }

    public class ThongTinHoaDon
    {
        public bool IsDelivery { get; set; }
        public string TenNguoiNhan { get; set; } = "";
        public string Sdt { get; set; } = "";
        public string? TinhThanhPho { get; set; }
        public string? QuanHuyen { get; set; }
        public string? XaPhuongThiTran { get; set; }
        public string? DiaChiCuThe { get; set; }
        public string? GhiChu { get; set; }
        public string? GiamGiaId { get; set; }
    }
}

namespace API.Models.ViewModels.QuanLyGiamGia
{
    public class StatCard
    {
        public string Label { get; set; } = "";
        public string Value { get; set; } = "";
        public string Icon { get; set; } = "";
        public string Color { get; set; } = "";
    }

    public class TabItem
    {
        public string Key { get; set; } = "";
        public string Label { get; set; } = "";
    }
}

namespace API.Models.ViewModels.Thongke
{
    public class DanhSachSanPhamBanChay
    {
        public string TenSanPham { get; set; } = "";
        public string Anh { get; set; } = "";
        public string TheLoai { get; set; } = "";
        public int SoLuong { get; set; }
        public float GiaTien { get; set; }
    }
}
