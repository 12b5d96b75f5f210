/*
 * Shows a paged, searchable list of employee records loaded through an injected service, leaving
 * out entries whose position name is exactly "Admin". From the list the user can open an add/edit
 * child component, view details in an inline modal, or toggle an employee's active status.
 * LoadData puts the full list into nhanViens. Every search, status-filter and page change then
 * goes through ApplyFilter, which rebuilds filteredNhanViens (the current page) and filteredCount,
 * and BuildRenderTree draws only those two plus the modal flags. The edit child and the detail
 * modal share selectednhanvien, and each close resets it to a blank object. Status toggles are
 * confirmed in a SweetAlert dialog over JS interop, sent as a PUT, then copied into the local
 * list.
 */
using API.Extensions;
using API.Models;
using API.Models.DTO;
using Admin;
using Admin.Service.IService;
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net.Http;
using System.Net.Http.Json;
using API.HeThong;

namespace Admin.Components.Pages.QuanLyNhanVien
{
    /// <summary>
    /// The page is written directly as a ComponentBase with a hand-built render tree, so the
    /// markup, the state fields and the handlers all live in this one class.
    /// </summary>
    [Route("/quanlynhanvien")]
    public class QuanLyNhanVien : ComponentBase
    {
        /// <summary>
        /// Full list from the last LoadData, with "Admin" entries already removed; ApplyFilter
        /// reads it as its source and never changes it.
        /// </summary>
        private List<NhanVienDTO> nhanViens = new();
        /// <summary>
        /// Holds only the rows of the current page (at most pageSize), not every match; the total
        /// number of matches is kept separately in filteredCount.
        /// </summary>
        private List<NhanVienDTO> filteredNhanViens = new();
        /// <summary>
        /// Employee handed to the edit child or shown in the detail modal. OpenAddModal does not
        /// set it, so the add form relies on it already being the blank object left by the
        /// constructor or by the last close.
        /// </summary>
        private NhanVienDTO selectednhanvien = new();

        /// <summary>
        /// Current search text. Empty means no text filter; it is matched as a case-insensitive
        /// substring of name, phone or email.
        /// </summary>
        private string searchTerm = "";
        /// <summary>
        /// Holds "", "true" or "false", the values of the three status options in the select;
        /// ApplyFilter treats any other value as matching nothing.
        /// </summary>
        private string statusFilter = "";
        /// <summary>
        /// 1-based page index, reset to 1 by ApplyFilter whenever it exceeds totalPages.
        /// </summary>
        private int currentPage = 1;
        private int pageSize = 10;
        /// <summary>
        /// Number of employees that pass the search and status filters across all pages; it drives
        /// totalPages and the "shown / total" text.
        /// </summary>
        private int filteredCount;

        /// <summary>
        /// Passed as a parameter to the add/edit child, which decides its own visibility from this
        /// value.
        /// </summary>
        private bool showModal { get; set; } = false;
        private bool isEdit { get; set; } = false;
        /// <summary>
        /// Controls whether BuildRenderTree emits the detail modal markup at all; it is not a CSS
        /// toggle.
        /// </summary>
        private bool showDetailModal = false;
        
        
        [Inject]
        private IMapper _mapper { get; set; } = default!;

        [Inject] IApiService apiService { get; set; } = default!;
        
        [Inject]
        private INhanVienService NhanVienService { get; set; } = default!;
        
        [Inject]
        private IJSRuntime JS { get; set; } = default!;
        /// <summary>
        /// Bound to the status select. Its setter re-runs ApplyFilter, so picking an option
        /// refreshes the table at once without a separate handler.
        /// </summary>
        private string StatusFilter
        {
            get => statusFilter;
            set
            {
                statusFilter = value;
                ApplyFilter();
            }
        }

        /// <summary>
        /// Rounds up so a partial last page still counts: 25 matches with pageSize 10 gives
        /// ceil(2.5) = 3 pages. With no matches it is 0.
        /// </summary>
        private int totalPages => (int)Math.Ceiling((double)filteredCount / pageSize);

