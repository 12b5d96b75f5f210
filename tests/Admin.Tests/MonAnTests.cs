using API.Models;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Xunit;
using Admin.Components.Pages.QuanLySanPham;

namespace Admin.Tests;

public class MonAnTests : AdminTest
{
    private async Task<TheLoai> SeedDish()
    {
        await Post("MonAn", new MonAn { Id = "BANHMI", Ten = "Bánh mì", Mota = "Giòn", TrangThai = true });
        return await Post("TheLoai", new TheLoai { Ten = "Bánh" });
    }

    private IRenderedComponent<DanhSachChiTietMonAn> RenderDish()
    {
        var cut = Render<DanhSachChiTietMonAn>(p => p.Add(x => x.MonAnId, "BANHMI"));
        // The grid appears only after the page's reads. Settle waits for any renders that follow.
        cut.WaitForElement(".details-grid");
        Settle(cut);
        return cut;
    }

    // Opens ThemChiTietMonAn through the button and waits for its three renders: at its first read, when its lists are in, when its start is done.
    private static async Task OpenDetailForm(IRenderedComponent<DanhSachChiTietMonAn> cut, string button = "Thêm chi tiết")
    {
        await Button(cut, button).ClickAsync(new());
        var form = cut.FindComponent<ThemChiTietMonAn>();
        form.WaitForState(() => form.RenderCount >= 3);
        Settle(cut);
    }

