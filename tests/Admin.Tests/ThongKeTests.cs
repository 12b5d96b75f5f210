/*
 * Tests for the statistics page. Each test seeds dishes with a stock record and orders with line
 * items, renders the page, then reads the summary cards, the best-seller table and the stock
 * table. The tests pin down which orders count, by date and by status, and how period filters and
 * a custom date range pick sales.
 */
using API.Models;
using Bunit;
using Xunit;
using ThongKePage = Admin.Components.Pages.ThongKe.ThongKe;

namespace Admin.Tests;

public class ThongKeTests : AdminTest
{
    /// <summary>
    /// Each dish gets its own category named "Món " plus the id and a stock record of 40 at the
    /// given price, which show up in the last columns of both tables.
    /// </summary>
    private async Task Dish(string id, string ten, float gia)
    {
        var theLoai = await Post("TheLoai", new TheLoai { Ten = "Món " + id });
        await Post("MonAn", new MonAn { Id = id, Ten = ten, TrangThai = true });
        await Post("ChiTietMonAn", new ChiTietMonAn { MonAnId = id, TheLoaiId = theLoai.Id, Soluong = 40, Gia = gia, GiaGiam = gia });
    }

    /// <summary>
    /// The order's status list always starts with "Tạo Đơn Hàng" and ends with the given status;
    /// each line carries its own TrangThai flag.
    /// </summary>
    private async Task Sale(DateTime ngayTao, string status, float tongTien, params (string MonAnId, int Soluong, float ThanhTien, bool TrangThai)[] lines)
    {
        var hoaDon = await Post("HoaDon", new HoaDon { NgayTao = ngayTao, TrangThai = ["Tạo Đơn Hàng", status], TongTien = tongTien, TongTienSauKhiGiam = tongTien });
        foreach (var line in lines)
            await Post("HoaDonChiTiet", new HoaDonChiTiet { HoaDonId = hoaDon.Id, MonAnId = line.MonAnId, Soluong = line.Soluong, ThanhTien = line.ThanhTien, TrangThai = line.TrangThai });
    }

    /// <summary>
    /// Runs of whitespace collapse to single spaces, so a card's text can be matched as one line.
    /// </summary>
    private static string Text(IRenderedComponent<ThongKePage> cut, string selector) =>
        System.Text.RegularExpressions.Regex.Replace(cut.Find(selector).TextContent, @"\s+", " ").Trim();

    // The rows of the best sellers (table 0) or of the stock list (table 1).
    private static string[] BestSellers(IRenderedComponent<ThongKePage> cut, int table = 0) =>
        cut.FindAll("tbody")[table].QuerySelectorAll("tr")
            .Select(r => string.Join(" | ", r.QuerySelectorAll("td").Skip(1).Select(td => td.TextContent.Trim()))).ToArray();

    [Fact]
    public async Task CardsBestSellersAndChangeShowWhatTheBackendHolds()
    {
        await Dish("PHO", "Phở bò", 30000);
        // Today's sale earns 60000 and one dated 7 days back earns 30000; the expected "+100%"
        // matches (60000 − 30000) / 30000.
        await Sale(DateTime.Now, "Hoàn Thành", 60000, ("PHO", 2, 60000, true));
        await Sale(DateTime.Now.AddDays(-7), "Hoàn Thành", 30000, ("PHO", 1, 30000, true));
        var cut = RenderLoaded<ThongKePage>();

        cut.WaitForAssertion(() => Assert.Contains("Sản phẩm 2", Text(cut, ".stat-card.today")));
        // The amount is formatted with N0 in the current culture, so the test does not depend on
        // that culture's group separator.
        Assert.Contains((60000m).ToString("N0") + " ₫", Text(cut, ".stat-card.today"));
        Assert.Contains("Đơn thành công 1", Text(cut, ".stat-card.today"));
        Assert.Equal([$"Phở bò | 2 | {60000:N0} ₫ | Món PHO"], BestSellers(cut));
        var weekRevenue = cut.FindAll(".stats-card").Single(c => c.TextContent.Contains("Doanh thu Tuần"));
        Assert.Equal("+100%", weekRevenue.QuerySelector(".stats-percent")!.TextContent);
        // Table 1 lists stock: quantity 40 and price 30000 for the dish.
        Assert.Equal([$"Phở bò | 40 | {30000:N0} ₫ | Món PHO"], BestSellers(cut, 1));
    }

