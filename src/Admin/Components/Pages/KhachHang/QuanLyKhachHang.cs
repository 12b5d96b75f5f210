/*
 * Renders a routable Blazor admin page that lists KhachHangDTO records with search, status
 * filtering and client-side paging. LoadData fetches the full list once through khachHangService,
 * and ApplyFilter turns that cache plus searchTerm, statusFilter and currentPage into the page
 * slice filteredKhachHangs and the count totalCount. BuildRenderTree reads only those derived
 * fields, so every handler that changes the cache, a filter or the page must call ApplyFilter
 * before the render that follows the event. The same selectedKhachHang field feeds both the
 * add/edit child component and the inline detail modal. Status toggling confirms through the
 * JavaScript Swal.fire function and sends a PUT through apiService.
 */
using Admin.Service.IService;
using API.HeThong;
using API.Models;
using API.Models.DTO;
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Admin.Components.Pages.KhachHang
{
    [Route("/quanlykhachhang")]
    public class QuanLyKhachHang : ComponentBase
    {
        /// <summary>
        /// AutoMapper instance, used only in DoiTrangThai to copy a DTO into the
        /// API.Models.KhachHang type sent in the PUT.
        /// </summary>
        [Inject] private IMapper _mapper { get; set; }
        [Inject] IApiService apiService { get; set; }
        [Inject] IKhachHangService khachHangService { get; set; }
        [Inject] IJSRuntime JS { get; set; }
        /// <summary>
        /// Full cache from the last LoadData call. It is never filtered in place; ApplyFilter only
        /// reads it, and DoiTrangThai patches single items in it.
        /// </summary>
        List<KhachHangDTO> khachHangs = new List<KhachHangDTO>();
        /// <summary>
        /// Only the rows of the current page after search and status filtering. Its items are the
        /// same object references as in khachHangs, because Where, Skip and Take do not copy them.
        /// </summary>
        List<KhachHangDTO> filteredKhachHangs = new List<KhachHangDTO>();
        /// <summary>
        /// Shared by the edit modal and the detail modal. Closing either one swaps in a fresh empty
        /// instance, and OpenAddModal relies on that to hand the form an empty object.
        /// </summary>
        KhachHangDTO selectedKhachHang = new KhachHangDTO();

        private string searchTerm = "";
        /// <summary>
        /// Holds "", "true" or "false", matching the option values rendered in the status select.
        /// ApplyFilter compares against exactly these strings.
        /// </summary>
        private string statusFilter = "";
        private int currentPage = 1;
        private int pageSize = 10;
        private int totalCount = 0;
        private bool showModal = false;
        private bool showDetailModal = false;
        private bool isEdit = false;

        /// <summary>
        /// The select binds to this property rather than the field, so choosing an option
        /// re-filters immediately through the setter. ResetFilter writes the field directly and
        /// calls ApplyFilter once itself.
        /// </summary>
        private string StatusFilter
        {
            get => statusFilter;
            set
            {
                statusFilter = value;
                Console.WriteLine(statusFilter);
                ApplyFilter();
            }
        }

        /// <summary>
        /// Recomputed on each read from the filtered count. For example, 25 matches with pageSize
        /// 10 gives ceil(2.5) = 3, and 0 matches gives 0 pages.
        /// </summary>
        private int totalPages => (int)Math.Ceiling((double)totalCount / pageSize);

        /// <summary>
        /// Builds the markup by hand with fixed sequence numbers. Blazor diffs by these numbers, so
        /// each source position keeps its own constant number, and positions inside loops reuse the
        /// same number for every iteration.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link href=\"css/QuanLyKhachHang.css\" rel=\"stylesheet\">\r\n");
            builder.OpenComponent<PageTitle>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(title => title.AddContent(3, "Quản lý khách hàng")));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container-fluid");

            // Header
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "col-12");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "d-flex justify-content-between align-items-center mb-4");
            builder.AddMarkupContent(12, "<h2 class=\"text-primary\"><i class=\"fas fa-users me-2\"></i>\r\n                    Quản lý khách hàng\r\n                </h2>");
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "class", "btn btn-primary");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddModal));
            builder.AddMarkupContent(16, "<i class=\"fas fa-plus me-2\"></i>\r\n                    Thêm khách hàng\r\n                ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Filters
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "row mb-4");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "col-md-6");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "input-group");
            builder.AddMarkupContent(23, "<span class=\"input-group-text\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-search\" viewBox=\"0 0 16 16\"><path d=\"M11.742 10.344a6.5 6.5 0 1 0-1.397 1.398h-.001q.044.06.098.115l3.85 3.85a1 1 0 0 0 1.415-1.414l-3.85-3.85a1 1 0 0 0-.115-.1zM12 6.5a5.5 5.5 0 1 1-11 0 5.5 5.5 0 0 1 11 0\"></path></svg></span>");
            builder.OpenElement(24, "input");
            builder.AddAttribute(25, "type", "text");
            builder.AddAttribute(26, "class", "form-control");
            builder.AddAttribute(27, "placeholder", "Tìm kiếm theo tên, SĐT, email...");
            builder.AddAttribute(28, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchChanged));
            // The value attribute, the change binder and SetUpdatesAttributeName together form the
            // usual two-way binding pattern. The oninput handler just above does the actual
            // filtering on each keystroke, while the onchange binder only stores the same text
            // again.
            builder.AddAttribute(29, "value", BindConverter.FormatValue(searchTerm));
            builder.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder(this, value => searchTerm = value, searchTerm));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "col-md-3");
            builder.OpenElement(33, "select");
            builder.AddAttribute(34, "class", "form-select");
            builder.AddAttribute(35, "value", BindConverter.FormatValue(StatusFilter));
            // The binder assigns through StatusFilter, so its setter runs ApplyFilter. currentPage
            // is not reset here; ApplyFilter falls back to page 1 only when the old page no longer
            // exists.
            builder.AddAttribute(36, "onchange", EventCallback.Factory.CreateBinder(this, value => StatusFilter = value, StatusFilter));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(37, "option");
            builder.AddAttribute(38, "value");
            builder.AddMarkupContent(39, "Tất cả trạng thái");
            builder.CloseElement();
            builder.OpenElement(40, "option");
            builder.AddAttribute(41, "value", "true");
            builder.AddMarkupContent(42, "Hoạt động");
            builder.CloseElement();
            builder.OpenElement(43, "option");
            builder.AddAttribute(44, "value", "false");
            builder.AddMarkupContent(45, "Không hoạt động");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "col-md-3");
            builder.OpenElement(48, "button");
            builder.AddAttribute(49, "class", "btn btn-outline-secondary w-100");
            builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetFilter));
            builder.AddMarkupContent(51, "<i class=\"fas fa-refresh me-2\"></i>\r\n                Đặt lại\r\n            ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Table
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "card");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "card-body");
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "table-responsive");
            builder.OpenElement(58, "table");
            builder.AddAttribute(59, "class", "table table-hover");
            builder.AddMarkupContent(60, "<thead class=\"table-dark\"><tr><th>STT</th>\r\n                            <th>Họ tên</th>\r\n                            <th>Ngày sinh</th>\r\n                            <th>Số điện thoại</th>\r\n                            <th>Email</th>\r\n                            <th>Trạng thái</th>\r\n                            <th>Ghi chú</th>\r\n                            <th>Thao tác</th></tr></thead>");
            builder.OpenElement(61, "tbody");
            // When nothing matches the search and status filters, one placeholder row is rendered
            // instead of the loop.
            if (filteredKhachHangs.Any())
            {
                // Pairs each row with its zero-based position inside the current page slice. That
                // position is used for the running number shown in the first column.
                foreach (var (khachHang, index) in filteredKhachHangs.Select((kh, i) => (kh, i)))
                {
                    builder.OpenElement(62, "tr");

                    builder.OpenElement(63, "td");
                    // Converts the in-page position into an overall running number. For example,
                    // on page 2 with pageSize 10, index 0 shows 11.
                    builder.AddContent(64, (currentPage - 1) * pageSize + index + 1);
                    builder.CloseElement();

                    builder.OpenElement(65, "td");
                    builder.OpenElement(66, "div");
                    builder.AddAttribute(67, "class", "d-flex align-items-center");
                    builder.OpenElement(68, "div");
                    builder.AddAttribute(69, "class", "avatar-circle me-2");
                    // Builds the avatar text from the first character of Ho and of Ten. If either
                    // is null, the ?. operator yields null and nothing is added for that part.
                    builder.AddContent(70, khachHang.Ho?.FirstOrDefault());
                    builder.AddContent(71, khachHang.Ten?.FirstOrDefault());
                    builder.CloseElement();
                    builder.OpenElement(72, "strong");
                    builder.AddContent(73, khachHang.HoTen);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(74, "td");
                    // Formats with an explicit day/month/year pattern. The detail modal further
                    // down renders the same value without a format string, so the two displays can
                    // differ.
                    builder.AddContent(75, khachHang.NgaySinh.ToString("dd/MM/yyyy"));
                    builder.CloseElement();

                    builder.OpenElement(76, "td");
                    builder.AddMarkupContent(77, "<i class=\"fas fa-phone text-muted me-2\"></i>");
                    builder.AddContent(78, khachHang.Sdt);
                    builder.CloseElement();

                    builder.OpenElement(79, "td");
                    builder.AddMarkupContent(80, "<i class=\"fas fa-envelope text-muted me-2\"></i>");
                    builder.AddContent(81, khachHang.Gmail);
                    builder.CloseElement();

                    builder.OpenElement(82, "td");
                    if (khachHang.TrangThai)
                    {
                        builder.AddMarkupContent(83, "<span class=\"badge bg-success\">Hoạt động</span>");
                    }
                    else
                    {
                        builder.AddMarkupContent(84, "<span class=\"badge bg-danger\">Không hoạt động</span>");
                    }
                    builder.CloseElement();

                    builder.OpenElement(85, "td");
                    builder.OpenElement(86, "span");
                    builder.AddAttribute(87, "class", "text-muted");
                    builder.AddContent(88, khachHang.GhiChu ?? "Không có");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(89, "td");
                    builder.OpenElement(90, "div");
                    builder.AddAttribute(91, "class", "btn-group");
                    builder.AddAttribute(92, "role", "group");
                    builder.OpenElement(93, "button");
                    builder.AddAttribute(94, "class", "btn btn-sm btn-outline-primary");
                    // foreach gives each iteration its own khachHang variable, so each row's
                    // buttons act on that row's object.
                    builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditModal(khachHang)));
                    builder.AddMarkupContent(96, "<i class=\"fas fa-edit\"></i>\r\n                                                Sửa\r\n                                            ");
                    builder.CloseElement();
                    builder.OpenElement(97, "button");
                    builder.AddAttribute(98, "class", "btn btn-sm btn-outline-info");
                    builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewDetail(khachHang)));
                    builder.AddMarkupContent(100, "<i class=\"fas fa-eye\"></i>\r\n                                                Xem\r\n                                            ");
                    builder.CloseElement();
                    builder.OpenElement(101, "button");
                    builder.AddAttribute(102, "class", "btn btn-sm btn-outline-danger");
                    // Calls DoiTrangThai, which asks for confirmation before changing anything on
                    // the server.
                    builder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DoiTrangThai(khachHang)));
                    builder.AddMarkupContent(104, "<i class=\"fas fa-trash\"></i>\r\n                                                Đổi trạng thái\r\n                                            ");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
            else
            {
                builder.AddMarkupContent(105, "<tr><td colspan=\"7\" class=\"text-center text-muted py-4\"><i class=\"fas fa-user-slash fa-2x mb-2\"></i>\r\n                                    <div>Không tìm thấy khách hàng nào</div></td></tr>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Pagination
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "d-flex justify-content-between align-items-center mt-4");
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "text-muted");
            builder.AddMarkupContent(110, "\r\n            Hiển thị ");
            // Shows the index of the last row on this page against the total match count. For
            // example, page 3 with 25 matches shows min(30, 25) = 25 / 25.
            builder.AddContent(111, Math.Min(currentPage * pageSize, totalCount));
            builder.AddContent(112, " / ");
            builder.AddContent(113, totalCount);
            builder.AddMarkupContent(114, " khách hàng\r\n        ");
            builder.CloseElement();

            builder.OpenElement(115, "nav");
            builder.OpenElement(116, "ul");
            builder.AddAttribute(117, "class", "pagination pagination-sm");

            builder.OpenElement(118, "li");
            // The disabled class is only visual. ChangePage also rejects page 0, so clicking here
            // on page 1 does nothing.
            builder.AddAttribute(119, "class", "page-item " + (currentPage == 1 ? "disabled" : ""));
            builder.OpenElement(120, "button");
            builder.AddAttribute(121, "class", "page-link");
            builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePage(currentPage - 1)));
            builder.AddMarkupContent(123, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-arrow-left\" viewBox=\"0 0 16 16\"><path fill-rule=\"evenodd\" d=\"M15 8a.5.5 0 0 0-.5-.5H2.707l3.147-3.146a.5.5 0 1 0-.708-.708l-4 4a.5.5 0 0 0 0 .708l4 4a.5.5 0 0 0 .708-.708L2.707 8.5H14.5A.5.5 0 0 0 15 8\"></path></svg>");
            builder.CloseElement();
            builder.CloseElement();

            // Renders one button per page. With zero matches totalPages is 0 and no number buttons
            // appear.
            for (int i = 1; i <= totalPages; i++)
            {
                // Copies the loop counter into a local because a for loop shares one i across all
                // iterations. Lambdas capturing i directly would all see its final value,
                // totalPages + 1.
                var pageNumber = i;
                builder.OpenElement(124, "li");
                builder.AddAttribute(125, "class", "page-item " + (pageNumber == currentPage ? "active" : ""));
                builder.OpenElement(126, "button");
                builder.AddAttribute(127, "class", "page-link");
                builder.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePage(pageNumber)));
                builder.AddContent(129, pageNumber);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(130, "li");
            // With zero matches, currentPage stays 1 and totalPages is 0, so this item is not
            // marked disabled. ChangePage(2) is still rejected because 2 > 0.
            builder.AddAttribute(131, "class", "page-item " + (currentPage == totalPages ? "disabled" : ""));
            builder.OpenElement(132, "button");
            builder.AddAttribute(133, "class", "page-link");
            builder.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePage(currentPage + 1)));
            builder.AddMarkupContent(135, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-arrow-right\" viewBox=\"0 0 16 16\"><path fill-rule=\"evenodd\" d=\"M1 8a.5.5 0 0 1 .5-.5h11.793l-3.147-3.146a.5.5 0 0 1 .708-.708l4 4a.5.5 0 0 1 0 .708l-4 4a.5.5 0 0 1-.708-.708L13.293 8.5H1.5A.5.5 0 0 1 1 8\"></path></svg>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Add / edit modal
            builder.OpenComponent<ThemSuaKhachHang>(136);
            builder.AddComponentParameter(137, "isEdit", isEdit);
            builder.AddComponentParameter(138, "showModal", showModal);
            builder.AddComponentParameter(139, "OnClose", EventCallback.Factory.Create(this, CloseModal));
            builder.AddComponentParameter(140, "khach", selectedKhachHang);
            // EventCallback objects created with this as the receiver re-render this page after
            // they complete. So when the child invokes OnLoad, the list is re-fetched and the
            // table shows the new data.
            builder.AddComponentParameter(141, "OnLoad", EventCallback.Factory.Create(this, LoadData));
            builder.CloseComponent();

            // Detail modal
            if (showDetailModal)
            {
                builder.OpenElement(142, "div");
                builder.AddAttribute(143, "class", "modal fade show d-block");
                builder.AddAttribute(144, "tabindex", "-1");
                builder.AddAttribute(145, "style", "background-color: rgba(0,0,0,0.5);");
                builder.OpenElement(146, "div");
                builder.AddAttribute(147, "class", "modal-dialog modal-lg");
                builder.OpenElement(148, "div");
                builder.AddAttribute(149, "class", "modal-content");

                builder.OpenElement(150, "div");
                builder.AddAttribute(151, "class", "modal-header");
                builder.AddMarkupContent(152, "<h5 class=\"modal-title\"><i class=\"fas fa-user me-2\"></i>Chi tiết khách hàng\r\n                    </h5>");
                builder.OpenElement(153, "button");
                builder.AddAttribute(154, "type", "button");
                builder.AddAttribute(155, "class", "btn-close");
                builder.AddAttribute(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDetailModal));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(157, "div");
                builder.AddAttribute(158, "class", "modal-body");
                if (selectedKhachHang != null)
                {
                    builder.OpenElement(159, "div");
                    builder.AddAttribute(160, "class", "row");

                    builder.OpenElement(161, "div");
                    builder.AddAttribute(162, "class", "col-md-6");
                    builder.OpenElement(163, "div");
                    builder.AddAttribute(164, "class", "mb-3");
                    builder.AddMarkupContent(165, "<label class=\"form-label fw-bold\">Họ tên:</label>");
                    builder.OpenElement(166, "p");
                    builder.AddAttribute(167, "class", "form-control-plaintext");
                    builder.AddContent(168, selectedKhachHang.HoTen);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(169, "div");
                    builder.AddAttribute(170, "class", "col-md-6");
                    builder.OpenElement(171, "div");
                    builder.AddAttribute(172, "class", "mb-3");
                    builder.AddMarkupContent(173, "<label class=\"form-label fw-bold\">Ngày sinh:</label>");
                    builder.OpenElement(174, "p");
                    builder.AddAttribute(175, "class", "form-control-plaintext");
                    // Rendered with the value's default ToString under the current culture, not
                    // the dd/MM/yyyy pattern used in the table.
                    builder.AddContent(176, selectedKhachHang.NgaySinh);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(177, "div");
                    builder.AddAttribute(178, "class", "col-md-6");
                    builder.OpenElement(179, "div");
                    builder.AddAttribute(180, "class", "mb-3");
                    builder.AddMarkupContent(181, "<label class=\"form-label fw-bold\">Số điện thoại:</label>");
                    builder.OpenElement(182, "p");
                    builder.AddAttribute(183, "class", "form-control-plaintext");
                    builder.AddContent(184, selectedKhachHang.Sdt);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(185, "div");
                    builder.AddAttribute(186, "class", "col-md-6");
                    builder.OpenElement(187, "div");
                    builder.AddAttribute(188, "class", "mb-3");
                    builder.AddMarkupContent(189, "<label class=\"form-label fw-bold\">Email:</label>");
                    builder.OpenElement(190, "p");
                    builder.AddAttribute(191, "class", "form-control-plaintext");
                    builder.AddContent(192, selectedKhachHang.Gmail);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(193, "div");
                    builder.AddAttribute(194, "class", "col-md-6");
                    builder.OpenElement(195, "div");
                    builder.AddAttribute(196, "class", "mb-3");
                    builder.AddMarkupContent(197, "<label class=\"form-label fw-bold\">Trạng thái:</label>");
                    builder.OpenElement(198, "p");
                    builder.AddAttribute(199, "class", "form-control-plaintext");
                    if (selectedKhachHang.TrangThai)
                    {
                        builder.AddMarkupContent(200, "<span class=\"badge bg-success\">Hoạt động</span>");
                    }
                    else
                    {
                        builder.AddMarkupContent(201, "<span class=\"badge bg-danger\">Không hoạt động</span>");
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(202, "div");
                    builder.AddAttribute(203, "class", "col-12");
                    builder.OpenElement(204, "div");
                    builder.AddAttribute(205, "class", "mb-3");
                    builder.AddMarkupContent(206, "<label class=\"form-label fw-bold\">Ghi chú:</label>");
                    builder.OpenElement(207, "p");
                    builder.AddAttribute(208, "class", "form-control-plaintext");
                    // A null note is replaced by fixed fallback text here, and the table cell uses
                    // its own fallback text.
                    builder.AddContent(209, selectedKhachHang.GhiChu ?? "Không có ghi chú");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(210, "div");
                builder.AddAttribute(211, "class", "modal-footer");
                builder.OpenElement(212, "button");
                builder.AddAttribute(213, "type", "button");
                builder.AddAttribute(214, "class", "btn btn-secondary");
                builder.AddAttribute(215, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDetailModal));
                builder.AddMarkupContent(216, "<i class=\"fas fa-times me-2\"></i>Đóng\r\n                    ");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Runs once when the component is first initialized. The first render happens before the
        /// await completes, with empty lists.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadData();
        }

        /// <summary>
        /// Replaces the whole cache with a fresh result from the service, then re-applies the
        /// current search, status and page. It is also the callback handed to the child form as
        /// OnLoad.
        /// </summary>
        private async Task LoadData()
        {
            khachHangs = await khachHangService.GetAll();
            ApplyFilter();
        }

        /// <summary>
        /// Search is a case-insensitive substring match on HoTen, Sdt or Gmail, with null fields
        /// treated as empty strings. An empty search or an empty status matches everything, and
        /// both conditions must hold for a row to be kept.
        /// </summary>
        private void ApplyFilter()
        {
            var filtered = khachHangs.Where(kh =>
                (string.IsNullOrEmpty(searchTerm) ||
                 (kh.HoTen ?? "").Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ||
                 (kh.Sdt ?? "").Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ||
                 (kh.Gmail ?? "").Contains(searchTerm, StringComparison.OrdinalIgnoreCase)) &&
                (string.IsNullOrEmpty(statusFilter) ||
                 (statusFilter == "true" && kh.TrangThai) ||
                 (statusFilter == "false" && !kh.TrangThai))
            ).ToList();

            // totalCount is the number of filtered matches, not the size of the cache. totalPages
            // and the "shown / total" label are both based on it.
            totalCount = filtered.Count;

            // Reset to first page if current page is out of range
            var newTotalPages = (int)Math.Ceiling((double)filtered.Count / pageSize);
            // Example: sitting on page 3 when a filter leaves 15 matches gives 2 pages, so
            // currentPage returns to 1. With 0 matches newTotalPages is 0, so currentPage is also
            // set to 1.
            if (currentPage > newTotalPages)
            {
                currentPage = 1;
            }

            // Takes the slice for the current page. For example, page 2 with pageSize 10 skips 10
            // rows and takes up to 10.
            filteredKhachHangs = filtered
                .Skip((currentPage - 1) * pageSize)
                .Take(pageSize)
                .ToList();
        }

        /// <summary>
        /// A null event value becomes an empty search. The page is reset to 1 before filtering, so
        /// a new search always starts at the first page.
        /// </summary>
        private void OnSearchChanged(ChangeEventArgs e)
        {
            searchTerm = e.Value?.ToString() ?? "";
            currentPage = 1;
            ApplyFilter();
        }

        /// <summary>
        /// Clears both filters but keeps currentPage. Since clearing can only widen the match set,
        /// the current page still exists after the reset.
        /// </summary>
        private void ResetFilter()
        {
            searchTerm = "";
            statusFilter = "";
            ApplyFilter();
        }

        /// <summary>
        /// Valid pages are 1 through totalPages, based on the count from the last ApplyFilter.
        /// Out-of-range requests from the previous and next buttons are ignored without any change.
        /// </summary>
        private void ChangePage(int page)
        {
            if (page >= 1 && page <= totalPages)
            {
                currentPage = page;
                ApplyFilter();
            }
        }

        /// <summary>
        /// Leaves selectedKhachHang as it is. After CloseModal or CloseDetailModal it is a fresh
        /// empty instance, and that is what the form receives.
        /// </summary>
        private void OpenAddModal()
        {
            isEdit = false;
            showModal = true;
        }

        /// <summary>
        /// Passes the row's own object, not a copy. Any change the child makes to khach is
        /// therefore visible in khachHangs and in the table right away.
        /// </summary>
        private void OpenEditModal(KhachHangDTO kh)
        {
            selectedKhachHang = kh;
            isEdit = true;
            showModal = true;
        }

        /// <summary>
        /// Swaps in a new empty object so that a later OpenAddModal does not reuse the record that
        /// was being edited.
        /// </summary>
        private void CloseModal()
        {
            selectedKhachHang = new KhachHangDTO();
            showModal = false;
        }

        private void ViewDetail(KhachHangDTO khachHang)
        {
            selectedKhachHang = khachHang;
            showDetailModal = true;
        }

        private void CloseDetailModal()
        {
            showDetailModal = false;
            selectedKhachHang = new KhachHangDTO();
        }

        /// <summary>
        /// Asks for confirmation through Swal.fire, then sends a mapped copy of the customer with
        /// its status flipped through apiService.PutAsync to "KhachHang". The cached item is
        /// updated only when the call succeeds. Any exception, whether from the JavaScript call,
        /// the mapping or the PUT, ends in the catch block's warning dialog.
        /// </summary>
        private async Task DoiTrangThai(KhachHangDTO khachHang)
        {
            try
            {
                var confirm = await JS.InvokeAsync<SwalResult>("Swal.fire", new
                {
                    title = "Xác nhận đổi trạng thái",
                    text = "Bạn có chắc muốn đổi trạng thái khách hàng này?",
                    icon = "question",
                    showCancelButton = true,
                    confirmButtonText = "Xác nhận",
                    cancelButtonText = "Huỷ"
                });

                // A declined or dismissed dialog takes the else branch, which only shows an
                // information dialog and sends nothing.
                if (confirm.IsConfirmed)
                {
                    var doiKhachHang = _mapper.Map<API.Models.KhachHang>(khachHang);
                    // The flip is applied to the mapped copy, so the displayed DTO keeps its old
                    // status until the server call succeeds.
                    doiKhachHang.TrangThai = !doiKhachHang.TrangThai;
                    var rs = await apiService.PutAsync<API.Models.KhachHang>("KhachHang", doiKhachHang);
                    if (rs)
                    {
                        // Looks up the cached item by Id and does not rely on the khachHang
                        // reference. If no item with that Id is in the cache, the server change
                        // still counts as successful but nothing is patched locally.
                        var original = khachHangs.FirstOrDefault(n => n.Id == khachHang.Id);
                        if (original != null)
                        {
                            original.TrangThai = doiKhachHang.TrangThai;
                        }
                        // Re-filters so an active status filter takes effect. For example, with
                        // "true" selected, a customer switched to inactive drops off the page and
                        // totalCount goes down by one.
                        ApplyFilter();
                        await JS.InvokeVoidAsync("Swal.fire", new
                        {
                            icon = "success",
                            title = "Thành công",
                            text = "Đổi trạng thái khách hàng thành công."
                        });
                    }
                    else
                    {
                        await JS.InvokeVoidAsync("Swal.fire", new
                        {
                            icon = "error",
                            title = "Thất bại",
                            text = "Có lỗi khi đổi trạng thái khách hàng."
                        });
                    }
                }
                else
                {
                    await JS.InvokeVoidAsync("Swal.fire", new
                    {
                        icon = "info",
                        title = "Đã huỷ",
                        text = "Không có thay đổi nào được thực hiện."
                    });
                }
            }
            catch (Exception)
            {
                // The exception object is discarded. This dialog is the only signal that something
                // failed, and the cache is left unchanged.
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = "Lỗi hệ thống!",
                    text = "Hhách hàng không tồn tại",
                    confirmButtonText = "OK"
                });
            }
        }
    }
}
