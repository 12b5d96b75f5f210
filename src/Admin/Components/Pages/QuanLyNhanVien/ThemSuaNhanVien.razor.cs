/*
 * Code-behind for a Blazor modal that either adds a NhanVien together with its linked NguoiDung or
 * updates both, through IApiService. In edit mode OnParametersSetAsync copies the nv parameter
 * into the private currentnhanvien working copy that the form edits. In add mode that copy starts
 * blank, with the current time as NgaySinh. SaveNhanVien runs its checks in order and stops at the
 * first failure with a Swal.fire warning through JS interop; only then does it send PUT or POST
 * requests. On success, CloseModel resets the working copy and raises OnLoad and then OnClose.
 */
using Admin.Service.IService;
using API.Models;
using API.Models.DTO;
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using System.Text.RegularExpressions;

namespace Admin.Components.Pages.QuanLyNhanVien
{
    public partial class ThemSuaNhanVien
    {
        [Inject]
        private IMapper _mapper { get; set; }
        [Inject]
        private IApiService apiService { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }
        [Parameter] public EventCallback OnLoad { get; set; }
        [Parameter] public bool showModal { get; set; } = false;
        [Parameter] public NhanVienDTO nv { get; set; } = new();

        [Parameter] public bool isEdit { get; set; } = false;


        /// <summary>
        /// Separate from nv, so typing in the form never changes the parent's object; it is rebuilt
        /// in OnParametersSetAsync and CloseModel.
        /// </summary>
        private NhanVienDTO currentnhanvien = new NhanVienDTO() {NgaySinh = DateTime.Now };
        private List<ChucVu> chucVus = new();
        private bool showChucVu = false;
        [Inject]
        private IJSRuntime JS { get; set; } = default!;
        protected override async Task OnInitializedAsync()
        {

            // Loaded once per component instance; a null response becomes an empty list, and
            // entries whose Ten equals "admin" in any letter case are removed from chucVus.
            chucVus = await apiService.GetAsync<List<ChucVu>>("ChucVu");
            chucVus = (chucVus ?? new List<ChucVu>())
    .Where(x => x.Ten.ToLower() != "admin")
    .ToList();
        }



