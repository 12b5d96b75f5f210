/*
 * UI tests for the sales page, each against a fresh in-memory backend. They seed a food item and
 * variant, then drive the order tabs, product picker, voucher, payment and delivery inputs. Each
 * test checks both what the page shows and what the backend stored. Totals follow from the seeded
 * 45000 price, e.g. 2 × 45000 = 90000, and 10 % off leaves 81000.
 */
using API.Models;
using Bunit;
using Xunit;
using BanHangPage = Admin.Components.Pages.BanHang.BanHang;

namespace Admin.Tests;

public class BanHangTests : AdminTest
{
    /// <summary>
    /// The variant is posted with an all-zero Guid, so the backend assigns a new id and the
    /// returned copy carries it.
    /// </summary>
    private async Task<ChiTietMonAn> SeedProduct(int stock = 5)
    {
        await Post("MonAn", new MonAn { Id = "PHO", Ten = "Phở bò", TrangThai = true });
        return await Post("ChiTietMonAn", new ChiTietMonAn { MonAnId = "PHO", Soluong = stock, TrangThai = true, Gia = 50000, GiaGiam = 45000 });
    }

    /// <summary>
    /// Uses N0 with the current culture's group separator, so the expected amounts can be compared
    /// with the page text as strings.
    /// </summary>
    private static string Money(float amount) => string.Format("{0:N0} VND", amount);

    /// <summary>
    /// Opens a new order tab, picks the first product, sets its quantity in the picker and adds it,
    /// leaving that order open for the test.
    /// </summary>
    private async Task<IRenderedComponent<BanHangPage>> OrderWithProduct(int quantity)
    {
        var cut = RenderLoaded<BanHangPage>();
        await cut.FindAll(".create-order-btn")[0].ClickAsync(new());
        await cut.Find(".add-btn").ClickAsync(new());
        await cut.WaitForElement("input.qty").ChangeAsync(quantity.ToString());
        await cut.Find("button.add").ClickAsync(new());
        return cut;
    }

