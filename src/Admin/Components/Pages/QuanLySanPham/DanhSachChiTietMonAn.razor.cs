/*
 * A Blazor page for one dish, reached by its id in the route, that loads the dish, its detail
 * variants and four lookup lists from the API, then lets the user edit the dish and add, update or
 * toggle its variants. LoadData fetches the dish and keeps a field-by-field snapshot for
 * cancelling, then the variants through the detail service, then the dropdown lists. One button
 * both enters edit mode and saves the dish with a PUT. The add/edit modal shares isEditingDetail,
 * editingChiTiet and tempChiTietList, which OnChiTietAdded reads to choose between PUT and POST.
 * All outcomes are reported through ShowMessage.
 */
using Admin.Service.IService;
using API.Models;
using API.Models.DTO;
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Admin.Components.Pages.QuanLySanPham
{
    [Route("/mon-an/{MonAnId}")]
    public partial class DanhSachChiTietMonAn : ComponentBase
    {
        [Inject] private IMapper _mapper { get; set; }
        [Inject] private IJSRuntime JS { get; set; }

        /// <summary>
        /// Used as text: appended to the "MonAn/" path and passed to the detail service as it
        /// stands.
        /// </summary>
        [Parameter] public string MonAnId { get; set; } = "";

        /// <summary>
        /// The variants shown on the page: replaced whole by LoadData and appended to after a
        /// successful create.
        /// </summary>
        private List<ChiTietMonAnDTO> danhSachChiTiet = new List<ChiTietMonAnDTO>();
        /// <summary>
        /// Data for the modal: empty when adding, holding just the chosen variant when editing, and
        /// emptied again on close.
        /// </summary>
        private List<ChiTietMonAnDTO> tempChiTietList = new List<ChiTietMonAnDTO>();
        private List<TheLoai> theLoaiList = new List<TheLoai>();
        private List<ThuongHieu> thuongHieuList = new List<ThuongHieu>();
        private List<NhaCungCap> nhaCungCapList = new List<NhaCungCap>();
        private List<DongGoi> dongGoiList = new List<DongGoi>();
        [Inject] private IChiTietMonAnService ChiTietMonAnService { get; set; }
        [Inject] private IMonAnService monAnService { get; set; }
        [Inject] private IApiService apiService { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        
        private MonAn monAn;
        /// <summary>
        /// A separate object holding copies of the dish's fields, not a second reference to monAn,
        /// so edits made through monAn leave it unchanged and CancelEdit can restore from it.
        /// </summary>
        private MonAn originalMonAn;
        private bool isEditMode = false;
        private bool showDetailModal = false;
        private bool isEditingDetail = false;
        
        /// <summary>
        /// The variant being edited; its Id is copied onto the submitted variant so the PUT targets
        /// the same record.
        /// </summary>
        private ChiTietMonAnDTO editingChiTiet;
        
        private string messageContent = "";
        private bool showMessage = false;
        private bool isSuccess = false;

        /// <summary>
        /// Runs once when the component is first initialized.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadData();
        }

        private async Task LoadData()
        {
            try
            {
                // For example, a MonAnId of "5" requests "MonAn/5".
                monAn = await apiService.GetAsync<MonAn>("MonAn/" + MonAnId);
                
                // Lưu bản sao để có thể hủy thay đổi
                if (monAn != null)
                {
                    originalMonAn = new MonAn
                    {
                        Id = monAn.Id,
                        Ten = monAn.Ten,
                        Mota = monAn.Mota,
                        HanSuDung = monAn.HanSuDung,
                        TrangThai = monAn.TrangThai
                    };
                }

                  
                
                var data = await ChiTietMonAnService.GetChiTiet(MonAnId);
                
                // A null result becomes an empty list so the page can always enumerate it.
                danhSachChiTiet = data?.ToList() ?? new List<ChiTietMonAnDTO>();
                

                // The four lookups run one after another; an exception in any of them skips the
                // rest and reaches the catch below.
                await LoadDropdownData();
            }
            catch (Exception ex)
            {
                ShowMessage($"Lỗi khi tải dữ liệu: {ex.Message}", false);
            }
        }

        private async Task LoadDropdownData()
        {
            // Load từ API
            var theLoai = await apiService.GetAsync<List<TheLoai>>("TheLoai");
            // A null response falls back to an empty list, and the same holds for the three lists
            // below.
            theLoaiList = theLoai ?? new List<TheLoai>();

            var thuongHieu = await apiService.GetAsync<List<ThuongHieu>>("ThuongHieu");
            thuongHieuList = thuongHieu ?? new List<ThuongHieu>();

            var nhaCungCap = await apiService.GetAsync<List<NhaCungCap>>("NhaCungCap");
            nhaCungCapList = nhaCungCap ?? new List<NhaCungCap>();

            var dongGoi = await apiService.GetAsync<List<DongGoi>>("DongGoi");
            dongGoiList = dongGoi ?? new List<DongGoi>();
        }

        private async Task ToggleEditMode()
        {
            // The first click only switches to edit mode; the second click saves.
            if (isEditMode)
            {
                // Đang ở chế độ chỉnh sửa, thực hiện lưu
                await SaveMonAn();
            }
            else
            {
                // Bật chế độ chỉnh sửa
                isEditMode = true;
            }
        }

        private void GoBack()
        {
            Navigation.NavigateTo("/quanlysanpham");
        }

        private async Task SaveMonAn()
        {
            try
            {
                if (monAn != null)
                {
                    var success = await apiService.PutAsync<MonAn>("MonAn", monAn);
                    // On failure the page stays in edit mode and the snapshot is not refreshed, so
                    // Cancel still returns to the values from before editing.
                    if (!success)
                    {
                        ShowMessage("Lỗi khi cập nhật món ăn!", false);
                        return;
                    }
                    isEditMode = false;
                    // The snapshot is refreshed only after a successful save, so a later Cancel
                    // returns to the saved values.
                    originalMonAn = new MonAn
                    {
                        Id = monAn.Id,
                        Ten = monAn.Ten,
                        Mota = monAn.Mota,
                        HanSuDung = monAn.HanSuDung,
                        TrangThai = monAn.TrangThai
                    };
                    ShowMessage("Cập nhật món ăn thành công!", true);
                }
            }
            catch (Exception ex)
            {
                ShowMessage($"Lỗi: {ex.Message}", false);
            }
        }

        private void CancelEdit()
        {
            // Only the four editable fields are restored; Id is left as it is.
            if (originalMonAn != null && monAn != null)
            {
                monAn.Ten = originalMonAn.Ten;
                monAn.Mota = originalMonAn.Mota;
                monAn.HanSuDung = originalMonAn.HanSuDung;
                monAn.TrangThai = originalMonAn.TrangThai;
            }
            isEditMode = false;
        }


        private void ShowAddDetailModal()
        {
            isEditingDetail = false;
            editingChiTiet = null;
            // A fresh list so the add modal opens with no rows.
            tempChiTietList = new List<ChiTietMonAnDTO>();
            showDetailModal = true;
        }

        private void EditChiTiet(ChiTietMonAnDTO chiTiet)
        {
            isEditingDetail = true;
            editingChiTiet = chiTiet;
            // The modal receives the same object that sits in danhSachChiTiet, wrapped in a
            // one-item list.
            tempChiTietList = new List<ChiTietMonAnDTO> { chiTiet };
            showDetailModal = true;
        }

        private void CloseDetailModal()
        {
            showDetailModal = false;
            isEditingDetail = false;
            editingChiTiet = null;
            tempChiTietList = new List<ChiTietMonAnDTO>();
        }

        private async Task DoiTrangThai (ChiTietMonAnDTO chiTiet)
        {
            // Calls the browser's confirm dialog; if the user answers no, nothing is changed or
            // sent.
            var confirm = await JSRuntime.InvokeAsync<bool>("confirm", "Bạn có chắc muốn đổi trạng thái không?");
            if (confirm)
            {
                try
                {
                    // The flag is flipped on the listed object itself before the PUT is sent.
                    chiTiet.TrangThai = !chiTiet.TrangThai;
                    var success = await apiService.PutAsync<ChiTietMonAn>("ChiTietMonAn",_mapper.Map<ChiTietMonAn>(chiTiet));
                    
                    // Thêm ảnh mới nếu có
                    if (chiTiet.DanhSachAnh != null)
                    {
                        // Each image is posted on its own, and an exception from one is swallowed
                        // so the rest are still posted.
                        foreach (var anh in chiTiet.DanhSachAnh)
                        {
                            try
                            {
                                await apiService.PostAsync<Anh, Anh>("Anh", _mapper.Map<Anh>(anh));
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    
                    // Only the result of the variant PUT decides which message is shown; the image
                    // posts do not affect it.
                    if (success)
                    {
                        LoadData();
                        ShowMessage("Đổi trạng thái thành công!", true);
                    }
                    else
                    {
                        ShowMessage("Lỗi khi đổi trạng thái!", false);
                    }
                }
                catch (Exception ex)
                {
                    ShowMessage($"Lỗi: {ex.Message}", false);
                }
            }
        }

        private async Task OnChiTietAdded(ChiTietMonAnDTO chiTiet)
        {
            try
            {
                // Update mode needs both the flag and a chosen variant; otherwise the submission
                // is handled as a new one.
                if (isEditingDetail && editingChiTiet != null)
                {
                    // Cập nhật chi tiết hiện có bằng PUT
                    chiTiet.Id = editingChiTiet.Id; // Đảm bảo ID được giữ lại
                    
                    // Cập nhật chi tiết
                    var success = await apiService.PutAsync<ChiTietMonAn>("ChiTietMonAn", _mapper.Map<ChiTietMonAn>(chiTiet));
                    
                    // Thêm ảnh mới nếu có
                    if (chiTiet.DanhSachAnh != null)
                    {
                        foreach (var anh in chiTiet.DanhSachAnh)
                        {
                            try
                            {
                                await apiService.PostAsync<Anh, Anh>("Anh", _mapper.Map<Anh>(anh));
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    LoadData();
                    ShowMessage("Cập nhật chi tiết thành công!", true);
                    CloseDetailModal();
                }
                else
                {
                    // Kiểm tra xem có cùng thuộc tính không
                    var existing = danhSachChiTiet.Find(x => 
                        x.TheLoaiId == chiTiet.TheLoaiId &&
                        x.DongGoiId == chiTiet.DongGoiId &&
                        x.NhaCungCapId == chiTiet.NhaCungCapId &&
                        x.ThuongHieuId == chiTiet.ThuongHieuId);
                
                    // A match means an already loaded variant has the same category, packaging,
                    // supplier and brand ids; for example, submitting ids 1, 2, 3, 4 when such a
                    // variant exists updates that variant instead of posting a second one, and
                    // Find takes the first match.
                    if (existing != null)
                    {
                        // Đang ở chế độ tạo mới nhưng có chi tiết trùng thuộc tính
                        // Cập nhật chi tiết hiện có thay vì tạo mới
                        chiTiet.Id = existing.Id; // Giữ lại ID để cập nhật
                        // In this path the existing variant's prices replace the ones entered in
                        // the modal.
                        chiTiet.Gia = existing.Gia;
                        chiTiet.GiaGiam = existing.GiaGiam;
                        
                        // Gọi PUT để cập nhật
                        var success = await apiService.PutAsync<ChiTietMonAn>("ChiTietMonAn", _mapper.Map<ChiTietMonAn>(chiTiet));
                        // A null image list is treated as empty; each image is linked to the
                        // matched variant's Id, and with no per-image catch a failing post goes to
                        // the outer catch, skipping the success message and leaving the modal
                        // open.
                        foreach (var anh in chiTiet.DanhSachAnh ?? new())
                        {
                            anh.ChiTietMonAnId = chiTiet.Id;
                            await apiService.PostAsync<Anh, Anh>("Anh", _mapper.Map<Anh>(anh));
                        }
                        LoadData();
                        ShowMessage("Cập nhật chi tiết thành công!", true);
                        CloseDetailModal();
                    }
                    else
                    {
                        // Tạo mới chi tiết
                        var result = await apiService.PostAsync<ChiTietMonAn, ChiTietMonAn>("ChiTietMonAn", _mapper.Map<ChiTietMonAn>(chiTiet));
                        
                        // Thêm ảnh mới nếu có
                        if (chiTiet.DanhSachAnh != null && result != null)
                        {
                            // Images are posted only after the variant POST returns an object,
                            // because they need its Id.
                            foreach (var anh in chiTiet.DanhSachAnh)
                            {
                                try
                                {
                                    // Links the image to the Id returned by the POST.
                                    anh.ChiTietMonAnId = result.Id;
                                    await apiService.PostAsync<Anh, Anh>("Anh", _mapper.Map<Anh>(anh));
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        
                        // On success the returned variant is mapped and appended to the local list
                        // rather than reloading every variant.
                        if (result != null)
                        {
                            LoadDropdownData();
                            danhSachChiTiet.Add(_mapper.Map<ChiTietMonAnDTO>(result));
                            ShowMessage("Thêm chi tiết thành công!", true);
                            CloseDetailModal();
                        }
                        else
                        {
                            ShowMessage("Lỗi khi thêm chi tiết!", false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessage($"Lỗi: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Completes at once without changing any state.
        /// </summary>
        private async Task OnChiTietRemoved(ChiTietMonAnDTO chiTiet)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Completes at once without changing any state.
        /// </summary>
        private async Task OnChiTietEdited(ChiTietMonAnDTO chiTiet)
        {
            await Task.CompletedTask;
        }

        private async Task ShowImageLightbox(string imageSrc)
        {
            // Passes the image source to the page script function imageGallery.showLightbox.
            await JSRuntime.InvokeVoidAsync("imageGallery.showLightbox", imageSrc);
        }

        private void ShowMessage(string message, bool success)
        {
            messageContent = message;
            isSuccess = success;
            showMessage = true;
            // Renders at once so the message shows before the hide timer starts.
            StateHasChanged();

            // Ẩn thông báo sau 2 giây
            _ = Task.Run(async () =>
            {
                // After 2000 ms the message is hidden; InvokeAsync moves the re-render back onto
                // the component's dispatcher because this code runs on a thread-pool task.
                await Task.Delay(2000);
                showMessage = false;
                await InvokeAsync(StateHasChanged);
            });
        }
    }
}
