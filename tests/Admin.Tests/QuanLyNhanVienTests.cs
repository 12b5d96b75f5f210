/*
 * Tests for the employee management page. An employee is built from three linked records: a
 * position (ChucVu), a person (NguoiDung) and an employee row (NhanVien) that points to both by
 * id. The tests add employees through the modal form, reject bad fields one at a time, edit names,
 * add positions and toggle status, then compare the rendered rows with what the backend stores.
 * Backend refusals and dialog answers are arranged through the base class before each action.
 */
using API.HeThong;
using API.Models;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Xunit;
using QuanLyNhanVienPage = Admin.Components.Pages.QuanLyNhanVien.QuanLyNhanVien;

namespace Admin.Tests;

public class QuanLyNhanVienTests : AdminTest
{
    /// <summary>
    /// Rows returns each table row's whole text, so checks can look for a name and a position in
    /// the same row.
    /// </summary>
    private static string[] Rows(IRenderedComponent<QuanLyNhanVienPage> cut) =>
        cut.FindAll("tbody tr").Select(r => r.TextContent).ToArray();

    /// <summary>
    /// Returns all three records so tests can compare stored ids and the start date of 2024-03-01
    /// afterwards.
    /// </summary>
    private async Task<(ChucVu, NguoiDung, NhanVien)> SeedEmployee()
    {
        var chucVu = await Post("ChucVu", new ChucVu { Ten = "Bếp trưởng" });
        var nguoiDung = await Post("NguoiDung", new NguoiDung { Ho = "Phạm", Ten = "Cường", Sdt = "0933444555", NgaySinh = new DateTime(1988, 1, 2) });
        var nhanVien = await Post("NhanVien", new NhanVien { NguoiDungId = nguoiDung.Id, ChucVuId = chucVu.Id, TrangThai = true, NgayVaoLam = new DateTime(2024, 3, 1) });
        return (chucVu, nguoiDung, nhanVien);
    }

    // The page, once it lists the seeded employee.
    private IRenderedComponent<QuanLyNhanVienPage> RenderListed()
    {
        var cut = RenderLoaded<QuanLyNhanVienPage>();
        // The seeded person shows as Ho, a space, then Ten: "Phạm Cường".
        cut.WaitForAssertion(() => Assert.Contains("Phạm Cường", cut.Find("tbody").TextContent));
        return cut;
    }

    /// <summary>
    /// Positions load into the form asynchronously, so the helper waits for the option holding the
    /// wanted id before filling fields; the select is looked up inside .modal to reach the form's
    /// own select.
    /// </summary>
    private async Task OpenAddForm(IRenderedComponent<QuanLyNhanVienPage> cut, Guid chucVuId, string ho, string ten, string sdt, string gmail, string ngaySinh)
    {
        await Button(cut, "Thêm Nhân Viên").ClickAsync(new());
        cut.WaitForElement($"option[value='{chucVuId}']");
        await cut.Find("input[placeholder='Nhập họ']").ChangeAsync(ho);
        await cut.Find("input[placeholder='Nhập tên']").ChangeAsync(ten);
        await cut.Find("input[placeholder='Nhập số điện thoại']").ChangeAsync(sdt);
        await cut.Find("input[placeholder='Nhập email']").ChangeAsync(gmail);
        await cut.Find("input[type=date]").ChangeAsync(ngaySinh);
        await cut.Find(".modal select").ChangeAsync(chucVuId.ToString());
    }

    [Fact]
    public async Task EmployeeAddedThroughTheFormIsStoredAndListedWithThePosition()
    {
        await SeedEmployee();
        var chucVu = await Post("ChucVu", new ChucVu { Ten = "Thu ngân" });
        var cut = RenderListed();
        await OpenAddForm(cut, chucVu.Id, "Đỗ", "Mai", "0977111222", "mai@shop.vn", "1999-09-09");
        // The person record is refused, so the page must report an error and leave only the seeded
        // NhanVien, with no employee row for a missing person.
        Refused.Add("POST /api/NguoiDung");
        await cut.Find("form").SubmitAsync(new());
        Assert.Contains("Có lỗi khi lưu nhân viên.", SwalMessages().Last());
        Assert.Single(await Get<NhanVien>("NhanVien"));

        Refused.Clear();
        // The form still holds the same values after the failure, so a plain resubmit is enough.
        await cut.Find("form").SubmitAsync(new());
        // A count of 2 includes the seeded person; the new one is picked out by name.
        var nguoiDung = (await WaitFor<NguoiDung>("NguoiDung", 2)).Single(x => x.Ten == "Mai");
        var nhanVien = (await WaitFor<NhanVien>("NhanVien", 2)).Single(x => x.NguoiDungId == nguoiDung.Id);
        Assert.Equal(("Đỗ", "Mai", "0977111222", "mai@shop.vn"), (nguoiDung.Ho, nguoiDung.Ten, nguoiDung.Sdt, nguoiDung.Gmail));
        // The page sets the start date to today; comparing .Date ignores the time of day.
        Assert.Equal((nguoiDung.Id, chucVu.Id, DateTime.Today), (nhanVien.NguoiDungId, nhanVien.ChucVuId, nhanVien.NgayVaoLam.Date));
        cut.WaitForAssertion(() => Assert.Contains(Rows(cut), r => r.Contains("Đỗ Mai") && r.Contains("Thu ngân")));
    }