    [Fact]
    public async Task WalkInSaleIsStoredWithInvoiceVoucherAndLinesAndNoBlankCustomer()
    {
        await SeedProduct();
        // Posted without an id, so the backend assigns one, and the invoice must reference that id
        // as GiamGiaId.
        var voucher = await Post("GiamGia", new GiamGia { Ten = "GIAM10", PhanTramKhuyenMai = 10, TrangThai = true, NgayKetThuc = DateTime.Today.AddDays(5) });
        var cut = await OrderWithProduct(2);
        await cut.Find("#voucher").ChangeAsync("GIAM10");
        await cut.Find(".pay-input").ChangeAsync("100000");
        await cut.Find(".confirm-btn").ClickAsync(new());

        var hoaDon = (await WaitFor<HoaDon>("HoaDon", 1)).Single();
        var line = (await WaitFor<HoaDonChiTiet>("HoaDonChiTiet", 1)).Single();
        // A walk-in sale must not post an empty KhachHang, and its invoice keeps a null customer
        // id.
        Assert.Empty(await Get<KhachHang>("KhachHang"));
        Assert.Null(hoaDon.KhachHangId);
        Assert.Equal(voucher.Id, hoaDon.GiamGiaId);
        Assert.Equal(90000, hoaDon.TongTien);
        Assert.Equal(81000, hoaDon.TongTienSauKhiGiam);
        Assert.Contains("Hoàn Thành", hoaDon.TrangThai);
        // The line stores the MonAn id "PHO", the quantity, and the pre-voucher amount 2 × 45000 =
        // 90000, and it is marked active.
        Assert.Equal((hoaDon.Id, "PHO", 2, 90000f, true), (line.HoaDonId, line.MonAnId, line.Soluong, line.ThanhTien, line.TrangThai));
        cut.WaitForAssertion(() => Assert.Contains("Đơn hàng đã được ghi nhận.", string.Join("|", SwalMessages())));
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".order-tab")));
    }

    [Fact]
    public async Task EachOrderTabHasItsOwnVoucherAndTheNextStartsUnpaidAfterASale()
    {
        await SeedProduct();
        await Post("GiamGia", new GiamGia { Ten = "GIAM10", PhanTramKhuyenMai = 10, TrangThai = true });
        var cut = await OrderWithProduct(2);
        await cut.Find(".create-order-btn").ClickAsync(new());
        await cut.Find("input.qty").ChangeAsync("1");
        await cut.Find("button.add").ClickAsync(new());
        string Total() => cut.Find(".order-row.total span:last-child").TextContent;
        string? Voucher() => cut.Find("#voucher").GetAttribute("value");

        await cut.FindAll(".order-tab")[0].ClickAsync(new());
        await cut.Find("#voucher").ChangeAsync("GIAM10");
        // The voucher applies to the first tab only: 90000 less 10 % is 81000, while the second
        // tab keeps its single 45000 item and an empty voucher.
        Assert.Equal(Money(81000), Total());
        await cut.FindAll(".order-tab")[1].ClickAsync(new());
        Assert.Equal((Money(45000), null), (Total(), Voucher()));
        await cut.FindAll(".order-tab")[0].ClickAsync(new());
        Assert.Equal((Money(81000), "GIAM10"), (Total(), Voucher()));
        await cut.Find(".pay-input").ChangeAsync("100000");
        await cut.FindAll(".order-tab")[1].ClickAsync(new());
        Assert.Equal("0", cut.Find(".pay-input").GetAttribute("value"));
        await cut.FindAll(".order-tab")[0].ClickAsync(new());
        await cut.Find(".confirm-btn").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".order-tab")));

        // After the sale only the second tab remains, with its own total and its discount, payment
        // and voucher inputs back at their empty values.
        Assert.Equal((Money(45000), "0 %", "0", null), (Total(), cut.Find(".discount-input").GetAttribute("value"), cut.Find(".pay-input").GetAttribute("value"), Voucher()));
        await cut.Find(".confirm-btn").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("Khách còn thiếu " + Money(45000), SwalMessages().Last()));
    }

    [Fact]
    public async Task PickedSavedAddressShowsInTheAreaInputs()
    {
        await SeedProduct();
        // The test picks the first listed customer and then the first listed address, and expects
        // the address's province, district and ward to land in the three area inputs.
        await Post("DiaChi", new DiaChi { TinhThanhPho = "Thành phố Hà Nội", QuanHuyen = "Quận Ba Đình", XaPhuongThiTran = "Phường Phúc Xá", DiaChiCuThe = "12 Phố Quán Thánh" });
        await Post("KhachHang", new KhachHang { Ho = "Trần", Ten = "Lan", Sdt = "0912345678", TrangThai = true });
        var cut = await OrderWithProduct(1);
        await cut.Find("#GiaoHang").ChangeAsync(true);
        await cut.Find(".choose-customer-btn").ClickAsync(new());
        await cut.WaitForElement(".list-group-item").ClickAsync(new());
        await cut.WaitForElement(".address-change-btn").ClickAsync(new());
        await cut.WaitForElement(".list-group-item").ClickAsync(new());

        Assert.Equal(["Thành phố Hà Nội", "Quận Ba Đình", "Phường Phúc Xá"],
            new[] { "#TinhThanh", "#QuanHuyen", "#XaPhuongThiTran" }.Select(id => cut.Find(id).GetAttribute("value")));
    }

    [Fact]
    public async Task ConfirmChecksEachMissingPartBeforeStoring()
    {
        await SeedProduct();
        var cut = RenderLoaded<BanHangPage>();
        await cut.FindAll(".create-order-btn")[0].ClickAsync(new());
        await cut.Find(".confirm-btn").ClickAsync(new());
        // The confirm checks run in a fixed order. Each later step fixes one problem and expects
        // the next message, and nothing is stored until the payment covers the total.
        cut.WaitForAssertion(() => Assert.Contains("Đơn hàng chưa được thêm sản phẩm.", SwalMessages().Last()));

        await cut.Find(".add-btn").ClickAsync(new());
        await cut.WaitForElement("button.add").ClickAsync(new());
        await cut.Find("#GiaoHang").ChangeAsync(true);
        async Task ConfirmSays(string message)
        {
            await cut.Find(".confirm-btn").ClickAsync(new());
            cut.WaitForAssertion(() => Assert.Contains(message, SwalMessages().Last()));
        }
        await ConfirmSays("Chưa nhập thông tin người nhận");
        await cut.Find(".receiver-name-input").ChangeAsync("Lan");
        await cut.Find(".receiver-phone-input").ChangeAsync("12ab");
        await ConfirmSays("Số điện thoại không hợp lệ");
        await cut.Find(".receiver-phone-input").ChangeAsync("0912345678");
        await ConfirmSays("Chưa chọn địa chỉ khu vực");
        await cut.Find("#TinhThanh").ChangeAsync("Thành phố Hà Nội");
        await cut.Find("#QuanHuyen").ChangeAsync("Quận Ba Đình");
        await cut.Find("#XaPhuongThiTran").ChangeAsync("Phường Phúc Xá");
        await ConfirmSays("Địa chỉ cụ thể chưa thêm");
        await cut.Find(".address-detail-input").ChangeAsync("12 Phố Quán Thánh");
        // With delivery chosen, the shortfall is 65000 for one 45000 item, so 20000 is added on
        // top of the goods.
        await ConfirmSays("Khách còn thiếu " + Money(65000));
        Assert.Empty(await Get<HoaDon>("HoaDon"));

        await cut.Find(".pay-input").ChangeAsync("65000");
        await cut.Find(".confirm-btn").ClickAsync(new());
        var hoaDon = (await WaitFor<HoaDon>("HoaDon", 1)).Single();
        // Confirming with a typed recipient stores a customer named Lan and links the invoice to
        // that customer's id.
        Assert.Equal((65000f, (await Get<KhachHang>("KhachHang")).Single(k => k.Ten == "Lan").Id), (hoaDon.TongTienSauKhiGiam, hoaDon.KhachHangId));
    }

    [Fact]
    public async Task AnInvoiceWhoseLineIsRefusedIsCancelledAndTheOrderStaysToConfirmAgain()
    {
        await SeedProduct();
        var cut = await OrderWithProduct(1);
        await cut.Find(".pay-input").ChangeAsync("45000");
        // The backend now answers 500 to invoice line posts, so the invoice is created but its
        // line fails.
        Refused.Add("POST /api/HoaDonChiTiet");
        await cut.Find(".confirm-btn").ClickAsync(new());
        Assert.Contains("Thêm chi tiết hóa đơn thất bại.", SwalMessages().Last());
        // The failed invoice is not removed: it keeps its creation status and gets "Đã Hủy" added.
        Assert.Equal(["Tạo Đơn Hàng", "Đã Hủy"], (await Get<HoaDon>("HoaDon")).Single().TrangThai);

        Refused.Clear();
        await cut.Find(".confirm-btn").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".order-tab")));
        var hoaDons = await Get<HoaDon>("HoaDon");
        // The retry creates a second invoice instead of reusing the cancelled one, and only the
        // new one is completed.
        Assert.Equal(2, hoaDons.Count);
        Assert.Single(hoaDons, h => h.TrangThai.Contains("Hoàn Thành"));
    }

    [Fact]
    public async Task QuantityNeverExceedsStock()
    {
        await SeedProduct(stock: 3);
        var cut = await OrderWithProduct(2);
        await cut.Find(".increase-btn").ClickAsync(new());
        await cut.Find(".increase-btn").ClickAsync(new());
        // With stock 3, the first increase reaches 3 and the second is refused with a
        // maximum-quantity warning.
        Assert.Equal("3", cut.Find(".qty-input").GetAttribute("value"));
        Assert.Contains("Số lượng sản phẩm tối đa", SwalMessages().Last());

        await cut.Find("input.qty").ChangeAsync("2");
        await cut.Find("button.add").ClickAsync(new());
        // Adding 2 more of the same product through the picker is capped by stock as well, so it
        // stays 3 rather than 5.
        Assert.Equal("3", cut.Find(".qty-input").GetAttribute("value"));
    }

    [Fact]
    public async Task PercentageAndFixedVouchersComeOffTheTotal()
    {
        await SeedProduct();
        await Post("GiamGia", new GiamGia { Ten = "PT20", PhanTramKhuyenMai = 20, TrangThai = true });
        await Post("GiamGia", new GiamGia { Ten = "TRU50K", SoTienKhuyenMai = 50000, TrangThai = true });
        var cut = await OrderWithProduct(4);

        await cut.Find("#voucher").ChangeAsync("PT20");
        // 4 × 45000 = 180000, and 20 % off leaves 144000.
        Assert.Equal(Money(144000), cut.Find(".order-row.total span:last-child").TextContent);
        await cut.Find("#voucher").ChangeAsync("TRU50K");
        // Choosing another voucher replaces the first rather than stacking: 180000 − 50000 =
        // 130000.
        Assert.Equal(Money(130000), cut.Find(".order-row.total span:last-child").TextContent);
    }
}