        /// <summary>
        /// Blazor diffs this tree by the sequence numbers passed to each call, so they must stay
        /// literal constants in source order. New elements need fresh numbers, and numbers must
        /// never be computed at runtime, or the diff will mismatch nodes.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link href=\"css/QuanLyKhachHang.css\" rel=\"stylesheet\">\r\n");
            builder.OpenComponent<PageTitle>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(3, "Quản lý Nhân Viên")));
            builder.CloseComponent();
            builder.AddMarkupContent(4, "\r\n\r\n");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "container-fluid");

            // Header
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "row");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "col-12");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "d-flex justify-content-between align-items-center mb-4");
            builder.AddMarkupContent(13, "<h2 class=\"text-primary\"><i class=\"fas fa-users me-2\"></i>\r\n                    Quản lý Nhân Viên\r\n                </h2>\r\n                ");
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "btn btn-primary");
            // Creating callbacks with this as the receiver makes Blazor re-render the component
            // after the handler finishes, which is why none of the handlers call StateHasChanged.
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddModal));
            builder.AddMarkupContent(17, "<i class=\"fas fa-plus me-2\"></i>\r\n                    Thêm Nhân Viên\r\n                ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(18, "\r\n\r\n    \r\n    ");

            // Search and filter
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "row mb-4");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "col-md-6");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "input-group");
            builder.AddMarkupContent(25, "<span class=\"input-group-text\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-search\" viewBox=\"0 0 16 16\"><path d=\"M11.742 10.344a6.5 6.5 0 1 0-1.397 1.398h-.001q.044.06.098.115l3.85 3.85a1 1 0 0 0 1.415-1.414l-3.85-3.85a1 1 0 0 0-.115-.1zM12 6.5a5.5 5.5 0 1 1-11 0 5.5 5.5 0 0 1 11 0\"></path></svg></span>\r\n                ");
            builder.OpenElement(26, "input");
            builder.AddAttribute(27, "type", "text");
            builder.AddAttribute(28, "class", "form-control");
            builder.AddAttribute(29, "placeholder", "Tìm kiếm theo tên, SĐT, email...");
            // Filters on every keystroke: OnSearchChanged stores the text and calls ApplyFilter.
            builder.AddAttribute(30, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchChanged));
            builder.AddAttribute(31, "value", BindConverter.FormatValue(searchTerm));
            // This binder only writes searchTerm when the input commits (on change) and does not
            // re-filter; the actual filtering comes from the oninput handler above.
            builder.AddAttribute(32, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => searchTerm = value, searchTerm));
            // Tells the renderer that the preceding change event updates the value attribute, so
            // it keeps the DOM value and the bound field in sync instead of overwriting what the
            // user typed.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(33, "\r\n        ");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "col-md-3");
            builder.OpenElement(36, "select");
            builder.AddAttribute(37, "class", "form-select");
            builder.AddAttribute(38, "value", BindConverter.FormatValue(StatusFilter));
            // Writes through the StatusFilter property, not the field, so its setter applies the
            // filter right away.
            builder.AddAttribute(39, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => StatusFilter = value, StatusFilter));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(40, "option");
            // An attribute with no value yields the empty option value, which ApplyFilter treats
            // as "no status filter".
            builder.AddAttribute(41, "value");
            builder.AddMarkupContent(42, "Tất cả trạng thái");
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n                ");
            builder.OpenElement(44, "option");
            builder.AddAttribute(45, "value", "true");
            builder.AddMarkupContent(46, "Hoạt động");
            builder.CloseElement();
            builder.AddMarkupContent(47, "\r\n                ");
            builder.OpenElement(48, "option");
            builder.AddAttribute(49, "value", "false");
            builder.AddMarkupContent(50, "Không hoạt động");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(51, "\r\n        ");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "col-md-3");
            builder.OpenElement(54, "button");
            builder.AddAttribute(55, "class", "btn btn-outline-secondary w-100");
            // ResetFilter clears the text and status but not currentPage; the page only falls back
            // to 1 if it no longer exists after the filter.
            builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetFilter));
            builder.AddMarkupContent(57, "<i class=\"fas fa-refresh me-2\"></i>\r\n                Đặt lại\r\n            ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(58, "\r\n\r\n\r\n    ");

            // Table
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "card");
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "card-body");
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "table-responsive");
            builder.OpenElement(65, "table");
            builder.AddAttribute(66, "class", "table table-hover");
            builder.AddMarkupContent(67, "<thead class=\"table-dark\"><tr><th>STT</th>\r\n                            <th>Họ tên</th>\r\n                            <th>Ngày sinh</th>\r\n                            <th>Số điện thoại</th>\r\n                            <th>Email</th>\r\n                            <th>Chức vụ</th>\r\n                            <th>Ngày vào làm</th>\r\n                            <th>Trạng thái</th>\r\n                            <th>Thao tác</th></tr></thead>\r\n                    ");
            builder.OpenElement(68, "tbody");
            // With nothing on the current page, a single placeholder row is shown instead. This is
            // also what appears during the first render, before LoadData has finished.
            if (filteredNhanViens.Any())
            {
                // Pairs each row with its index within the current page, so the row number below
                // can be offset by the page.
                foreach (var (nhanvien, index) in filteredNhanViens.Select((nv, i) => (nv, i)))
                {
                    builder.OpenElement(69, "tr");
                    builder.OpenElement(70, "td");
                    // Numbering continues across pages: on page 2 with pageSize 10, index 0 shows
                    // 11.
                    builder.AddContent(71, (currentPage - 1) * pageSize + index + 1);
                    builder.CloseElement();
                    builder.AddMarkupContent(72, "\r\n                                    ");
                    builder.OpenElement(73, "td");
                    builder.OpenElement(74, "div");
                    builder.AddAttribute(75, "class", "d-flex align-items-center");
                    builder.OpenElement(76, "div");
                    builder.AddAttribute(77, "class", "avatar-circle me-2");
                    // Avatar initials are the first character of Ho and of Ten; when either is
                    // null, the null-conditional gives null and nothing is rendered for it.
                    builder.AddContent(78, nhanvien.Ho?.FirstOrDefault());
                    builder.AddContent(79, nhanvien.Ten?.FirstOrDefault());
                    builder.CloseElement();
                    builder.AddMarkupContent(80, "\r\n                                            ");
                    builder.OpenElement(81, "strong");
                    builder.AddContent(82, nhanvien.HoTen);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(83, "\r\n                                    ");
                    builder.OpenElement(84, "td");
                    builder.AddContent(85, nhanvien.NgaySinh.ToString("dd/MM/yyyy"));
                    builder.CloseElement();
                    builder.AddMarkupContent(86, "\r\n                                    ");
                    builder.OpenElement(87, "td");
                    builder.AddMarkupContent(88, "<i class=\"fas fa-phone text-muted me-2\"></i>\r\n                                        ");
                    builder.AddContent(89, nhanvien.Sdt);
                    builder.CloseElement();
                    builder.AddMarkupContent(90, "\r\n                                    ");
                    builder.OpenElement(91, "td");
                    builder.AddMarkupContent(92, "<i class=\"fas fa-envelope text-muted me-2\"></i>\r\n                                        ");
                    builder.AddContent(93, nhanvien.Gmail);
                    builder.CloseElement();
                    builder.AddMarkupContent(94, "\r\n                                    ");
                    builder.OpenElement(95, "td");
                    builder.AddContent(96, nhanvien.TenChucVu);
                    builder.CloseElement();
                    builder.AddMarkupContent(97, "\r\n                                    ");
                    builder.OpenElement(98, "td");
                    builder.OpenElement(99, "span");
                    builder.AddAttribute(100, "class", "text-muted");
                    // The join date comes from the GetNgayVaoLam method on the DTO rather than a
                    // property, and is shown as day/month/year.
                    builder.AddContent(101, nhanvien.GetNgayVaoLam().ToString("dd/MM/yyyy"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(102, "\r\n                                    ");
                    builder.OpenElement(103, "td");
                    // TrangThai true is rendered as the green "active" badge, false as the red
                    // one; the detail modal uses the same mapping.
                    if (nhanvien.TrangThai)
                    {
                        builder.AddMarkupContent(104, "<span class=\"badge bg-success\">Hoạt động</span>");
                    }
                    else
                    {
                        builder.AddMarkupContent(105, "<span class=\"badge bg-danger\">Không hoạt động</span>");
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(106, "\r\n                                    ");
                    builder.OpenElement(107, "td");
                    builder.OpenElement(108, "div");
                    builder.AddAttribute(109, "class", "btn-group");
                    builder.AddAttribute(110, "role", "group");
                    builder.OpenElement(111, "button");
                    builder.AddAttribute(112, "class", "btn btn-sm btn-outline-primary");
                    // The foreach variable is fresh on each iteration, so every row's lambda
                    // captures its own employee.
                    builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditModal(nhanvien)));
                    builder.AddMarkupContent(114, "<i class=\"fas fa-edit\"></i>\r\n                                                Sửa\r\n                                            ");
                    builder.CloseElement();
                    builder.AddMarkupContent(115, "\r\n                                            ");
                    builder.OpenElement(116, "button");
                    builder.AddAttribute(117, "class", "btn btn-sm btn-outline-info");
                    builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewDetail(nhanvien)));
                    builder.AddMarkupContent(119, "<i class=\"fas fa-eye\"></i>\r\n                                                Xem\r\n                                            ");
                    builder.CloseElement();
                    builder.AddMarkupContent(120, "\r\n                                            ");
                    builder.OpenElement(121, "button");
                    builder.AddAttribute(122, "class", "btn btn-sm btn-outline-danger");
                    // This button does not delete; it flips TrangThai through DoiTrangThai after a
                    // confirmation dialog.
                    builder.AddAttribute(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DoiTrangThai(nhanvien)));
                    builder.AddMarkupContent(124, "<i class=\"fas fa-trash\"></i>\r\n                                                Đổi trạng thái\r\n                                            ");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.AddMarkupContent(125, "<tr><td colspan=\"7\" class=\"text-center text-muted py-4\"><i class=\"fas fa-user-slash fa-2x mb-2\"></i>\r\n                                    <div>Không tìm thấy nhân viên nào</div></td></tr>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(126, "\r\n\r\n    \r\n    ");

            // Pagination
            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "d-flex justify-content-between align-items-center mt-4");
            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "text-muted");
            builder.AddMarkupContent(131, "\r\n            Hiển thị ");
            // Shows the index of the last item on this page, capped at the total: page 3 of 25
            // items gives min(30, 25) = 25.
            builder.AddContent(132, Math.Min(currentPage * pageSize, filteredCount));
            builder.AddContent(133, " / ");
            builder.AddContent(134, filteredCount);
            builder.AddMarkupContent(135, " nhân viên\r\n        ");
            builder.CloseElement();
            builder.AddMarkupContent(136, "\r\n        ");
            builder.OpenElement(137, "nav");
            builder.OpenElement(138, "ul");
            builder.AddAttribute(139, "class", "pagination pagination-sm");
            builder.OpenElement(140, "li");
            // Disabled is only a visual cue; ChangePage itself rejects page 0, so a click here on
            // page 1 does nothing.
            builder.AddAttribute(141, "class", "page-item " + (currentPage == 1 ? "disabled" : ""));
            builder.OpenElement(142, "button");
            builder.AddAttribute(143, "class", "page-link");
            builder.AddAttribute(144, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePage(currentPage - 1)));
            builder.AddMarkupContent(145, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-arrow-left\" viewBox=\"0 0 16 16\"><path fill-rule=\"evenodd\" d=\"M15 8a.5.5 0 0 0-.5-.5H2.707l3.147-3.146a.5.5 0 1 0-.708-.708l-4 4a.5.5 0 0 0 0 .708l4 4a.5.5 0 0 0 .708-.708L2.707 8.5H14.5A.5.5 0 0 0 15 8\"></path></svg>");
            builder.CloseElement();
            builder.CloseElement();
            // One button per page from 1 to totalPages; with no matches totalPages is 0 and no
            // number buttons are drawn.
            for (int i = 1; i <= totalPages; i++)
            {
                // Copies the loop counter before capturing it. A for loop shares a single i across
                // iterations, so lambdas capturing i would all see its final value (totalPages +
                // 1), and ChangePage would ignore every click.
                var page = i;
                builder.OpenElement(146, "li");
                builder.AddAttribute(147, "class", "page-item " + (page == currentPage ? "active" : ""));
                builder.OpenElement(148, "button");
                builder.AddAttribute(149, "class", "page-link");
                builder.AddAttribute(150, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePage(page)));
                builder.AddContent(151, page);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(152, "li");
            // When there are no matches totalPages is 0, so this is not marked disabled, but
            // ChangePage still rejects the out-of-range page.
            builder.AddAttribute(153, "class", "page-item " + (currentPage == totalPages ? "disabled" : ""));
            builder.OpenElement(154, "button");
            builder.AddAttribute(155, "class", "page-link");
            builder.AddAttribute(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePage(currentPage + 1)));
            builder.AddMarkupContent(157, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-arrow-right\" viewBox=\"0 0 16 16\"><path fill-rule=\"evenodd\" d=\"M1 8a.5.5 0 0 1 .5-.5h11.793l-3.147-3.146a.5.5 0 0 1 .708-.708l4 4a.5.5 0 0 1 0 .708l-4 4a.5.5 0 0 1-.708-.708L13.293 8.5H1.5A.5.5 0 0 1 1 8\"></path></svg>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(158, "\r\n");

            // Add / edit modal
            builder.OpenComponent<ThemSuaNhanVien>(159);
            // The child receives the current flags and the shared employee on every render;
            // OnClose runs CloseModal here and OnLoad lets the child trigger a full reload through
            // LoadData.
            builder.AddComponentParameter(160, "isEdit", isEdit);
            builder.AddComponentParameter(161, "showModal", showModal);
            builder.AddComponentParameter(162, "OnClose", EventCallback.Factory.Create(this, CloseModal));
            builder.AddComponentParameter(163, "nv", selectednhanvien);
            builder.AddComponentParameter(164, "OnLoad", EventCallback.Factory.Create(this, LoadData));
            builder.CloseComponent();

            // Detail modal
            if (showDetailModal)
            {
                // The modal is made visible with inline classes and a dimmed backdrop style
                // instead of Bootstrap's JavaScript, so showDetailModal alone decides whether it
                // appears.
                builder.OpenElement(165, "div");
                builder.AddAttribute(166, "class", "modal fade show d-block");
                builder.AddAttribute(167, "tabindex", "-1");
                builder.AddAttribute(168, "style", "background-color: rgba(0,0,0,0.5);");
                builder.OpenElement(169, "div");
                builder.AddAttribute(170, "class", "modal-dialog modal-lg");
                builder.OpenElement(171, "div");
                builder.AddAttribute(172, "class", "modal-content");
                builder.OpenElement(173, "div");
                builder.AddAttribute(174, "class", "modal-header");
                builder.AddMarkupContent(175, "<h5 class=\"modal-title\"><i class=\"fas fa-user me-2\"></i>Chi tiết Nhân Viên\r\n                    </h5>\r\n                    ");
                builder.OpenElement(176, "button");
                builder.AddAttribute(177, "type", "button");
                builder.AddAttribute(178, "class", "btn-close");
                builder.AddAttribute(179, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDetailModal));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(180, "\r\n                ");
                builder.OpenElement(181, "div");
                builder.AddAttribute(182, "class", "modal-body");
                // Guards the body; the close handlers assign a new blank DTO rather than null.
                if (selectednhanvien != null)
                {
                    builder.OpenElement(183, "div");
                    builder.AddAttribute(184, "class", "row");

                    builder.OpenElement(185, "div");
                    builder.AddAttribute(186, "class", "col-md-6");
                    builder.OpenElement(187, "div");
                    builder.AddAttribute(188, "class", "mb-3");
                    builder.AddMarkupContent(189, "<label class=\"form-label fw-bold\">Họ tên:</label>\r\n                                    ");
                    builder.OpenElement(190, "p");
                    builder.AddAttribute(191, "class", "form-control-plaintext");
                    builder.AddContent(192, selectednhanvien.HoTen);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(193, "\r\n                            ");

                    builder.OpenElement(194, "div");
                    builder.AddAttribute(195, "class", "col-md-6");
                    builder.OpenElement(196, "div");
                    builder.AddAttribute(197, "class", "mb-3");
                    builder.AddMarkupContent(198, "<label class=\"form-label fw-bold\">Ngày sinh:</label>\r\n                                    ");
                    builder.OpenElement(199, "p");
                    builder.AddAttribute(200, "class", "form-control-plaintext");
                    // Unlike the table, the birth date is added here without a format string, so
                    // it renders with the value's default string form.
                    builder.AddContent(201, selectednhanvien.NgaySinh);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(202, "\r\n                            ");

                    builder.OpenElement(203, "div");
                    builder.AddAttribute(204, "class", "col-md-6");
                    builder.OpenElement(205, "div");
                    builder.AddAttribute(206, "class", "mb-3");
                    builder.AddMarkupContent(207, "<label class=\"form-label fw-bold\">Số điện thoại:</label>\r\n                                    ");
                    builder.OpenElement(208, "p");
                    builder.AddAttribute(209, "class", "form-control-plaintext");
                    builder.AddContent(210, selectednhanvien.Sdt);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(211, "\r\n                            ");

                    builder.OpenElement(212, "div");
                    builder.AddAttribute(213, "class", "col-md-6");
                    builder.OpenElement(214, "div");
                    builder.AddAttribute(215, "class", "mb-3");
                    builder.AddMarkupContent(216, "<label class=\"form-label fw-bold\">Email:</label>\r\n                                    ");
                    builder.OpenElement(217, "p");
                    builder.AddAttribute(218, "class", "form-control-plaintext");
                    builder.AddContent(219, selectednhanvien.Gmail);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(220, "\r\n                            ");

                    builder.OpenElement(221, "div");
                    builder.AddAttribute(222, "class", "col-md-6");
                    builder.OpenElement(223, "div");
                    builder.AddAttribute(224, "class", "mb-3");
                    builder.AddMarkupContent(225, "<label class=\"form-label fw-bold\">Trạng thái:</label>\r\n                                    ");
                    builder.OpenElement(226, "p");
                    builder.AddAttribute(227, "class", "form-control-plaintext");
                    if (selectednhanvien.TrangThai)
                    {
                        builder.AddMarkupContent(228, "<span class=\"badge bg-success\">Hoạt động</span>");
                    }
                    else
                    {
                        builder.AddMarkupContent(229, "<span class=\"badge bg-danger\">Không hoạt động</span>");
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(230, "\r\n                            ");

                    builder.OpenElement(231, "div");
                    builder.AddAttribute(232, "class", "col-12");
                    builder.OpenElement(233, "div");
                    builder.AddAttribute(234, "class", "mb-3");
                    builder.AddMarkupContent(235, "<label class=\"form-label fw-bold\">Ngày vào làm:</label>\r\n                                ");
                    builder.OpenElement(236, "p");
                    builder.AddAttribute(237, "class", "form-control-plaintext");
                    builder.AddContent(238, selectednhanvien.GetNgayVaoLam().ToString("dd/MM/yyyy"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(239, "\r\n                ");
                builder.OpenElement(240, "div");
                builder.AddAttribute(241, "class", "modal-footer");
                builder.OpenElement(242, "button");
                builder.AddAttribute(243, "type", "button");
                builder.AddAttribute(244, "class", "btn btn-secondary");
                builder.AddAttribute(245, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDetailModal));
                builder.AddMarkupContent(246, "<i class=\"fas fa-times me-2\"></i>Đóng\r\n                    ");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// LoadData is awaited here, and Blazor renders once before it finishes, so the page first
        /// appears with empty lists and the "not found" row.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadData();
        }

        /// <summary>
        /// Also handed to the add/edit child as OnLoad, so a save there refreshes this list from
        /// the service and re-applies the current filters and page.
        /// </summary>
        private async Task LoadData()
        {
            nhanViens = await NhanVienService.GetAll();
            // A null result becomes an empty list so later LINQ calls do not throw. The "Admin"
            // comparison is exact and case-sensitive, so other spellings stay in the list.
            nhanViens = (nhanViens ?? new List<NhanVienDTO>()).Where(x => x.TenChucVu != "Admin").ToList();
            // Rebuilds the visible page from the new data while keeping the current search, status
            // and page.
            ApplyFilter();
        }

        /// <summary>
        /// Stores the selected status and re-filters; the select itself binds through the
        /// StatusFilter property instead.
        /// </summary>
        private void OnStatusFilterChanged(ChangeEventArgs e)
        {
            statusFilter = e.Value?.ToString() ?? "";
            ApplyFilter();
        }

        /// <summary>
        /// Filters nhanViens by text and status, records the match count, clamps the page, then
        /// slices out one page. It must be called after any change to nhanViens, searchTerm,
        /// statusFilter or currentPage, because rendering reads only the fields set here.
        /// </summary>
        private void ApplyFilter()
        {
            // A record passes if the search is empty or any of name, phone or email contains it
            // (nulls treated as ""), and the status filter is empty or equals the record's
            // TrangThai as "true"/"false".
            var filtered = nhanViens.Where(nv =>
                (string.IsNullOrEmpty(searchTerm) ||
                 (nv.HoTen ?? "").Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ||
                 (nv.Sdt ?? "").Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ||
                 (nv.Gmail ?? "").Contains(searchTerm, StringComparison.OrdinalIgnoreCase)) &&
                (string.IsNullOrEmpty(statusFilter) ||
                 (statusFilter == "true" && nv.TrangThai) ||
                 (statusFilter == "false" && !nv.TrangThai))
            ).ToList();

            // Must be set before the page check below, because totalPages is computed from
            // filteredCount.
            filteredCount = filtered.Count;

            // Keeps the page valid when the filter shrinks the result: on page 3 with 25 matches,
            // narrowing to 8 matches gives totalPages 1, so currentPage falls back to 1. With 0
            // matches totalPages is 0 and the page also resets to 1.
            if (currentPage > totalPages) currentPage = 1;

             // Skips the rows of earlier pages: page 2 with pageSize 10 skips 10 and takes the
             // next 10, or fewer on the last page.
             filteredNhanViens = filtered
                .Skip((currentPage - 1) * pageSize)
                .Take(pageSize)
                .ToList();
        }

        /// <summary>
        /// Sets the field directly rather than the StatusFilter property, so the filter runs once,
        /// after both values are cleared.
        /// </summary>
        private void ResetFilter()
        {
            searchTerm = "";
            statusFilter = "";
            ApplyFilter();
        }

        /// <summary>
        /// Used by the previous, next and numbered buttons; any page outside 1..totalPages is
        /// ignored silently, which also covers the disabled arrows.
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
        /// Leaves selectednhanvien as it is and relies on the last close having reset it to a blank
        /// DTO.
        /// </summary>
        private void OpenAddModal()
        {
            isEdit = false;
            showModal = true;
        }

        /// <summary>
        /// Passes the list's own DTO instance to the child as nv, not a separate object.
        /// </summary>
        private void OpenEditModal(NhanVienDTO nv)
        {
            selectednhanvien = nv;
            isEdit = true;
            showModal = true;
        }

        /// <summary>
        /// Runs from the child's OnClose; clearing selectednhanvien here is what gives the next add
        /// a blank form.
        /// </summary>
        private void CloseModal()
        {
            selectednhanvien = new NhanVienDTO();
            showModal = false;
        }

        /// <summary>
        /// Shares selectednhanvien with the edit child; while the detail modal is open, the child
        /// also receives this employee as nv, but with showModal false.
        /// </summary>
        private void ViewDetail(NhanVienDTO nv)
        {
            selectednhanvien = nv;
            showDetailModal = true;
        }

        /// <summary>
        /// Resets selectednhanvien to a blank DTO for the same reason as CloseModal.
        /// </summary>
        private void CloseDetailModal()
        {
            showDetailModal = false;
            selectednhanvien = new NhanVienDTO();
        }
        
        /// <summary>
        /// Called on every keystroke; a null value becomes an empty string, which ApplyFilter
        /// treats as no text filter.
        /// </summary>
        private void OnSearchChanged(ChangeEventArgs e)
        {
            searchTerm = e.Value?.ToString() ?? "";
            ApplyFilter();
        }
        
        /// <summary>
        /// Asks for confirmation, sends the employee with TrangThai inverted to the "NhanVien"
        /// endpoint via PUT, and on success copies the new status into the cached list and
        /// re-filters. A cancel or a failed PUT each show their own alert, and any exception in the
        /// flow shows the warning alert in the catch block.
        /// </summary>
        private async Task DoiTrangThai(NhanVienDTO nhanVien)
        {
            try
            {
                // Swal.fire runs in the browser and its result is read back as SwalResult; the
                // await holds this handler until the user closes the dialog.
                var response = await JS.InvokeAsync<SwalResult>("Swal.fire", new
                {
                    title = "Xác nhận đổi trạng thái",
                    text = "Bạn có chắc muốn đổi trạng thái nhân viên này?",
                    icon = "question",
                    showCancelButton = true,
                    confirmButtonText = "Xác nhận",
                    cancelButtonText = "Huỷ"
                });

                // Any answer other than confirm, including closing the dialog, goes to the
                // "cancelled" alert below, and nothing is sent.
                if (response.IsConfirmed)
                {
                    // AutoMapper builds the NhanVien entity the API expects from the DTO; the
                    // status flip is applied to this mapped object.
                    var doiNhanVien = _mapper.Map<NhanVien>(nhanVien);
                    doiNhanVien.TrangThai = !doiNhanVien.TrangThai;
                   
                    // The result is used as a boolean: true updates local state, false shows the
                    // error alert and leaves the list unchanged.
                    var success = await apiService.PutAsync<NhanVien>("NhanVien", doiNhanVien);
                    if (success)
                    {
                        // The cached entry is found by Id and changed only after the server
                        // accepts the PUT, so the table never shows a status the server rejected.
                        var nvInList = nhanViens.FirstOrDefault(n => n.Id == nhanVien.Id);
                        if (nvInList != null)
                            nvInList.TrangThai = doiNhanVien.TrangThai;

                        // Re-filtering means that with a status filter active, the changed
                        // employee drops off the current page, and the page may reset to 1 if it
                        // no longer exists.
                        ApplyFilter();
                        await JS.InvokeVoidAsync("Swal.fire", new
                        {
                            icon = "success",
                            title = "Thành công",
                            text = "Đổi trạng thái nhân viên thành công."
                        });
                    }
                    else
                    {
                        await JS.InvokeVoidAsync("Swal.fire", new
                        {
                            icon = "error",
                            title = "Thất bại",
                            text = "Có lỗi khi đổi trạng thái nhân viên."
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
                // Any exception raised in the try block, from the dialog, the mapping or the PUT,
                // shows this one warning alert, and the exception itself is not kept.
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = "Lỗi hệ thống!",
                    text = "Nhân viên không tồn tại",
                    confirmButtonText = "OK"
                });
            }
        }
    }
}