    [Fact]
    public async Task SaveRejectsEachBadField()
    {
        var (chucVu, _, _) = await SeedEmployee();
        var cut = RenderListed();
        // A birth date exactly 12 years ago falls below the 13-year minimum.
        var tooYoung = DateTime.Today.AddYears(-12).ToString("yyyy-MM-dd");
        // Each case breaks exactly one field (empty Ho, a digit, punctuation, a 5-digit phone, an
        // email without a dot in the domain, and age) and names the message it should produce.
        var cases = new[]
        {
            ("", "Mai", "0977111222", "mai@shop.vn", "1999-09-09", "Chưa nhập thông tin Họ Tên"),
            ("Đỗ", "Mai1", "0977111222", "mai@shop.vn", "1999-09-09", "Họ hoặc tên chứa ký tự đặc biệt"),
            ("Đỗ", "Mai!", "0977111222", "mai@shop.vn", "1999-09-09", "Họ hoặc tên chứa ký tự đặc biệt"),
            ("Đỗ", "Mai", "12345", "mai@shop.vn", "1999-09-09", "Số điện thoại không hợp lệ"),
            ("Đỗ", "Mai", "0977111222", "mai@shop", "1999-09-09", "Email không hợp lệ"),
            ("Đỗ", "Mai", "0977111222", "mai@shop.vn", tooYoung, "Nhân viên phải từ 13 tuổi trở lên."),
        };
        foreach (var (ho, ten, sdt, gmail, ngaySinh, message) in cases)
        {
            await OpenAddForm(cut, chucVu.Id, ho, ten, sdt, gmail, ngaySinh);
            await cut.Find("form").SubmitAsync(new());
            Assert.Contains(message, SwalMessages().Last());
            // Cancelling and waiting for the modal to close makes the next case open a fresh form.
            await Button(cut, "Hủy").ClickAsync(new());
            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".modal")));
        }
        // No case may store anything, so only the seeded person and employee remain.
        Assert.Single(await Get<NguoiDung>("NguoiDung"));
        Assert.Single(await Get<NhanVien>("NhanVien"));
    }

    [Fact]
    public async Task EditKeepsThePositionAndStartDate()
    {
        var (chucVu, _, nhanVien) = await SeedEmployee();
        var cut = RenderListed();
        await Button(cut, "Sửa").ClickAsync(new());
        await cut.Find("input[placeholder='Nhập tên']").ChangeAsync("Cường Quốc");
        await cut.Find("form").SubmitAsync(new());

        cut.WaitForAssertion(() => Assert.Contains("Thành công Sửa nhân viên thành công.", SwalMessages()));
        Assert.Equal("Cường Quốc", (await Get<NguoiDung>("NguoiDung")).Single().Ten);
        var stored = (await Get<NhanVien>("NhanVien")).Single();
        // An edit must keep the employee id, the position and the start date.
        Assert.Equal((nhanVien.Id, chucVu.Id, nhanVien.NgayVaoLam), (stored.Id, stored.ChucVuId, stored.NgayVaoLam));
        // The start date is shown as dd/MM/yyyy, so 2024-03-01 appears as "01/03/2024".
        cut.WaitForAssertion(() => Assert.Contains(Rows(cut), r => r.Contains("Phạm Cường Quốc") && r.Contains("Bếp trưởng") && r.Contains("01/03/2024")));
    }

    [Fact]
    public async Task NewPositionIsStoredAndThePageReloadsToOfferIt()
    {
        await SeedEmployee();
        var cut = RenderListed();
        await cut.Find("input[placeholder='Tên chức vụ mới']").ChangeAsync("Phục vụ");
        await Button(cut, "Thêm chức vụ").ClickAsync(new());

        Assert.Contains(await Get<ChucVu>("ChucVu"), c => c.Ten == "Phục vụ");
        // Exactly one navigation is expected, with ForceLoad set, so the whole page reloads and
        // the new position is offered.
        Assert.True(Services.GetRequiredService<Bunit.TestDoubles.BunitNavigationManager>().History.Single().Options.ForceLoad);
    }

    [Fact]
    public async Task StatusChangeIsStoredAndAFailedOneIsReportedAndNotShown()
    {
        await SeedEmployee();
        var cut = RenderListed();
        // Swal.fire throws a JSException here; the page reports "Nhân viên không tồn tại" and the
        // badge must still read active.
        JSInterop.Setup<SwalResult>("Swal.fire", _ => true).SetException(new JSException("Mất kết nối"));
        await Button(cut, "Đổi trạng thái").ClickAsync(new());
        Assert.Contains("Nhân viên không tồn tại", SwalMessages().Last());
        Assert.Contains("Hoạt động", cut.Find("tbody tr .badge").TextContent);

        SwalAnswers(true);
        // Once the confirmation is answered yes, the change is stored and the employee becomes
        // inactive.
        await Button(cut, "Đổi trạng thái").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("Đổi trạng thái nhân viên thành công.", SwalMessages().Last()));
        Assert.False((await Get<NhanVien>("NhanVien")).Single().TrangThai);
    }
}
