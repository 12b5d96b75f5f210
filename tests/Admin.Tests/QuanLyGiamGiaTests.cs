/*
 * Tests for the voucher management page. Each test seeds vouchers through the base class's backend
 * helpers or the page's own form, renders the page with bUnit, and then checks both the rendered
 * table and the records read back from the backend. The tests expect the backend to start each
 * test with no vouchers; the second test asserts an empty store after a rejected submit.
 */
using API.Models;
using Bunit;
using Xunit;
using Admin.Components.Pages.GiamGia;

namespace Admin.Tests;

public class QuanLyGiamGiaTests : AdminTest
{
    /// <summary>
    /// Each body row's first cell ending in a nested last div is expected to hold the voucher name,
    /// as the "Giảm 30K" check below shows. The null-forgiving operator makes a row without that
    /// element throw rather than be skipped.
    /// </summary>
    private static string[] Listed(IRenderedComponent<QuanLyGiamGia> cut) =>
        cut.FindAll("tbody tr").Select(r => r.QuerySelector("td div div:last-child")!.TextContent.Trim()).ToArray();

    [Fact]
    public async Task ShowsAVoucherTheBackendHolds()
    {
        // An active voucher whose end date lies 30 days ahead, so the status column should read
        // "Hoạt động".
        await Post("GiamGia", new GiamGia { Id = "TET2027", Ten = "Khuyến mãi Tết", PhanTramKhuyenMai = 15, Soluong = 100, TrangThai = true, NgayKetThuc = DateTime.Today.AddDays(30) });
        var cut = RenderLoaded<QuanLyGiamGia>();
        // The list fills in asynchronously, so this waits for the code to appear before the plain
        // asserts that follow.
        cut.WaitForAssertion(() => Assert.Contains("TET2027", cut.Find("tbody").TextContent));
        Assert.Contains("Khuyến mãi Tết", cut.Find("tbody").TextContent);
        Assert.Contains("Hoạt động", cut.Find("tbody").TextContent);
    }

    [Fact]
    public async Task VoucherCreatedThroughTheFormIsStoredAndListed()
    {
        var cut = RenderLoaded<QuanLyGiamGia>();
        await Button(cut, "Tạo voucher").ClickAsync(new());
        // Choosing "fixed" routes the typed amount into SoTienKhuyenMai and leaves
        // PhanTramKhuyenMai null, as the stored tuple confirms.
        await cut.Find("select").ChangeAsync("fixed");
        await cut.Find("input[placeholder='50000']").ChangeAsync("30000");
        await cut.Find("input[placeholder='1000']").ChangeAsync("50");
        // The second date input gets an end date 10 days from today, formatted yyyy-MM-dd as HTML
        // date inputs expect.
        await cut.FindAll("input[type=date]")[1].ChangeAsync(DateTime.Today.AddDays(10).ToString("yyyy-MM-dd"));
        // This submit leaves the name empty on purpose: the page must show its validation message
        // and store nothing.
        await cut.Find("form").SubmitAsync(new());
        Assert.Contains("Vui lòng nhập tên voucher", cut.Markup);
        Assert.Empty(await Get<GiamGia>("GiamGia"));

        await cut.Find("input[placeholder='Tên hiển thị']").ChangeAsync("Giảm 30K");
        await cut.Find("form").SubmitAsync(new());

        var stored = (await WaitFor<GiamGia>("GiamGia", 1)).Single();
        // A single tuple comparison checks the name, the fixed amount 30000, the null percentage,
        // the quantity 50 and the active flag together.
        Assert.Equal(("Giảm 30K", 30000f, null, 50, true), (stored.Ten, stored.SoTienKhuyenMai, stored.PhanTramKhuyenMai, stored.Soluong, stored.TrangThai));
        // No code was typed, so a non-empty Id shows that one was generated on save.
        Assert.False(string.IsNullOrEmpty(stored.Id));
        cut.WaitForAssertion(() => Assert.Equal(["Giảm 30K"], Listed(cut)));
        Assert.Contains("Hoạt động", cut.Find("tbody").TextContent);
    }

    [Fact]
    public async Task TabsFollowTheStatusRulesAndSearchMatchesCodeOrName()
    {
        // The three seeds separate the tabs: active and not yet expired, active but ended
        // yesterday, and inactive, which must land in "Nháp" although its end date has also
        // passed.
        await Post("GiamGia", new GiamGia { Id = "ACTIVE1", Ten = "Đang chạy", PhanTramKhuyenMai = 5, TrangThai = true, NgayKetThuc = DateTime.Today.AddDays(3) });
        await Post("GiamGia", new GiamGia { Id = "OLD1", Ten = "Đã qua", PhanTramKhuyenMai = 5, TrangThai = true, NgayKetThuc = DateTime.Today.AddDays(-1) });
        await Post("GiamGia", new GiamGia { Id = "DRAFT1", Ten = "Bản nháp", PhanTramKhuyenMai = 5, TrangThai = false, NgayKetThuc = DateTime.Today.AddDays(-1) });
        var cut = RenderLoaded<QuanLyGiamGia>();
        cut.WaitForAssertion(() => Assert.Equal(3, Listed(cut).Length));

        await Button(cut, "Hoạt động").ClickAsync(new());
        Assert.Equal(["Đang chạy"], Listed(cut));
        await Button(cut, "Hết hạn").ClickAsync(new());
        Assert.Equal(["Đã qua"], Listed(cut));
        await Button(cut, "Nháp").ClickAsync(new());
        Assert.Equal(["Bản nháp"], Listed(cut));

        await Button(cut, "Tất cả").ClickAsync(new());
        // "old" finds the code OLD1 despite the case difference, while "nháp" finds the name "Bản
        // nháp", so search covers both fields.
        await cut.Find("input[placeholder='Tìm kiếm voucher...']").InputAsync("old");
        Assert.Equal(["Đã qua"], Listed(cut));
        await cut.Find("input[placeholder='Tìm kiếm voucher...']").InputAsync("nháp");
        Assert.Equal(["Bản nháp"], Listed(cut));
    }

    [Fact]
    public async Task EditKeepsTheVoucherCodeAndUse()
    {
        // DaSuDung is seeded as 4 so the test can check that editing leaves the use count alone.
        await Post("GiamGia", new GiamGia { Id = "SUMMER", Ten = "Hè", PhanTramKhuyenMai = 10, Soluong = 20, DaSuDung = 4, TrangThai = true, NgayKetThuc = DateTime.Today.AddDays(3) });
        var cut = RenderLoaded<QuanLyGiamGia>();
        await Button(cut, "Sửa").ClickAsync(new());
        await cut.Find("input[placeholder='Tên hiển thị']").ChangeAsync("Hè rực rỡ");
        // The input with placeholder '20' carries the percentage; 25 is expected in
        // PhanTramKhuyenMai.
        await cut.Find("input[placeholder='20']").ChangeAsync("25");
        await cut.Find("form").SubmitAsync(new());

        cut.WaitForAssertion(() => Assert.Equal(["Hè rực rỡ"], Listed(cut)));
        var stored = (await Get<GiamGia>("GiamGia")).Single();
        // The code SUMMER and the use count 4 survive the edit, while the name and percentage
        // change.
        Assert.Equal(("SUMMER", "Hè rực rỡ", 25, 4), (stored.Id, stored.Ten, stored.PhanTramKhuyenMai, stored.DaSuDung));
    }
}
