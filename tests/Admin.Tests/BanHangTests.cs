using API.Models;
using Bunit;
using Xunit;
using BanHangPage = Admin.Components.Pages.BanHang.BanHang;

namespace Admin.Tests;

public class BanHangTests : AdminTest
{
    private async Task<ChiTietMonAn> SeedProduct(int stock = 5)
    {
        await Post("MonAn", new MonAn { Id = "PHO", Ten = "Phở bò", TrangThai = true });
        return await Post("ChiTietMonAn", new ChiTietMonAn { MonAnId = "PHO", Soluong = stock, TrangThai = true, Gia = 50000, GiaGiam = 45000 });
    }

    private static string Money(float amount) => string.Format("{0:N0} VND", amount);

    private IRenderedComponent<BanHangPage> OrderWithProduct(int quantity)
    {
        var cut = RenderLoaded<BanHangPage>();
        cut.FindAll(".create-order-btn")[0].Click();
        cut.Find(".add-btn").Click();
        cut.WaitForElement("input.qty").Change(quantity.ToString());
        cut.Find("button.add").Click();
        return cut;
    }

    [Fact]
    public async Task SaleIsStoredWithCustomerInvoiceVoucherAndLines()
    {
        await SeedProduct();
        var voucher = await Post("GiamGia", new GiamGia { Ten = "GIAM10", PhanTramKhuyenMai = 10, TrangThai = true, NgayKetThuc = DateTime.Today.AddDays(5) });
        var cut = OrderWithProduct(2);
        cut.Find("#voucher").Change("GIAM10");
        cut.Find(".pay-input").Change("100000");
        cut.Find(".confirm-btn").Click();

        var hoaDon = (await WaitFor<HoaDon>("HoaDon", 1)).Single();
        var khachHang = (await Get<KhachHang>("KhachHang")).Single();
        var line = (await WaitFor<HoaDonChiTiet>("HoaDonChiTiet", 1)).Single();
        Assert.Equal(khachHang.Id, hoaDon.KhachHangId);
        Assert.Equal(voucher.Id, hoaDon.GiamGiaId);
        Assert.Equal(90000, hoaDon.TongTien);
        Assert.Equal(81000, hoaDon.TongTienSauKhiGiam);
        Assert.Contains("Hoàn Thành", hoaDon.TrangThai);
        Assert.Equal((hoaDon.Id, "PHO", 2, 90000f, true), (line.HoaDonId, line.MonAnId, line.Soluong, line.ThanhTien, line.TrangThai));
        cut.WaitForAssertion(() => Assert.Contains("Đơn hàng đã được ghi nhận.", string.Join("|", SwalMessages())));
    }

    [Fact]
    public async Task ConfirmChecksEachMissingPartBeforeStoring()
    {
        await SeedProduct();
        var cut = RenderLoaded<BanHangPage>();
        cut.FindAll(".create-order-btn")[0].Click();
        cut.Find(".confirm-btn").Click();
        cut.WaitForAssertion(() => Assert.Contains("Đơn hàng chưa được thêm sản phẩm.", SwalMessages().Last()));

        cut.Find(".add-btn").Click();
        cut.WaitForElement("button.add").Click();
        cut.Find("#GiaoHang").Change(true);
        void ConfirmSays(string message)
        {
            cut.Find(".confirm-btn").Click();
            cut.WaitForAssertion(() => Assert.Contains(message, SwalMessages().Last()));
        }
        ConfirmSays("Chưa nhập thông tin người nhận");
        cut.Find(".receiver-name-input").Change("Lan");
        cut.Find(".receiver-phone-input").Change("12ab");
        ConfirmSays("Số điện thoại không hợp lệ");
        cut.Find(".receiver-phone-input").Change("0912345678");
        ConfirmSays("Chưa chọn địa chỉ khu vực");
        cut.Find("#TinhThanh").Change("Thành phố Hà Nội");
        cut.Find("#QuanHuyen").Change("Quận Ba Đình");
        cut.Find("#XaPhuongThiTran").Change("Phường Phúc Xá");
        ConfirmSays("Địa chỉ cụ thể chưa thêm");
        cut.Find(".address-detail-input").Change("12 Phố Quán Thánh");
        ConfirmSays("Khách còn thiếu " + Money(65000));
        Assert.Empty(await Get<HoaDon>("HoaDon"));

        cut.Find(".pay-input").Change("65000");
        cut.Find(".confirm-btn").Click();
        Assert.Equal(65000, (await WaitFor<HoaDon>("HoaDon", 1)).Single().TongTienSauKhiGiam);
    }

    [Fact]
    public async Task QuantityNeverExceedsStock()
    {
        await SeedProduct(stock: 3);
        var cut = OrderWithProduct(2);
        cut.Find(".increase-btn").Click();
        cut.Find(".increase-btn").Click();
        Assert.Equal("3", cut.Find(".qty-input").GetAttribute("value"));
        Assert.Contains("Số lượng sản phẩm tối đa", SwalMessages().Last());

        cut.Find("input.qty").Change("2");
        cut.Find("button.add").Click();
        Assert.Equal("3", cut.Find(".qty-input").GetAttribute("value"));
    }

    [Fact]
    public async Task PercentageAndFixedVouchersComeOffTheTotal()
    {
        await SeedProduct();
        await Post("GiamGia", new GiamGia { Ten = "PT20", PhanTramKhuyenMai = 20, TrangThai = true });
        await Post("GiamGia", new GiamGia { Ten = "TRU50K", SoTienKhuyenMai = 50000, TrangThai = true });
        var cut = OrderWithProduct(4);

        cut.Find("#voucher").Change("PT20");
        Assert.Equal(Money(144000), cut.Find(".order-row.total span:last-child").TextContent);
        cut.Find("#voucher").Change("TRU50K");
        Assert.Equal(Money(130000), cut.Find(".order-row.total span:last-child").TextContent);
    }
}
