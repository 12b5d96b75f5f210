/*
 * Tests for the customer management page. They cover creating a customer through the modal form,
 * narrowing the table by text search and status, editing with name validation, and changing status
 * through a confirmation dialog whose answers and messages the base class records. Every outcome
 * is checked both in the rendered table and in the records the backend returns.
 */
using API.HeThong;
using Bunit;
using Xunit;
using Admin.Components.Pages.KhachHang;
using KhachHangModel = API.Models.KhachHang;

namespace Admin.Tests;

public class QuanLyKhachHangTests : AdminTest
{
    /// <summary>
    /// Each strong element in the table body holds the full name, written as Ho, a space, then Ten,
    /// for example "Nguyễn Văn Hùng".
    /// </summary>
    private static string[] Listed(IRenderedComponent<QuanLyKhachHang> cut) =>
        cut.FindAll("tbody strong").Select(s => s.TextContent.Trim()).ToArray();

    /// <summary>
    /// The two customers differ in every field the filters use: An is active with a shop.vn email,
    /// Bình is inactive with a 0912 number.
    /// </summary>
    private async Task Seed()
    {
        await Post("KhachHang", new KhachHangModel { Ho = "Trần", Ten = "An", Sdt = "0987000111", Gmail = "an@shop.vn", TrangThai = true });
        await Post("KhachHang", new KhachHangModel { Ho = "Lê", Ten = "Bình", Sdt = "0912000222", Gmail = "binh@mail.vn", TrangThai = false });
    }

    [Fact]
    public async Task CustomerAddedThroughTheFormIsStoredAndListed()
    {
        var cut = RenderLoaded<QuanLyKhachHang>();
        await Button(cut, "Thêm khách hàng").ClickAsync(new());
        await cut.Find("input[placeholder='Nhập họ']").ChangeAsync("Nguyễn Văn");
        await cut.Find("input[placeholder='Nhập tên']").ChangeAsync("Hùng");
        await cut.Find("input[placeholder='Nhập số điện thoại']").ChangeAsync("0901234567");
        await cut.Find("input[placeholder='Nhập email']").ChangeAsync("hung@gmail.com");
        // The yyyy-MM-dd string should be stored as NgaySinh at midnight, 1990-05-20.
        await cut.Find("input[type=date]").ChangeAsync("1990-05-20");
        await cut.Find("textarea").ChangeAsync("Khách quen");
        await cut.Find("form").SubmitAsync(new());

        var stored = (await WaitFor<KhachHangModel>("KhachHang", 1)).Single();
        Assert.Equal(("Nguyễn Văn", "Hùng", "0901234567", "hung@gmail.com", "Khách quen", new DateTime(1990, 5, 20)),
            (stored.Ho, stored.Ten, stored.Sdt, stored.Gmail, stored.GhiChu, stored.NgaySinh));
        cut.WaitForAssertion(() => Assert.Equal(["Nguyễn Văn Hùng"], Listed(cut)));
    }

    [Fact]
    public async Task SearchAndStatusFilterNarrowTheListAndResetRestoresIt()
    {
        await Seed();
        var cut = RenderLoaded<QuanLyKhachHang>();
        cut.WaitForAssertion(() => Assert.Equal(2, Listed(cut).Length));

        // "0912" matches only Bình's phone, and "shop.vn" matches only An's email, so search
        // reaches both fields.
        await cut.Find("input[type=text]").InputAsync("0912");
        Assert.Equal(["Lê Bình"], Listed(cut));
        await cut.Find("input[type=text]").InputAsync("shop.vn");
        Assert.Equal(["Trần An"], Listed(cut));
        // The search is cleared first so that only the status select narrows the list; "false"
        // leaves the inactive customer.
        await cut.Find("input[type=text]").InputAsync("");
        await cut.Find("select").ChangeAsync("false");
        Assert.Equal(["Lê Bình"], Listed(cut));
        // Reset must clear the status filter as well, bringing back both customers.
        await Button(cut, "Đặt lại").ClickAsync(new());
        Assert.Equal(2, Listed(cut).Length);
    }

    [Fact]
    public async Task EditIsStoredAndTheFormChecksTheName()
    {
        await Seed();
        var cut = RenderLoaded<QuanLyKhachHang>();
        cut.WaitForAssertion(() => Assert.Equal(2, Listed(cut).Length));
        // The first row is expected to be Trần An, and its first button opens the edit form.
        await cut.FindAll("tbody tr")[0].QuerySelectorAll("button")[0].ClickAsync(new());
        await cut.Find("input[placeholder='Nhập tên']").ChangeAsync("An2");
        await cut.Find("form").SubmitAsync(new());
        // A digit in the name is rejected with a dialog message, which SwalMessages exposes in
        // order.
        Assert.Contains("Họ hoặc tên chứa ký tự đặc biệt", SwalMessages().Last());

        // Accented letters such as in "Ánh" must pass the same check.
        await cut.Find("input[placeholder='Nhập tên']").ChangeAsync("Ánh");
        await cut.Find("form").SubmitAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("Trần Ánh", Listed(cut)));
        var stored = (await Get<KhachHangModel>("KhachHang")).Single(k => k.Ho == "Trần");
        // Phone and status must stay as seeded after a name-only edit.
        Assert.Equal(("Ánh", "0987000111", true), (stored.Ten, stored.Sdt, stored.TrangThai));
    }

    [Fact]
    public async Task StatusChangeIsStoredWhenConfirmedAndNotWhenCancelledOrRefused()
    {
        await Seed();
        var cut = RenderLoaded<QuanLyKhachHang>();
        cut.WaitForAssertion(() => Assert.Equal(2, Listed(cut).Length));

        // A declined confirmation must report that nothing changed and leave An active.
        SwalAnswers(false);
        await Button(cut, "Đổi trạng thái").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("Không có thay đổi nào được thực hiện.", SwalMessages().Last()));
        Assert.True((await Get<KhachHangModel>("KhachHang")).Single(k => k.Ten == "An").TrangThai);

        SwalAnswers(true);
        // Confirmed this time, but the PUT is expected to fail, so the error message appears and
        // the badge must still read active, not "Không…".
        Refused.Add("PUT /api/KhachHang");
        await Button(cut, "Đổi trạng thái").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("Có lỗi khi đổi trạng thái khách hàng.", SwalMessages().Last()));
        Assert.Contains("Hoạt động", cut.Find("tbody tr .badge").TextContent);
        Assert.DoesNotContain("Không", cut.Find("tbody tr .badge").TextContent);

        // With the refusal cleared and yes still answered, the change goes through and An's stored
        // status becomes false.
        Refused.Clear();
        await Button(cut, "Đổi trạng thái").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("Đổi trạng thái khách hàng thành công.", SwalMessages().Last()));
        Assert.False((await Get<KhachHangModel>("KhachHang")).Single(k => k.Ten == "An").TrangThai);
    }
}
