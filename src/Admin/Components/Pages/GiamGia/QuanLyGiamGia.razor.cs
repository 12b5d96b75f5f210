/*
 * Renders an admin page that lists vouchers fetched from the API's "GiamGia" resource, with
 * summary cards, status tabs, a text search, paging and a create/edit dialog. LoadData fills the
 * voucher list, the four stat cards and the tab list on initialization, and again after each save
 * and after each copy the API returns. Rendering reads through two derived views: FilteredVouchers
 * applies the search text and the active tab, and PagedVouchers slices that result by currentPage
 * and pageSize. Status is never stored. GetVoucherStatus derives it from TrangThai and NgayKetThuc
 * against the clock at each call, so the tabs, badges and active count all follow one rule.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using API.Models;
using API.Models.DTO;
using API.Models.ViewModels.QuanLyGiamGia;
using Admin.Service.IService;
using AutoMapper;

namespace Admin.Components.Pages.GiamGia
{
    [Route("/quanlygiamgia")]
    public class QuanLyGiamGia : ComponentBase
    {
        /// <summary>
        /// Services come from dependency injection. The null! initializers only silence nullable
        /// warnings, because Blazor sets [Inject] properties before OnInitializedAsync runs.
        /// </summary>
        [Inject] private IMapper _mapper { get; set; } = null!;
        [Inject] private IApiService apiService { get; set; } = null!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;

        /// <summary>
        /// Key of the selected tab. It must equal a Key in Tabs and one of the strings
        /// GetVoucherStatus returns; otherwise the filter matches vouchers only under "all".
        /// </summary>
        private string activeTab = "all";
        private string _searchTerm = "";
        /// <summary>
        /// Search text bound to the input. The setter resets to page 1 on any change, because the
        /// filtered list may now have fewer pages than the current page number. An unchanged value
        /// is ignored, so repeated input events with the same text cause no extra work.
        /// </summary>
        private string searchTerm
        {
            get => _searchTerm;
            set
            {
                if (_searchTerm != value)
                {
                    _searchTerm = value;
                    currentPage = 1;
                    StateHasChanged();
                }
            }
        }
        /// <summary>
        /// 1-based page index into FilteredVouchers; PagedVouchers skips (currentPage - 1) *
        /// pageSize items to reach it.
        /// </summary>
        private int currentPage = 1;
        private int pageSize = 10;
        /// <summary>
        /// Controls whether the ThemSuaGiamGia dialog is in the tree; selectedVoucher then decides
        /// whether it opens for creation (null) or for editing.
        /// </summary>
        private bool showCreateModal = false;
        private GiamGiaDTO? selectedVoucher = null;

        /// <summary>
        /// Full list from the last API load. Filtering and paging only read it and never change it.
        /// </summary>
        private List<GiamGiaDTO> vouchers = new();
        /// <summary>
        /// Both start empty, so the first render, which Blazor performs while OnInitializedAsync is
        /// still awaiting the API, shows no cards and no tabs.
        /// </summary>
        private List<StatCard> Stats = new();
        private List<TabItem> Tabs = new();

        /// <summary>
        /// Ceiling of the filtered count over the page size: 23 matches with pageSize 10 give 2.3,
        /// rounded up to 3 pages, and 0 matches give 0 pages. Each read re-runs the whole filter.
        /// </summary>
        private int totalPages => (int)Math.Ceiling((double)FilteredVouchers.Count() / pageSize);

        /// <summary>
        /// Builds the markup imperatively. The integer in each builder call is a sequence number
        /// the renderer uses to diff successive renders. It must stay fixed for a given position in
        /// this code, which is why items emitted inside loops reuse the same numbers on every
        /// iteration.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link href=\"css/QuanLyGiamGia.css\" rel=\"stylesheet\">\r\n");
            builder.OpenComponent<PageTitle>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(3, "Quản lý Voucher")));
            builder.CloseComponent();
            builder.AddMarkupContent(4, "\r\n\r\n\r\n");

            // Header
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "bg-white shadow-sm");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "max-w-7xl mx-auto px-4 sm:px-6 lg:px-8");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "flex justify-between items-center py-6");
            builder.AddMarkupContent(11, "<div><h1 class=\"text-2xl font-bold text-gray-900\">Quản lý Voucher</h1>\r\n                <p class=\"text-gray-600\">Quản lý và theo dõi các voucher khuyến mãi</p></div>\r\n            ");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "flex space-x-3");
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "flex items-center px-4 py-2 text-gray-600 border border-gray-300 rounded-md hover:bg-gray-50");
            // Creating the callback with this as receiver makes Blazor re-render this component
            // after the handler completes, so handlers that only change fields need no
            // StateHasChanged call.
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportToExcel));
            builder.AddMarkupContent(17, "<i class=\"fas fa-download w-4 h-4 mr-2\"></i>\r\n                    Xuất Excel\r\n                ");
            builder.CloseElement();
            builder.AddMarkupContent(18, "\r\n                ");
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "class", "flex items-center px-4 py-2 text-gray-600 border border-gray-300 rounded-md hover:bg-gray-50");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ImportFromExcel));
            builder.AddMarkupContent(22, "<i class=\"fas fa-upload w-4 h-4 mr-2\"></i>\r\n                    Nhập Excel\r\n                ");
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n                ");
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "class", "flex items-center px-4 py-2 bg-blue-600 text-white rounded-md hover:bg-blue-700");
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowCreateModal));
            builder.AddMarkupContent(27, "<i class=\"fas fa-plus w-4 h-4 mr-2\"></i>\r\n                    Tạo voucher\r\n                ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n\r\n");

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "max-w-7xl mx-auto px-4 sm:px-6 lg:px-8 py-8");

            // Thẻ thống kê
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "grid grid-cols-1 md:grid-cols-2 lg:grid-cols-4 gap-6 mb-8");
            // One card per StatCard. Color and Icon are CSS class names placed in front of fixed
            // utility classes.
            foreach (var stat in Stats)
            {
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "bg-white rounded-lg shadow p-6");
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "flex items-center");
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", stat.Color + " rounded-lg p-3 mr-4");
                builder.OpenElement(39, "i");
                builder.AddAttribute(40, "class", stat.Icon + " w-6 h-6 text-white");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(41, "\r\n                    ");
                builder.OpenElement(42, "div");
                builder.OpenElement(43, "p");
                builder.AddAttribute(44, "class", "text-sm font-medium text-gray-600");
                builder.AddContent(45, stat.Label);
                builder.CloseElement();
                builder.AddMarkupContent(46, "\r\n                        ");
                builder.OpenElement(47, "p");
                builder.AddAttribute(48, "class", "text-2xl font-bold text-gray-900");
                builder.AddContent(49, stat.Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(50, "\r\n\r\n\r\n    ");

            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "bg-white rounded-lg shadow mb-6");

            // Tabs và tìm kiếm
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "p-6 border-b border-gray-200");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "flex flex-col lg:flex-row lg:items-center lg:justify-between space-y-4 lg:space-y-0");
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "flex flex-wrap items-center space-x-1");
            foreach (var tab in Tabs)
            {
                builder.OpenElement(59, "button");
                // The highlighted style is chosen by comparing each tab's Key with activeTab.
                builder.AddAttribute(60, "class", "px-3 py-1 rounded-md text-sm font-medium transition-colors " + (activeTab == tab.Key ? "bg-blue-100 text-blue-700" : "text-gray-500 hover:text-gray-700"));
                // foreach gives each iteration its own tab variable, so each lambda captures the
                // key of its own button.
                builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetActiveTab(tab.Key)));
                builder.AddContent(62, tab.Label);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(63, "\r\n                \r\n                ");
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "flex items-center space-x-3");
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "relative");
            builder.AddMarkupContent(68, "<i class=\"fas fa-search absolute left-3 top-1/2 transform -translate-y-1/2 text-gray-400 w-4 h-4\"></i>\r\n                        ");
            builder.OpenElement(69, "input");
            builder.AddAttribute(70, "type", "text");
            builder.AddAttribute(71, "placeholder", "Tìm kiếm voucher...");
            builder.AddAttribute(72, "class", "pl-10 pr-4 py-2 border border-gray-300 rounded-md focus:outline-none focus:ring-2 focus:ring-blue-500 w-64");
            // The value attribute and the oninput binder form a two-way binding that fires on
            // every keystroke, not only on change. The binder passes the text through the
            // searchTerm setter, with null mapped to an empty string.
            builder.AddAttribute(73, "value", BindConverter.FormatValue(searchTerm));
            builder.AddAttribute(74, "oninput", EventCallback.Factory.CreateBinder(this, value => { searchTerm = value ?? ""; }, searchTerm));
            // Tells the renderer that the oninput handler updates the value attribute, so it keeps
            // the DOM value in step with the field after the event.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(75, "\r\n                    ");
            builder.OpenElement(76, "button");
            builder.AddAttribute(77, "class", "flex items-center px-3 py-2 text-gray-600 border border-gray-300 rounded-md hover:bg-gray-50");
            builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowFilterModal));
            builder.AddMarkupContent(79, "<i class=\"fas fa-filter w-4 h-4 mr-2\"></i>\r\n                        Lọc\r\n                    ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(80, "\r\n\r\n        \r\n        ");

            // Bảng voucher
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "overflow-x-auto");
            builder.OpenElement(83, "table");
            builder.AddAttribute(84, "class", "w-full");
            builder.AddMarkupContent(85, "<thead class=\"bg-gray-50\"><tr><th class=\"px-6 py-3 text-left text-xs font-medium text-gray-500 uppercase tracking-wider\">Voucher</th>\r\n                        <th class=\"px-6 py-3 text-left text-xs font-medium text-gray-500 uppercase tracking-wider\">Loại & Giá trị</th>\r\n                        <th class=\"px-6 py-3 text-left text-xs font-medium text-gray-500 uppercase tracking-wider\">Điều kiện</th>\r\n                        <th class=\"px-6 py-3 text-left text-xs font-medium text-gray-500 uppercase tracking-wider\">Sử dụng</th>\r\n                        <th class=\"px-6 py-3 text-left text-xs font-medium text-gray-500 uppercase tracking-wider\">Thời hạn</th>\r\n                        <th class=\"px-6 py-3 text-left text-xs font-medium text-gray-500 uppercase tracking-wider\">Trạng thái</th>\r\n                        <th class=\"px-6 py-3 text-left text-xs font-medium text-gray-500 uppercase tracking-wider\">Hành động</th></tr></thead>\r\n                ");
            builder.OpenElement(86, "tbody");
            builder.AddAttribute(87, "class", "bg-white divide-y divide-gray-200");
            // Only the current page's slice is rendered; reading PagedVouchers evaluates the
            // filter again at this point.
            foreach (var voucher in PagedVouchers)
            {
                builder.OpenElement(88, "tr");
                builder.AddAttribute(89, "class", "hover:bg-gray-50");

                builder.OpenElement(90, "td");
                builder.AddAttribute(91, "class", "px-6 py-4 whitespace-nowrap");
                builder.OpenElement(92, "div");
                builder.OpenElement(93, "div");
                builder.AddAttribute(94, "class", "text-sm font-medium text-gray-900");
                // Id and Ten are stacked in the first column; these are the same two fields the
                // search text is matched against.
                builder.AddContent(95, voucher.Id);
                builder.CloseElement();
                builder.AddMarkupContent(96, "\r\n                                    ");
                builder.OpenElement(97, "div");
                builder.AddAttribute(98, "class", "text-sm text-gray-500");
                builder.AddContent(99, voucher.Ten);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(100, "\r\n                            ");

                builder.OpenElement(101, "td");
                builder.AddAttribute(102, "class", "px-6 py-4 whitespace-nowrap");
                builder.OpenElement(103, "div");
                builder.AddAttribute(104, "class", "text-sm text-gray-900");
                // A voucher with a percentage shows that percentage and the label Phần trăm. Any
                // other is treated as a fixed amount, shown with N0 grouping in the current
                // culture. A null amount leaves just the currency sign.
                if (voucher.PhanTramKhuyenMai.HasValue)
                {
                    builder.OpenElement(105, "span");
                    builder.AddContent(106, voucher.PhanTramKhuyenMai);
                    builder.AddContent(107, "%");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(108, "span");
                    builder.AddContent(109, voucher.SoTienKhuyenMai?.ToString("N0"));
                    builder.AddMarkupContent(110, "đ");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(111, "\r\n                                ");
                builder.OpenElement(112, "div");
                builder.AddAttribute(113, "class", "text-sm text-gray-500");
                builder.AddContent(114, voucher.PhanTramKhuyenMai.HasValue ? "Phần trăm" : "Cố định");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(115, "\r\n                            ");

                builder.OpenElement(116, "td");
                builder.AddAttribute(117, "class", "px-6 py-4 whitespace-nowrap");
                builder.OpenElement(118, "div");
                builder.AddAttribute(119, "class", "text-sm text-gray-900");
                builder.AddMarkupContent(120, "\r\n                                    Tối thiểu: ");
                // A null minimum renders as an empty value before the currency sign.
                builder.AddContent(121, voucher.SoTienToiThieu?.ToString("N0"));
                builder.AddMarkupContent(122, "đ\r\n                                ");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(123, "\r\n                            ");

                builder.OpenElement(124, "td");
                builder.AddAttribute(125, "class", "px-6 py-4 whitespace-nowrap");
                builder.OpenElement(126, "div");
                builder.AddAttribute(127, "class", "text-sm text-gray-900");
                // Shows used over total quantity. A null DaSuDung counts as 0 through
                // GetUsedCount, while a null Soluong renders as empty text.
                builder.AddContent(128, GetUsedCount(voucher));
                builder.AddContent(129, "/");
                builder.AddContent(130, voucher.Soluong);
                builder.CloseElement();
                builder.AddMarkupContent(131, "\r\n                                ");
                builder.OpenElement(132, "div");
                builder.AddAttribute(133, "class", "w-full bg-gray-200 rounded-full h-2 mt-1");
                builder.OpenElement(134, "div");
                builder.AddAttribute(135, "class", "bg-blue-600 h-2 rounded-full");
                // The bar width comes from GetUsagePercentage, so 25 used of 200 gives width:
                // 12.5%.
                builder.AddAttribute(136, "style", "width: " + GetUsagePercentage(voucher).ToString() + "%");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(137, "\r\n                            ");

                builder.OpenElement(138, "td");
                builder.AddAttribute(139, "class", "px-6 py-4 whitespace-nowrap");
                builder.OpenElement(140, "div");
                builder.AddAttribute(141, "class", "text-sm text-gray-900");
                // Both dates use a fixed day/month/year pattern; only NgayKetThuc affects the
                // status.
                builder.AddContent(142, voucher.NgayBatDau.ToString("dd/MM/yyyy"));
                builder.CloseElement();
                builder.AddMarkupContent(143, "\r\n                                ");
                builder.OpenElement(144, "div");
                builder.AddAttribute(145, "class", "text-sm text-gray-500");
                builder.AddContent(146, voucher.NgayKetThuc.ToString("dd/MM/yyyy"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(147, "\r\n                            ");

                builder.OpenElement(148, "td");
                builder.AddAttribute(149, "class", "px-6 py-4 whitespace-nowrap");
                builder.OpenElement(150, "span");
                // Badge colour and text both derive from GetVoucherStatus, so they always agree.
                builder.AddAttribute(151, "class", "inline-flex px-2 py-1 text-xs font-semibold rounded-full " + GetStatusClass(voucher));
                builder.AddContent(152, GetStatusText(voucher));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(153, "\r\n                            ");

                builder.OpenElement(154, "td");
                builder.AddAttribute(155, "class", "px-6 py-4 whitespace-nowrap");
                builder.OpenElement(156, "div");
                builder.AddAttribute(157, "class", "flex items-center space-x-2");
                builder.OpenElement(158, "button");
                builder.AddAttribute(159, "class", "text-blue-600 hover:text-blue-900");
                // voucher is the foreach variable, captured per iteration, so each row's buttons
                // act on that row's own DTO instance.
                builder.AddAttribute(160, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewVoucher(voucher)));
                builder.AddMarkupContent(161, "<i class=\"fas fa-eye w-4 h-4\"></i>\r\n                                        Xem\r\n                                    ");
                builder.CloseElement();
                builder.AddMarkupContent(162, "\r\n                                    ");
                builder.OpenElement(163, "button");
                builder.AddAttribute(164, "class", "text-green-600 hover:text-green-900");
                builder.AddAttribute(165, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditVoucher(voucher)));
                builder.AddMarkupContent(166, "<i class=\"fas fa-edit w-4 h-4\"></i>\r\n                                        Sửa\r\n                                    ");
                builder.CloseElement();
                builder.AddMarkupContent(167, "\r\n                                    ");
                builder.OpenElement(168, "button");
                builder.AddAttribute(169, "class", "text-gray-600 hover:text-gray-900");
                builder.AddAttribute(170, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyVoucher(voucher)));
                builder.AddMarkupContent(171, "<i class=\"fas fa-copy w-4 h-4\"></i>\r\n                                        Copy\r\n                                    ");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(172, "\r\n\r\n        ");

            // Phân trang
            builder.OpenElement(173, "div");
            builder.AddAttribute(174, "class", "px-6 py-4 border-t border-gray-200");
            builder.OpenElement(175, "div");
            builder.AddAttribute(176, "class", "flex items-center justify-between");
            builder.OpenElement(177, "div");
            builder.AddAttribute(178, "class", "text-sm text-gray-700");
            builder.AddMarkupContent(179, "\r\n                    Hiển thị ");
            builder.OpenElement(180, "span");
            builder.AddAttribute(181, "class", "font-medium");
            // Range label: page 3 of 23 matches shows (3 - 1) * 10 + 1 = 21 to Math.Min(30, 23) =
            // 23, out of 23.
            builder.AddContent(182, (currentPage - 1) * pageSize + 1);
            builder.CloseElement();
            builder.AddMarkupContent(183, " \r\n                    đến ");
            builder.OpenElement(184, "span");
            builder.AddAttribute(185, "class", "font-medium");
            builder.AddContent(186, Math.Min(currentPage * pageSize, FilteredVouchers.Count()));
            builder.CloseElement();
            builder.AddMarkupContent(187, " \r\n                    trong tổng số ");
            builder.OpenElement(188, "span");
            builder.AddAttribute(189, "class", "font-medium");
            builder.AddContent(190, FilteredVouchers.Count());
            builder.CloseElement();
            builder.AddMarkupContent(191, " voucher\r\n                ");
            builder.CloseElement();
            builder.AddMarkupContent(192, "\r\n                ");
            builder.OpenElement(193, "div");
            builder.AddAttribute(194, "class", "flex items-center space-x-2");
            builder.OpenElement(195, "button");
            builder.AddAttribute(196, "class", "px-3 py-1 text-sm text-gray-500 border border-gray-300 rounded hover:bg-gray-50");
            builder.AddAttribute(197, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
            // Blazor omits a boolean attribute when its value is false, so this button is disabled
            // only on page 1.
            builder.AddAttribute(198, "disabled", currentPage == 1);
            builder.AddMarkupContent(199, "\r\n                        Trước\r\n                    ");
            builder.CloseElement();
            // One button per page from 1 to totalPages; with no matches the loop emits none.
            for (int i = 1; i <= totalPages; i++)
            {
                // The copy is needed because a for loop has a single i. Without it, every lambda
                // would see i's final value, totalPages + 1.
                int pageNum = i;
                builder.OpenElement(200, "button");
                builder.AddAttribute(201, "class", "px-3 py-1 text-sm " + (currentPage == pageNum ? "bg-blue-600 text-white" : "text-gray-500 border border-gray-300 hover:bg-gray-50") + " rounded");
                builder.AddAttribute(202, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(pageNum)));
                builder.AddContent(203, pageNum);
                builder.CloseElement();
            }
            builder.OpenElement(204, "button");
            builder.AddAttribute(205, "class", "px-3 py-1 text-sm text-gray-500 border border-gray-300 rounded hover:bg-gray-50");
            builder.AddAttribute(206, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
            // Disables Next on the last page. NextPage also checks the bound, so a click cannot
            // pass it.
            builder.AddAttribute(207, "disabled", currentPage == totalPages);
            builder.AddMarkupContent(208, "\r\n                        Sau\r\n                    ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // The dialog exists in the tree only while showCreateModal is true, so it is created
            // afresh with its parameters each time it opens.
            if (showCreateModal)
            {
                builder.OpenComponent<ThemSuaGiamGia>(209);
                // A null Voucher with IsEdit false means create, and a row DTO with IsEdit true
                // means edit. OnSave routes the result to SaveVoucher and OnClose routes to
                // CloseCreateModal.
                builder.AddComponentParameter(210, "Voucher", selectedVoucher);
                builder.AddComponentParameter(211, "OnClose", EventCallback.Factory.Create(this, CloseCreateModal));
                builder.AddComponentParameter(212, "OnSave", EventCallback.Factory.Create<GiamGiaDTO>(this, SaveVoucher));
                builder.AddComponentParameter(213, "IsEdit", selectedVoucher != null);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// The awaited API call lets the empty first render finish before the list arrives; Blazor
        /// renders again once the task completes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadData();
        }

        /// <summary>
        /// Fetches every voucher, rebuilds Stats and Tabs from it, then returns to page 1. A null
        /// response becomes an empty list, so the counts below see zero vouchers. The stats
        /// describe the whole list, not the current tab or search, and change only when this method
        /// runs again.
        /// </summary>
        private async Task LoadData()
        {
            var vouchersData = await apiService.GetAsync<List<GiamGiaDTO>>("GiamGia");
            vouchers = vouchersData ?? new();

            // Khởi tạo Stats
            Stats = new List<StatCard>
            {
                new()
                {
                    // The four cards show the total count, the number whose derived status is
                    // active, the sum of DaSuDung (null as 0) and a summed amount; the last two
                    // use vi-VN number grouping.
                    Label = "Tổng voucher",
                    Value = vouchers.Count.ToString(),
                    Icon = "fas fa-gift",
                    Color = "bg-blue-500"
                },
                new()
                {
                    Label = "Đang hoạt động",
                    Value = vouchers.Count(v => GetVoucherStatus(v) == "active").ToString(),
                    Icon = "fas fa-chart-line",
                    Color = "bg-green-500"
                },
                new()
                {
                    Label = "Đã sử dụng",
                    Value = vouchers.Sum(v => GetUsedCount(v)).ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("vi-VN")),
                    Icon = "fas fa-users",
                    Color = "bg-purple-500"
                },
                new()
                {
                    Label = "Tiết kiệm",
                    Value = vouchers.Sum(v =>
                    {
                        // Per-voucher amount. A percentage voucher contributes used * 100000 *
                        // percentage / 100.0, so 3 uses at 10 give 30000. A fixed voucher
                        // contributes used times SoTienKhuyenMai; a null amount makes the product
                        // null, which ?? turns into 0.
                        int used = GetUsedCount(v);
                        return v.PhanTramKhuyenMai.HasValue
                            ? (used * 100000 * v.PhanTramKhuyenMai.Value / 100.0)
                            : (used * v.SoTienKhuyenMai ?? 0);
                    }).ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("vi-VN")) + "đ",
                    Icon = "fas fa-percent",
                    Color = "bg-orange-500"
                }
            };

            // Khởi tạo Tabs
            Tabs = new List<TabItem>
            {
                new() { Key = "all", Label = "Tất cả" },
                new() { Key = "active", Label = "Hoạt động" },
                new() { Key = "expired", Label = "Hết hạn" },
                new() { Key = "draft", Label = "Nháp" }
            };

            // Resetting the page keeps currentPage in range after a reload shrinks the list.
            currentPage = 1;
        }

        /// <summary>
        /// Deferred query evaluated on every read. A voucher passes if the search is empty or its
        /// Id or Ten contains the text case-insensitively, and if the tab is "all" or equals its
        /// derived status. A null Id or Ten never matches a non-empty search. Searching "sale" on
        /// the active tab keeps active vouchers whose Id or Ten contains SALE, Sale and so on.
        /// </summary>
        private IEnumerable<GiamGiaDTO> FilteredVouchers =>
            vouchers.Where(v =>
                (string.IsNullOrEmpty(searchTerm) ||
                 (v.Id?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ?? false) ||
                 (v.Ten?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ?? false)) &&
                (activeTab == "all" || GetVoucherStatus(v) == activeTab)
            );

        /// <summary>
        /// Slice for the current page: page 2 with pageSize 10 skips 10 and takes up to 10. Take
        /// stops early on the last page, so a short final page needs no special case.
        /// </summary>
        private IEnumerable<GiamGiaDTO> PagedVouchers =>
            FilteredVouchers.Skip((currentPage - 1) * pageSize).Take(pageSize);

        /// <summary>
        /// Resets to page 1 because the new tab may have fewer pages than the current page number.
        /// </summary>
        private void SetActiveTab(string tab)
        {
            activeTab = tab;
            currentPage = 1;
        }

        /// <summary>
        /// Clearing selectedVoucher makes the dialog open in create mode and makes SaveVoucher
        /// choose POST.
        /// </summary>
        private void ShowCreateModal()
        {
            selectedVoucher = null;
            showCreateModal = true;
        }

        /// <summary>
        /// Passes the row's DTO reference itself as the dialog's Voucher, and the non-null
        /// selectedVoucher makes SaveVoucher choose PUT.
        /// </summary>
        private void EditVoucher(GiamGiaDTO voucher)
        {
            selectedVoucher = voucher;
            showCreateModal = true;
        }

        /// <summary>
        /// Clearing selectedVoucher here means the next create or edit starts from a known state.
        /// </summary>
        private void CloseCreateModal()
        {
            showCreateModal = false;
            selectedVoucher = null;
        }

        /// <summary>
        /// Chooses POST or PUT by selectedVoucher, not by the argument, so the branch must run
        /// before CloseCreateModal clears that field. POST sends the DTO mapped to the GiamGia
        /// model and appends the mapped response if one returns. PUT sends the mapped model and, on
        /// success, replaces the entry with the same Id. Either way the dialog closes and LoadData
        /// re-fetches the whole list, replacing these local changes and recomputing Stats. A null
        /// POST result or a false PUT result still closes the dialog and reloads.
        /// </summary>
        private async Task SaveVoucher(GiamGiaDTO voucher)
        {
            if (selectedVoucher == null)
            {
                var newVoucher = await apiService.PostAsync<API.Models.GiamGia, API.Models.GiamGia>("GiamGia", _mapper.Map<API.Models.GiamGia>(voucher));
                if (newVoucher != null)
                {
                    vouchers.Add(_mapper.Map<GiamGiaDTO>(newVoucher));
                }
            }
            else
            {
                var success = await apiService.PutAsync("GiamGia", _mapper.Map<API.Models.GiamGia>(voucher));
                if (success)
                {
                    var index = vouchers.FindIndex(v => v.Id == voucher.Id);
                    if (index >= 0)
                    {
                        vouchers[index] = voucher;
                    }
                }
            }

            CloseCreateModal();
            await LoadData(); // Reload để đảm bảo dữ liệu đúng
        }

        /// <summary>
        /// Creates a new voucher from an existing one. Id and DaSuDung are not copied, the name
        /// gets a "Copy " prefix and TrangThai is false, so GetVoucherStatus classifies the copy as
        /// draft and it appears under the Nháp tab. Only a non-null POST result triggers the append
        /// and the reload.
        /// </summary>
        private async Task CopyVoucher(GiamGiaDTO voucher)
        {
            var copy = new GiamGiaDTO
            {
                Ten = "Copy " + voucher.Ten,
                PhanTramKhuyenMai = voucher.PhanTramKhuyenMai,
                SoTienKhuyenMai = voucher.SoTienKhuyenMai,
                SoTienToiThieu = voucher.SoTienToiThieu,
                Soluong = voucher.Soluong,
                NgayBatDau = voucher.NgayBatDau,
                NgayKetThuc = voucher.NgayKetThuc,
                TrangThai = false,
                ApDungSanPham = voucher.ApDungSanPham,
                MoTa = voucher.MoTa
            };

            var newVoucher = await apiService.PostAsync<API.Models.GiamGia, API.Models.GiamGia>("GiamGia", _mapper.Map<API.Models.GiamGia>(copy));
            if (newVoucher != null)
            {
                vouchers.Add(_mapper.Map<GiamGiaDTO>(newVoucher));
                await LoadData();
            }
        }

        private void ViewVoucher(GiamGiaDTO voucher)
        {
        }

        /// <summary>
        /// Single source of status. TrangThai false gives draft regardless of dates. Otherwise an
        /// end date before DateTime.Now gives expired, and anything else is active, including a
        /// voucher whose start date lies ahead. The result depends on the clock at each call, so a
        /// voucher can move from active to expired between renders.
        /// </summary>
        private string GetVoucherStatus(GiamGiaDTO voucher)
        {
            if (!voucher.TrangThai) return "draft";
            if (voucher.NgayKetThuc < DateTime.Now) return "expired";
            return "active";
        }

        /// <summary>
        /// GetVoucherStatus returns only the three listed keys; the fallback arm repeats the draft
        /// styling.
        /// </summary>
        private string GetStatusClass(GiamGiaDTO voucher)
        {
            var status = GetVoucherStatus(voucher);
            return status switch
            {
                "active" => "bg-green-100 text-green-800",
                "expired" => "bg-red-100 text-red-800",
                "draft" => "bg-gray-100 text-gray-800",
                _ => "bg-gray-100 text-gray-800"
            };
        }

        /// <summary>
        /// Texts match the Tabs labels for the same keys, so a badge reads the same as the tab that
        /// lists it.
        /// </summary>
        private string GetStatusText(GiamGiaDTO voucher)
        {
            var status = GetVoucherStatus(voucher);
            return status switch
            {
                "active" => "Hoạt động",
                "expired" => "Hết hạn",
                "draft" => "Nháp",
                _ => "Không xác định"
            };
        }

        /// <summary>
        /// A null DaSuDung counts as zero in the table, the progress bar and the totals.
        /// </summary>
        private int GetUsedCount(GiamGiaDTO voucher)
        {
            return voucher.DaSuDung ?? 0;
        }

        /// <summary>
        /// Returns 0 when Soluong is null or zero, which also avoids dividing by zero. Otherwise it
        /// returns used / total * 100 rounded to two decimals, so 1 of 3 gives 33.33.
        /// </summary>
        private double GetUsagePercentage(GiamGiaDTO voucher)
        {
            var total = voucher.Soluong ?? 0;
            if (total == 0) return 0;
            return Math.Round((double)GetUsedCount(voucher) / total * 100, 2);
        }

        /// <summary>
        /// The guard keeps currentPage at 1 or more.
        /// </summary>
        private void PreviousPage()
        {
            if (currentPage > 1) currentPage--;
        }

        /// <summary>
        /// The guard stops at totalPages; with zero pages currentPage stays at 1.
        /// </summary>
        private void NextPage()
        {
            if (currentPage < totalPages) currentPage++;
        }

        /// <summary>
        /// No bounds check. The only callers are the rendered page buttons, which pass numbers from
        /// 1 to totalPages.
        /// </summary>
        private void GoToPage(int page)
        {
            currentPage = page;
        }

        private void ShowFilterModal()
        {
        }

        private async void ExportToExcel()
        {
            await JSRuntime.InvokeVoidAsync("Swal.fire", new { icon = "info", title = "Tạm thời chưa hỗ trợ", text = "Chức năng xuất Excel sẽ sớm được cập nhật." });
        }

        private async void ImportFromExcel()
        {
            await JSRuntime.InvokeVoidAsync("Swal.fire", new { icon = "info", title = "Tạm thời chưa hỗ trợ", text = "Chức năng nhập Excel sẽ sớm được cập nhật." });
        }
    }
}