        /// <summary>
        /// Resetting the copy means the next add starts empty; OnLoad is awaited before OnClose, so
        /// the parent's reload callback finishes before its close callback runs.
        /// </summary>
        private async Task CloseModel()
        {
            currentnhanvien = new NhanVienDTO() { NgaySinh = DateTime.Now };
            await OnLoad.InvokeAsync();
            await OnClose.InvokeAsync();
        }
        /// <summary>
        /// Only writes the current NgaySinh to the console; it changes no state.
        /// </summary>
        private void ThemChucVu()
        {
            Console.WriteLine(currentnhanvien.NgaySinh);
        }
        /// <summary>
        /// The checks run in a fixed order and each failing one returns before any API call; the
        /// alert title prefix depends on isEdit.
        /// </summary>
        private async Task SaveNhanVien()
        {
            if (string.IsNullOrWhiteSpace(currentnhanvien.Ten)||string.IsNullOrWhiteSpace(currentnhanvien.Ho))
            {
                string title = isEdit ? "Sửa" : "Thêm";
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = title + " thất bại!",
                    text = "Chưa nhập thông tin Họ Tên",
                    confirmButtonText = "OK"
                });
                return;
            }
            // Fails if either name holds a digit or any character that is neither a Unicode letter
            // nor whitespace, so accented letters and spaces pass but "An2" or a hyphenated name
            // fails.
            if (Regex.IsMatch(currentnhanvien.Ten, @"[\d]|[^\p{L}\s]") || Regex.IsMatch(currentnhanvien.Ho, @"[\d]|[^\p{L}\s]"))
            {
                string title = isEdit ? "Sửa" : "Thêm";
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = title + " thất bại!",
                    text = "Họ hoặc tên chứa ký tự đặc biệt",
                    confirmButtonText = "OK"
                });
                return;
            }
            // The phone number is optional, but if given, the whole string must be 0 or +84
            // followed by exactly nine digits: "0912345678" passes, "912345678" fails.
            if (!string.IsNullOrWhiteSpace(currentnhanvien.Sdt) && !Regex.IsMatch(currentnhanvien.Sdt, @"^(0|\+84)[0-9]{9}$"))
            {
                string title = isEdit ? "Sửa" : "Thêm";
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = title + " thất bại!",
                    text = "Số điện thoại không hợp lệ. Định dạng đúng: 10 số và bắt đầu bằng 0 hoặc +84.",
                    confirmButtonText = "OK"
                });
                return;
            }
            if (!string.IsNullOrWhiteSpace(currentnhanvien.Gmail) && !Regex.IsMatch(currentnhanvien.Gmail, @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$"))
            {
                string title = isEdit ? "Sửa" : "Thêm";
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = title + " thất bại!",
                    text = "Email không hợp lệ. Vui lòng nhập đúng định dạng (VD: example@gmail.com).",
                    confirmButtonText = "OK"
                });
             
                return;
            }
            
            // Age is the year difference, minus one if this year's birthday is still ahead; a
            // birth year 13 years back with a birthday later in the year gives 12 and is rejected.
            var now = DateTime.Today;
            int age = now.Year - currentnhanvien.NgaySinh.Year;
            if (currentnhanvien.NgaySinh.Date > now.AddYears(-age)) age--;

            if (age < 13)
            {
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = "Tuổi không hợp lệ!",
                    text = "Nhân viên phải từ 13 tuổi trở lên.",
                    confirmButtonText = "OK"
                });
                return;
            }

            if (isEdit)
            {
                if (nv != null)
                {
                    // Id is set from NguoiDungId so that the PUT addresses the user linked to this
                    // NhanVien, not the NhanVien's own Id.
                    NguoiDung nd = new NguoiDung
                    {
                        Id = currentnhanvien.NguoiDungId,
                        Ho = currentnhanvien.Ho,
                        Ten = currentnhanvien.Ten,
                        Sdt = currentnhanvien.Sdt,
                        Gmail = currentnhanvien.Gmail,
                        NgaySinh = currentnhanvien.NgaySinh
                    };
                    // Both PUTs are sent even if the first returns false; success is shown and the
                    // modal closed only when both return true.
                    var result = await apiService.PutAsync<NguoiDung>("NguoiDung", _mapper.Map<NguoiDung>(nd));
                    bool ok = await apiService.PutAsync<NhanVien>("NhanVien", _mapper.Map<NhanVien>(currentnhanvien));
                    if (result&&ok)
                    {
                        Console.WriteLine(currentnhanvien.NgaySinh);
                        await JS.InvokeVoidAsync("Swal.fire", new
                        {
                            icon = "success",
                            title = "Thành công",
                            text = "Sửa nhân viên thành công.",
                        });
                    }
                    else
                    {
                        await JS.InvokeVoidAsync("Swal.fire", new
                        {
                            icon = "warning",
                            title = "Lỗi!",
                            text = "Có lỗi khi lưu nhân viên.",
                        });
                        return;
                    }
                }
                else
                {
                    // In edit mode with no nv there is nothing to update, so the modal is closed
                    // after the alert.
                    await JS.InvokeVoidAsync("Swal.fire", new
                    {
                        icon = "warning",
                        title = "Lỗi hệ thống!",
                        text = "Nhân viên không tồn tại",
                        confirmButtonText = "OK"
                    });
                    await CloseModel();
                    return;
                }
            }
            else
            {
                // NguoiDung is created first because the NhanVien POST needs the Id that this call
                // returns.
                var nd = new NguoiDung
                {
                    Ho = currentnhanvien.Ho,
                    Ten = currentnhanvien.Ten,
                    Sdt = currentnhanvien.Sdt,
                    Gmail = currentnhanvien.Gmail,
                    NgaySinh = currentnhanvien.NgaySinh,
                };
                var resultnd = await apiService.PostAsync<NguoiDung, NguoiDung>("NguoiDung", _mapper.Map<NguoiDung>(nd));
                // Guid.Empty marks a failed user creation.
                currentnhanvien.NguoiDungId = resultnd?.Id ?? Guid.Empty;
                // The NhanVien POST is skipped when the user POST returned null.
                var resultnv = resultnd == null ? null : await apiService.PostAsync<NhanVien, NhanVien>("NhanVien", _mapper.Map<NhanVien>(currentnhanvien));
                if (resultnd != null&&resultnv != null)
                {
                    await JS.InvokeVoidAsync("Swal.fire", new
                    {
                        icon = "success",
                        title = "Thành công",
                        text = "Thêm nhân viên thành công.",
                    });
                }
                else
                {
                    await JS.InvokeVoidAsync("Swal.fire", new
                    {
                        icon = "warning",
                        title = "Lỗi!",
                        text = "Có lỗi khi lưu nhân viên.",
                    });
                    // Returning here keeps the modal open with the entered values so the user can
                    // retry.
                    return;
                }
            }
            // Reached only after a successful add or edit.
            await CloseModel();
        }
        /// <summary>
        /// Runs every time parameters are set, so in edit mode each parent re-render copies nv over
        /// currentnhanvien again and replaces unsaved input; in add mode the working copy is left
        /// as it is.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (isEdit)
            {
                currentnhanvien = new NhanVienDTO
                {
                    Id = nv.Id,
                    Gmail = nv.Gmail,
                    Sdt = nv.Sdt,
                    Ho = nv.Ho,
                    Ten = nv.Ten,
                    TrangThai = nv.TrangThai,
                    NgaySinh = nv.NgaySinh,
                    NguoiDungId = nv.NguoiDungId,
                    ChucVuId = nv.ChucVuId,
                    NgayVaoLam = nv.NgayVaoLam
                };
            }
        }
    }
}
