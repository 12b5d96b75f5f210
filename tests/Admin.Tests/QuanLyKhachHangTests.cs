using API.HeThong;
using Bunit;
using Xunit;
using Admin.Components.Pages.KhachHang;
using KhachHangModel = API.Models.KhachHang;

namespace Admin.Tests;

public class QuanLyKhachHangTests : AdminTest
{
    private static string[] Listed(IRenderedComponent<QuanLyKhachHang> cut) =>
        cut.FindAll("tbody strong").Select(s => s.TextContent.Trim()).ToArray();

    private async Task Seed()
    {
        await Post("KhachHang", new KhachHangModel { Ho = "Trần", Ten = "An", Sdt = "0987000111", Gmail = "an@shop.vn", TrangThai = true });
        await Post("KhachHang", new KhachHangModel { Ho = "Lê", Ten = "Bình", Sdt = "0912000222", Gmail = "binh@mail.vn", TrangThai = false });
    }

    [Fact]
    public async Task CustomerAddedThroughTheFormIsStoredAndListed()
    {
        var cut = RenderLoaded<QuanLyKhachHang>();
        Button(cut, "Thêm khách hàng").Click();
        cut.Find("input[placeholder='Nhập họ']").Change("Nguyễn Văn");
        cut.Find("input[placeholder='Nhập tên']").Change("Hùng");
        cut.Find("input[placeholder='Nhập số điện thoại']").Change("0901234567");
        cut.Find("input[placeholder='Nhập email']").Change("hung@gmail.com");
        cut.Find("input[type=date]").Change("1990-05-20");
        cut.Find("textarea").Change("Khách quen");
        cut.Find("form").Submit();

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

        cut.Find("input[type=text]").Input("0912");
        Assert.Equal(["Lê Bình"], Listed(cut));
        cut.Find("input[type=text]").Input("shop.vn");
        Assert.Equal(["Trần An"], Listed(cut));
        cut.Find("input[type=text]").Input("");
        cut.Find("select").Change("false");
        Assert.Equal(["Lê Bình"], Listed(cut));
        Button(cut, "Đặt lại").Click();
        Assert.Equal(2, Listed(cut).Length);
    }

    [Fact]
    public async Task EditIsStoredAndTheFormChecksTheName()
    {
        await Seed();
        var cut = RenderLoaded<QuanLyKhachHang>();
        cut.WaitForAssertion(() => Assert.Equal(2, Listed(cut).Length));
        cut.FindAll("tbody tr")[0].QuerySelectorAll("button")[0].Click();
        cut.Find("input[placeholder='Nhập tên']").Change("An2");
        cut.Find("form").Submit();
        Assert.Contains("Họ hoặc tên chứa ký tự đặc biệt", SwalMessages().Last());

        cut.Find("input[placeholder='Nhập tên']").Change("Ánh");
        cut.Find("form").Submit();
        cut.WaitForAssertion(() => Assert.Contains("Trần Ánh", Listed(cut)));
        var stored = (await Get<KhachHangModel>("KhachHang")).Single(k => k.Ho == "Trần");
        Assert.Equal(("Ánh", "0987000111", true), (stored.Ten, stored.Sdt, stored.TrangThai));
    }

    [Fact]
    public async Task StatusChangeIsStoredWhenConfirmedAndNotWhenCancelled()
    {
        await Seed();
        var cut = RenderLoaded<QuanLyKhachHang>();
        cut.WaitForAssertion(() => Assert.Equal(2, Listed(cut).Length));

        SwalAnswers(false);
        Button(cut, "Đổi trạng thái").Click();
        cut.WaitForAssertion(() => Assert.Contains("Không có thay đổi nào được thực hiện.", SwalMessages().Last()));
        Assert.True((await Get<KhachHangModel>("KhachHang")).Single(k => k.Ten == "An").TrangThai);

        SwalAnswers(true);
        Button(cut, "Đổi trạng thái").Click();
        cut.WaitForAssertion(() => Assert.Contains("Đổi trạng thái khách hàng thành công.", SwalMessages().Last()));
        Assert.False((await Get<KhachHangModel>("KhachHang")).Single(k => k.Ten == "An").TrangThai);
    }
}