    // Adds a detail of the category with the quantity and one picked image through the form.
    private static async Task AddDetailWithImage(IRenderedComponent<DanhSachChiTietMonAn> cut, Guid theLoaiId, string soLuong, string fileName)
    {
        await OpenDetailForm(cut);
        // The first select in the form is the category, and its option values are the Guid
        // strings.
        await cut.FindAll(".form-section select")[0].ChangeAsync(new() { Value = theLoaiId.ToString() });
        await cut.Find("input[placeholder='Số lượng']").ChangeAsync(new() { Value = soLuong });
        // The upload check looks only at the ".png" in the name, not at the bytes.
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary([137, 80, 78, 71], fileName));
        // Saving before the preview shows would store the detail without its image.
        cut.WaitForElement(".image-gallery img");
        await cut.Find(".form-section .btn-success").ClickAsync(new());
    }

    [Fact]
    public async Task DetailAddedWithAnImageIsStoredAndShownWithItAndAPageFileIsNotTaken()
    {
        var theLoai = await SeedDish();
        var cut = RenderDish();
        await AddDetailWithImage(cut, theLoai.Id, "12", "banhmi.png");

        var chiTiet = (await WaitFor<ChiTietMonAn>("ChiTietMonAn", 1)).Single();
        var anh = (await WaitFor<Anh>("Anh", 1)).Single();
        Assert.Equal(("BANHMI", theLoai.Id, 12, true), (chiTiet.MonAnId, chiTiet.TheLoaiId, chiTiet.Soluong, chiTiet.TrangThai));
        Assert.Equal(chiTiet.Id, anh.ChiTietMonAnId);
        // The file is stored under the image's generated name, relative to the test's working
        // directory.
        Assert.True(File.Exists(Path.Combine("wwwroot/uploads", anh.Ten)));

        var reopened = RenderDish();
        reopened.WaitForAssertion(() => Assert.Equal(anh.DuongDan, reopened.Find(".detail-images img").GetAttribute("src")));
        // Line breaks and double spaces are removed so the label and value compare as one line.
        Assert.Contains("Thể loại: Bánh", reopened.Find(".detail-card").TextContent.Replace("\n", " ").Replace("  ", ""));

        await OpenDetailForm(reopened);
        // ".html" is not an image extension, so it gets no preview and no file.
        reopened.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("<script>alert(1)</script>", "trang.html"));
        Settle(reopened);
        Assert.Empty(reopened.FindAll(".image-preview img"));
        Assert.Empty(Directory.GetFiles("wwwroot/uploads", "*.html"));
    }

    [Fact]
    public async Task DishEditIsStoredOnSaveKeptOpenWhenRefusedAndRestoredOnCancel()
    {
        await SeedDish();
        var cut = RenderDish();
        await Button(cut, "Chỉnh sửa").ClickAsync(new());
        await cut.Find(".product-title-input").ChangeAsync(new() { Value = "Bánh mì pate" });
        Refused.Add("PUT /api/MonAn");
        await Button(cut, "Lưu").ClickAsync(new());
        // A refused save shows an error and keeps the form open with the typed name.
        Assert.Contains("Lỗi khi cập nhật món ăn!", cut.Markup);
        Assert.Equal("Bánh mì pate", cut.Find(".product-title-input").GetAttribute("value"));

        Refused.Clear();
        await Button(cut, "Lưu").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Equal("Bánh mì pate", cut.Find(".product-title").TextContent));
        Assert.Equal("Bánh mì pate", (await Get<MonAn>("MonAn")).Single().Ten);

        await Button(cut, "Chỉnh sửa").ClickAsync(new());
        await cut.Find(".product-title-input").ChangeAsync(new() { Value = "Sai tên" });
        await cut.Find(".form-textarea").ChangeAsync(new() { Value = "Sai mô tả" });
        // Cancel brings back both the name and the description, and stores nothing.
        await Button(cut, "Hủy").ClickAsync(new());
        Assert.Equal(("Bánh mì pate", "Giòn"), (cut.Find(".product-title").TextContent, cut.Find(".product-description").TextContent));
        Assert.Equal("Bánh mì pate", (await Get<MonAn>("MonAn")).Single().Ten);
    }

    [Fact]
    public async Task StatusSwitchAndEditOfADetailAreStoredWithItsPrice()
    {
        var theLoai = await SeedDish();
        await Post("ChiTietMonAn", new ChiTietMonAn { MonAnId = "BANHMI", TheLoaiId = theLoai.Id, Soluong = 5, TrangThai = true, Gia = 20000, GiaGiam = 18000 });
        // The status switch asks the browser's confirm first. This setup answers yes.
        JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);
        var cut = RenderDish();
        await Button(cut, "Đổi trạng thái").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("Đổi trạng thái thành công!", cut.Markup));
        var stored = (await Get<ChiTietMonAn>("ChiTietMonAn")).Single();
        // Only the status flips. The price and stock stay as they were.
        Assert.Equal((false, 20000f, 5), (stored.TrangThai, stored.Gia, stored.Soluong));

        cut = RenderDish();
        await OpenDetailForm(cut, "Sửa");
        await cut.Find("input[placeholder='Số lượng']").ChangeAsync("9");
        await Button(cut, "Cập nhật").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("Cập nhật chi tiết thành công!", cut.Markup));
        stored = (await Get<ChiTietMonAn>("ChiTietMonAn")).Single();
        Assert.Equal(9, stored.Soluong);
        // Changing only the quantity keeps the price, discount price and category.
        Assert.Equal((20000f, 18000f, theLoai.Id), (stored.Gia, stored.GiaGiam, stored.TheLoaiId));
    }

    [Fact]
    public async Task DetailAddedWithAnExistingDetailsAttributesUpdatesItKeepingItsPriceAndAddsTheImage()
    {
        var theLoai = await SeedDish();
        var bd1 = await Post("ChiTietMonAn", new ChiTietMonAn { MonAnId = "BANHMI", TheLoaiId = theLoai.Id, Soluong = 5, TrangThai = true, Gia = 20000, GiaGiam = 18000 });
        await Post("Anh", new Anh { Ten = "cu.png", DuongDan = "/uploads/cu.png", ChiTietMonAnId = bd1.Id });
        var cut = RenderDish();
        // Same dish and category as bd1, so no second detail is added. Its quantity becomes 3
        // rather than 5 + 3, and the new image joins bd1.
        await AddDetailWithImage(cut, theLoai.Id, "3", "moi.png");

        var anhs = await WaitFor<Anh>("Anh", 2);
        Assert.All(anhs, a => Assert.Equal(bd1.Id, a.ChiTietMonAnId));
        var stored = (await Get<ChiTietMonAn>("ChiTietMonAn")).Single();
        Assert.Equal((bd1.Id, 3, 20000f, 18000f), (stored.Id, stored.Soluong, stored.Gia, stored.GiaGiam));
    }

    [Fact]
    public async Task NewCategoryThroughThePlusModalNeedsAName()
    {
        await SeedDish();
        var cut = RenderDish();
        await OpenDetailForm(cut);
        await cut.Find(".btn-add").ClickAsync(new());
        await cut.Find(".modal-box .btn-primary").ClickAsync(new());
        // An empty name is refused, so only the seeded category is stored.
        Assert.Equal("❌ Lỗi khi thêm TheLoai", cut.Find(".success-message").TextContent);
        Assert.Single(await Get<TheLoai>("TheLoai"));

        await cut.Find(".modal-box input").ChangeAsync(new() { Value = "Bánh ngọt" });
        await cut.Find(".modal-box .btn-primary").ClickAsync(new());
        // The new category must also appear as an option in the form's category select.
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(".form-section select")[0].QuerySelectorAll("option"), o => o.TextContent == "Bánh ngọt"));
        Assert.Contains(await Get<TheLoai>("TheLoai"), t => t.Ten == "Bánh ngọt");
    }
}