    [Fact]
    public async Task FiltersPickTheSalesOfTheirPeriodAndCustomRange()
    {
        await Dish("PHO", "Phở bò", 30000);
        await Dish("BUN", "Bún chả", 40000);
        // December 31 of the previous year; the test expects it outside every preset period and
        // inside the custom range.
        var lastYear = new DateTime(DateTime.Today.Year - 1, 12, 31);
        await Sale(DateTime.Now, "Hoàn Thành", 30000, ("PHO", 1, 30000, true));
        await Sale(lastYear, "Hoàn Thành", 120000, ("BUN", 3, 120000, true));
        var cut = RenderLoaded<ThongKePage>();
        cut.WaitForAssertion(() => Assert.Single(BestSellers(cut)));

        foreach (var filter in new[] { "NGÀY", "TUẦN", "THÁNG", "NĂM" })
        {
            await Button(cut, filter).ClickAsync(new());
            Assert.Equal([$"Phở bò | 1 | {30000:N0} ₫ | Món PHO"], BestSellers(cut));
        }
        await Button(cut, "TÙY CHỈNH").ClickAsync(new());
        // The custom range runs from December 30 to December 31 of last year, so only the Bún chả
        // sale should remain.
        await cut.FindAll(".custom-date-filter input")[0].ChangeAsync(lastYear.AddDays(-1).ToString("yyyy-MM-dd"));
        await cut.FindAll(".custom-date-filter input")[1].ChangeAsync(lastYear.ToString("yyyy-MM-dd"));
        await Button(cut, "Áp dụng").ClickAsync(new());
        Assert.Equal([$"Bún chả | 3 | {120000:N0} ₫ | Món BUN"], BestSellers(cut));
    }

    [Fact]
    public async Task CompletedCancelledAndReturnedFollowTheOrderAndLineStatuses()
    {
        await Dish("PHO", "Phở bò", 30000);
        // A second stock record for PHO, without a category.
        await Post("ChiTietMonAn", new ChiTietMonAn { MonAnId = "PHO", Soluong = 5, Gia = 30000 });
        // Four orders: completed with an active line, completed with an inactive line, cancelled
        // today and cancelled a year ago.
        await Sale(DateTime.Now, "Hoàn Thành", 60000, ("PHO", 2, 60000, true));
        await Sale(DateTime.Now, "Hoàn Thành", 30000, ("PHO", 1, 30000, false));
        await Sale(DateTime.Now, "Đã Hủy", 30000, ("PHO", 1, 30000, true));
        await Sale(DateTime.Now.AddYears(-1), "Đã Hủy", 30000, ("PHO", 1, 30000, true));
        var cut = RenderLoaded<ThongKePage>();

        cut.WaitForAssertion(() => Assert.Contains("Đơn thành công 2", Text(cut, ".stat-card.year")));
        // The expected figures count 2 products from the active line only, 2 completed orders, 1
        // cancelled and 1 returned, the returned one being the completed order whose line is
        // inactive.
        Assert.Contains("Sản phẩm 2 | Đơn thành công 2 | Đơn huỷ 1 | Đơn trả 1", Text(cut, ".stat-card.today"));
        // Revenue 90000 is 60000 plus 30000, so both completed orders count even though one line
        // was returned.
        Assert.Contains((90000m).ToString("N0") + " ₫", Text(cut, ".stat-card.today"));
        // The year card must match today's, which leaves out the cancellation dated a year back.
        Assert.Contains("Sản phẩm 2 | Đơn thành công 2 | Đơn huỷ 1 | Đơn trả 1", Text(cut, ".stat-card.year"));
        Assert.Equal([$"Phở bò | 2 | {60000:N0} ₫ | Món PHO"], BestSellers(cut));
    }
}
