/*
 * Add/edit dialog for a customer. In edit mode, OnParametersSet copies the parent's khach into
 * currentkhach, so typing does not touch the parent's object. SaveKhachHang checks names, phone,
 * email and age, and stops at the first failure with a Swal warning. It then maps to KhachHang and
 * PUTs (edit) or POSTs (add). Only on success does CloseModel reset the form, ask the parent to
 * reload and then close.
 */
using Admin.Service.IService;
using API.Models.DTO;
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Text.RegularExpressions;

namespace Admin.Components.Pages.KhachHang
{
    public partial class ThemSuaKhachHang
    {
        [Inject] private IMapper _mapper { get; set; } = default!;
        [Inject] private IApiService apiService { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Parameter] public EventCallback OnClose { get; set; }
        [Parameter] public EventCallback OnLoad { get; set; }
        [Parameter] public bool showModal { get; set; } = false;
        [Parameter] public KhachHangDTO khach { get; set; } = new();
        [Parameter] public bool isEdit { get; set; } = false;

        private KhachHangDTO currentkhach = new KhachHangDTO() { NgaySinh = DateTime.Now };

        private async Task CloseModel()
        {
            currentkhach = new KhachHangDTO() { NgaySinh = DateTime.Now };
            await OnLoad.InvokeAsync();
            await OnClose.InvokeAsync();
        }

        private async Task Warn(string title, string text)
        {
            // Property names are lowercase because the anonymous object becomes the options object
            // of the JavaScript Swal.fire call.
            await JS.InvokeVoidAsync("Swal.fire", new { icon = "warning", title, text, confirmButtonText = "OK" });
        }

        private async Task SaveKhachHang()
        {
            string title = (isEdit ? "Sửa" : "Thêm") + " thất bại!";
            if (string.IsNullOrWhiteSpace(currentkhach.Ten) || string.IsNullOrWhiteSpace(currentkhach.Ho))
            {
                await Warn(title, "Chưa nhập thông tin Họ Tên");
                return;
            }
            // Rejects any character that is not a letter or whitespace, digits included. Accented
            // letters count as letters, so "Trần" passes while "Tr4n" and "Lan!" do not.
            if (Regex.IsMatch(currentkhach.Ten, @"[\d]|[^\p{L}\s]") || Regex.IsMatch(currentkhach.Ho, @"[\d]|[^\p{L}\s]"))
            {
                await Warn(title, "Họ hoặc tên chứa ký tự đặc biệt");
                return;
            }
            // Phone and email are optional and are checked only when filled in. "0912345678" and
            // "+84912345678" both pass, the second with nine digits after +84.
            if (!string.IsNullOrWhiteSpace(currentkhach.Sdt) && !Regex.IsMatch(currentkhach.Sdt, @"^(0|\+84)[0-9]{9}$"))
            {
                await Warn(title, "Số điện thoại không hợp lệ. Định dạng đúng: 10 số và bắt đầu bằng 0 hoặc +84.");
                return;
            }
            if (!string.IsNullOrWhiteSpace(currentkhach.Gmail) && !Regex.IsMatch(currentkhach.Gmail, @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$"))
            {
                await Warn(title, "Email không hợp lệ. Vui lòng nhập đúng định dạng (VD: example@gmail.com).");
                return;
            }
            var now = DateTime.Today;
            int age = now.Year - currentkhach.NgaySinh.Year;
            // Subtracting years alone over-counts while this year's birthday is still ahead, so
            // one year is taken off. Someone born 13 years ago tomorrow gets 13 from the years,
            // then 12, and is rejected.
            if (currentkhach.NgaySinh.Date > now.AddYears(-age)) age--;
            if (age < 13)
            {
                await Warn("Tuổi không hợp lệ!", "Khách hàng phải từ 13 tuổi trở lên.");
                return;
            }

            var khachHang = _mapper.Map<API.Models.KhachHang>(currentkhach);
            // PutAsync reports success by status code alone. For POST, success means the backend
            // returned a body that deserialized to a non-null customer.
            bool ok = isEdit
                ? await apiService.PutAsync("KhachHang", khachHang)
                : await apiService.PostAsync<API.Models.KhachHang, API.Models.KhachHang>("KhachHang", khachHang) != null;
            await JS.InvokeVoidAsync("Swal.fire", ok
                ? new { icon = "success", title = "Thành công", text = (isEdit ? "Sửa" : "Thêm") + " khách hàng thành công." }
                : new { icon = "warning", title = "Lỗi!", text = "Có lỗi khi lưu khách hàng." });
            if (ok) await CloseModel();
        }

        protected override void OnParametersSet()
        {
            if (isEdit)
            {
                currentkhach = new KhachHangDTO
                {
                    Id = khach.Id,
                    Ho = khach.Ho,
                    Ten = khach.Ten,
                    Sdt = khach.Sdt,
                    Gmail = khach.Gmail,
                    NgaySinh = khach.NgaySinh,
                    TrangThai = khach.TrangThai,
                    GhiChu = khach.GhiChu
                };
            }
        }
    }
}
