/*
 * Builds an interactive, server-rendered admin statistics page with a hand-written
 * RenderTreeBuilder instead of Razor markup. OnInitializedAsync loads invoices, invoice lines and
 * dish details through the injected services, then derives everything else in memory: money,
 * product and order totals for today, this week, this month and this year; the change against the
 * previous period of each; today's order-status shares for a CSS pie chart; and two product lists.
 * Filter buttons change activeFilter, and FilterData rebuilds the best-seller list for that date
 * range. UpdatePaging1 and UpdatePaging2 must run after their source list changes, because
 * rendering reads only the pre-sliced pages.
 */
using API.Models;
using API.Models.DTO;
using API.Models.ViewModels.Thongke;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Globalization;
using Admin.Service.IService;

namespace Admin.Components.Pages.ThongKe
{
    /// <summary>
    /// The page answers at /thongke, and the nested attribute class below gives it interactive
    /// server rendering, so click and change handlers run on the server.
    /// </summary>
    [Route("/thongke")]
    [ThongKe.InteractiveServerRenderModeAttribute]
    public class ThongKe : ComponentBase
    {
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private NavigationManager manager { get; set; }
        [Inject] private IChiTietMonAnService ChiTietMonAnService { get; set; }
        /// <summary>
        /// apiService fetches whole lists by resource name, and ChiTietMonAnService supplies the
        /// dish detail DTOs. Both are used only in OnInitializedAsync.
        /// </summary>
        [Inject] private IApiService apiService { get; set; }

        /// <summary>
        /// Raw invoices are loaded once at initialization. Every statistic and list on the page is
        /// recomputed in memory from this list and the two below.
        /// </summary>
        List<HoaDon> hoaDons = new List<HoaDon>();
        List<HoaDonChiTiet> hoaDonChiTiets = new List<HoaDonChiTiet>();
        private List<ChiTietMonAnDTO> chitietmonAns = new List<ChiTietMonAnDTO>();
        /// <summary>
        /// Each percent string holds the signed change against the previous equal period, as
        /// produced by CalculatePercentageChange. It stays "0%" until initialization finishes, and
        /// GetPercentageCssClass reads its leading sign to colour the card.
        /// </summary>
        private string PercentDoanhThuHomNay { get; set; } = "0%";
        private string PercentDonHangHomNay { get; set; } = "0%";
        private string PercentSanPhamHomNay { get; set; } = "0%";
        private string PercentDoanhThuTuanNay { get; set; } = "0%";
        private string PercentDonHangTuanNay { get; set; } = "0%";
        private string PercentSanPhamTuanNay { get; set; } = "0%";
        private string PercentDoanhThuThangNay { get; set; } = "0%";
        private string PercentDonHangThangNay { get; set; } = "0%";
        private string PercentSanPhamThangNay { get; set; } = "0%";
        private string PercentDoanhThuNamNay { get; set; } = "0%";
        private string PercentDonHangNamNay { get; set; } = "0%";
        private string PercentSanPhamNamNay { get; set; } = "0%";
        /// <summary>
        /// The best-seller rows for the active filter. FilterData rebuilds this list, and
        /// UpdatePaging1 slices it into PagedProducts1.
        /// </summary>
        public List<DanhSachSanPhamBanChay> sanPhamBanChays { get; set; } = new List<DanhSachSanPhamBanChay>();
        /// <summary>
        /// These period totals are out-targets of CalculateStatsForPeriod, filled once in
        /// OnInitializedAsync. The filter buttons do not change them.
        /// </summary>
        private decimal TongSoTienHomNay;
        private int SoLuongSanPhamHomNay;
        private int DonThanhCongHomNay;
        private int DonHangHuyHomNay;
        private int DonTraHomNay;
        private decimal TongSoTienTuanNay;
        private int SoLuongSanPhamTuanNay;
        private int DonThanhCongTuanNay;
        private int DonHangHuyTuanNay;
        private int DonTraTuanNay;
        private decimal TongSoTienThangNay;
        private int SoLuongSanPhamThangNay;
        private int DonThanhCongThangNay;
        private int DonHangHuyThangNay;
        private int DonTraThangNay;
        private decimal TongSoTienNamNay;
        private int SoLuongSanPhamNamNay;
        private int DonThanhCongNamNay;
        private int DonHangHuyNamNay;
        private int DonTraNamNay;
        /// <summary>
        /// The value must equal one of the filterOptions strings exactly. FilterData switches on
        /// these literals, and the render compares against them for the "active" class and to
        /// decide whether to show the custom date inputs.
        /// </summary>
        private string activeFilter = "NGÀY";
        private List<string> filterOptions = new List<string> { "NGÀY", "TUẦN", "THÁNG", "NĂM", "TÙY CHỈNH" };
        /// <summary>
        /// StartDate and EndDate are read only for the "TÙY CHỈNH" filter, which defaults to the
        /// last seven days. FilterData drops their time part.
        /// </summary>
        private DateTime StartDate { get; set; } = DateTime.Now.AddDays(-7);
        private DateTime EndDate { get; set; } = DateTime.Now;

        /// <summary>
        /// The pie chart and legend show these segments until OnInitializedAsync replaces the list
        /// with today's order-status percentages.
        /// </summary>
        private List<ChartSegment> Data = new()
        {
            new ChartSegment { Label = "Hoạt động", Color = "#2ecc71", Value = 35 },
            new ChartSegment { Label = "Tạm dừng", Color = "#f1c40f", Value = 20 },
            new ChartSegment { Label = "Ngưng hoạt động", Color = "#e74c3c", Value = 10 },
            new ChartSegment { Label = "Chưa rõ", Color = "#95a5a6", Value = 5 }
        };

        /// <summary>
        /// Value is a relative weight. BuildPieGradient divides it by the sum of all segments, so
        /// the values need not add up to 100.
        /// </summary>
        public class ChartSegment
        {
            public string Label { get; set; } = string.Empty;
            public int Value { get; set; }
            public string Color { get; set; } = "#ccc";
        }

        /// <summary>
        /// Wrapping RenderMode.InteractiveServer in an attribute lets the render mode be applied to
        /// a class written without Razor directives.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
        /// <summary>
        /// This is the paging state of the best-seller table. CurrentPage1 is a zero-based index
        /// into PagedProducts1, and TotalPages1 equals PagedProducts1.Count after each
        /// UpdatePaging1.
        /// </summary>
        int CurrentPage1 = 0;
        int TotalPages1 = 0;
        List<int> PageSizes1 = new List<int> { 5, 10 };
        private int _pageSize1 = 5;
        List<List<DanhSachSanPhamBanChay>> PagedProducts1 = new();
        /// <summary>
        /// This is the source of the second table: one row per dish, built from chitietmonAns in
        /// OnInitializedAsync and sliced by UpdatePaging2.
        /// </summary>
        List<DanhSachSanPhamBanChay> monans2 = new();
        int CurrentPage2 = 0;
        int TotalPages2 = 0;
        List<int> PageSizes2 = new List<int> { 5, 10 };
        private int _pageSize2 = 5;
        List<List<DanhSachSanPhamBanChay>> PagedProducts2 = new();
        /// <summary>
        /// The setter acts only on a real change. It re-slices the pages first, then returns to the
        /// first page. For example, with 12 rows, switching from 5 to 10 rows goes from 3 pages to
        /// 2 and sets CurrentPage1 to 0.
        /// </summary>
        private int PageSize1
        {
            get => _pageSize1;
            set
            {
                if (_pageSize1 != value)
                {
                    _pageSize1 = value;
                    UpdatePaging1();
                    CurrentPage1 = 0;
                }
            }
        }
        /// <summary>
        /// This works like PageSize1, but for the second table: it re-slices monans2 and resets
        /// CurrentPage2 to 0.
        /// </summary>
        private int PageSize2
        {
            get => _pageSize2;
            set
            {
                if (_pageSize2 != value)
                {
                    _pageSize2 = value;
                    UpdatePaging2();
                    CurrentPage2 = 0;
                }
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals tied to their place in the code, so the renderer's
        /// diff can match frames between renders. Each helper wraps its output in OpenRegion, which
        /// lets it number its own frames from 0 without clashing with these.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link href=\"css/Thongke.css\" rel=\"stylesheet\">\r\n");
            builder.AddMarkupContent(1, "<h2>Thống kê</h2>\r\n\r\n");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "stats-cards");
            // The four period cards show the totals computed at initialization, whatever filter is
            // active.
            RenderPeriodCard(builder, 4, "stat-card today", "Hôm nay", TongSoTienHomNay, SoLuongSanPhamHomNay, DonThanhCongHomNay, DonHangHuyHomNay, DonTraHomNay);
            RenderPeriodCard(builder, 5, "stat-card week", "Tuần này", TongSoTienTuanNay, SoLuongSanPhamTuanNay, DonThanhCongTuanNay, DonHangHuyTuanNay, DonTraTuanNay);
            RenderPeriodCard(builder, 6, "stat-card month", "Tháng này", TongSoTienThangNay, SoLuongSanPhamThangNay, DonThanhCongThangNay, DonHangHuyThangNay, DonTraThangNay);
            RenderPeriodCard(builder, 7, "stat-card year", "Năm nay", TongSoTienNamNay, SoLuongSanPhamNamNay, DonThanhCongNamNay, DonHangHuyNamNay, DonTraNamNay);
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "filter-area");
            builder.AddMarkupContent(10, "<span>Bộ lọc</span>\r\n\t");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "filter-buttons");
            // The loop body reuses sequences 13 to 16 on every pass, which is how repeated content
            // is expressed in a render tree.
            foreach (var filterName in filterOptions)
            {
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "class", "filter-btn " + (activeFilter == filterName ? "active" : ""));
                // A foreach variable is fresh on each pass, so every button's lambda passes its
                // own label to SetActiveFilter.
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetActiveFilter(filterName)));
                builder.AddContent(16, filterName);
                builder.CloseElement();
            }
            builder.CloseElement();
            // The date inputs exist only while the custom filter is active. Editing a date only
            // sets StartDate or EndDate; the list is rebuilt when "Áp dụng" runs
            // ApplyCustomFilter.
            if (activeFilter == "TÙY CHỈNH")
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "custom-date-filter");
                builder.AddMarkupContent(19, "<label>Từ ngày:</label>\r\n\t\t\t");
                RenderDateInput(builder, 20, StartDate, value => StartDate = value);
                builder.AddMarkupContent(21, "\r\n\t\t\t<label>Đến ngày:</label>\r\n\t\t\t");
                RenderDateInput(builder, 22, EndDate, value => EndDate = value);
                builder.OpenElement(23, "button");
                builder.AddAttribute(24, "class", "filter-btn");
                builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyCustomFilter));
                builder.AddContent(26, "Áp dụng");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.AddMarkupContent(27, "<button class=\"export-btn\">EXPORT TO EXCEL</button>");
            builder.CloseElement();

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "dashboard-table-chart");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "table-area");
            // The setter lambda goes through the PageSize1 property rather than the backing field,
            // so choosing a size re-slices the pages.
            RenderProductTable(builder, 32, "Danh sách sản phẩm bán chạy ", PagedProducts1, CurrentPage1);
            RenderPagination(builder, 33, PageSizes1, PageSize1, value => PageSize1 = value, CurrentPage1, TotalPages1, SetPage1);
            builder.CloseElement();
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "stats-right");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "chart-area");
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "fake-pie");
            // The pie is a plain div whose background is the conic-gradient string from
            // BuildPieGradient.
            builder.AddAttribute(40, "style", "background: " + BuildPieGradient());
            builder.CloseElement();
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "chart-legend");
            // After initialization, each legend number is the integer percentage of today's orders
            // that ever reached that status.
            foreach (var segment in Data)
            {
                builder.OpenElement(43, "div");
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "legend-color");
                builder.AddAttribute(46, "style", "background:" + segment.Color);
                builder.CloseElement();
                builder.OpenElement(47, "span");
                builder.AddContent(48, $"{segment.Label} ({segment.Value})");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "dashboard-table-chart");
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "table-area");
            // The second table pages monans2, the per-dish summary, using its own paging state.
            RenderProductTable(builder, 53, "Danh sách sản phẩm sắp hết hàng", PagedProducts2, CurrentPage2);
            RenderPagination(builder, 54, PageSizes2, PageSize2, value => PageSize2 = value, CurrentPage2, TotalPages2, SetPage2);
            builder.CloseElement();
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "stats-right");
            // Each summary card pairs a period value with its change against the previous period.
            // Amounts are formatted "N0" in the current culture.
            RenderSummaryCard(builder, 57, "📊", "Doanh thu ngày", TongSoTienHomNay.ToString("N0") + " ₫", PercentDoanhThuHomNay);
            RenderSummaryCard(builder, 58, "📊", "Doanh thu Tuần", TongSoTienTuanNay.ToString("N0") + " ₫", PercentDoanhThuTuanNay);
            RenderSummaryCard(builder, 59, "📊", "Doanh thu Tháng", TongSoTienThangNay.ToString("N0") + " ₫", PercentDoanhThuThangNay);
            RenderSummaryCard(builder, 60, "📊", "Doanh thu năm", TongSoTienNamNay.ToString("N0") + " ₫", PercentDoanhThuNamNay);
            // These order cards count only invoices with a "hoàn thành" status, the same figure as
            // "Đơn thành công" on the period cards.
            RenderSummaryCard(builder, 61, "📦", "Đơn hàng ngày", DonThanhCongHomNay.ToString(), PercentDonHangHomNay);
            RenderSummaryCard(builder, 62, "📦", "Đơn hàng tuần", DonThanhCongTuanNay.ToString(), PercentDonHangTuanNay);
            RenderSummaryCard(builder, 63, "📦", "Đơn hàng tháng", DonThanhCongThangNay.ToString(), PercentDonHangThangNay);
            RenderSummaryCard(builder, 64, "📦", "Đơn hàng năm", DonThanhCongNamNay.ToString(), PercentDonHangNamNay);
            RenderSummaryCard(builder, 65, "👟", "Sản phẩm ngày", SoLuongSanPhamHomNay.ToString(), PercentSanPhamHomNay);
            RenderSummaryCard(builder, 66, "👟", "Sản phẩm tuần", SoLuongSanPhamTuanNay.ToString(), PercentSanPhamTuanNay);
            RenderSummaryCard(builder, 67, "👟", "Sản phẩm tháng", SoLuongSanPhamThangNay.ToString(), PercentSanPhamThangNay);
            RenderSummaryCard(builder, 68, "👟", "Sản phẩm năm", SoLuongSanPhamNamNay.ToString(), PercentSanPhamNamNay);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one period card inside its own region. The money is shown as a grouped whole
        /// number followed by the currency sign, and the four counts are joined by separators.
        /// </summary>
        private void RenderPeriodCard(RenderTreeBuilder builder, int sequence, string cssClass, string title,
            decimal totalMoney, int products, int successfulOrders, int cancelledOrders, int returnedOrders)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", cssClass);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "stat-title");
            builder.AddContent(4, title);
            builder.CloseElement();
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "stat-value");
            builder.AddContent(7, totalMoney.ToString("N0"));
            builder.AddContent(8, " ₫");
            builder.CloseElement();
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "stat-detail");
            builder.OpenElement(11, "span");
            builder.AddContent(12, "Sản phẩm " + products);
            builder.CloseElement();
            builder.AddContent(13, " | ");
            builder.OpenElement(14, "span");
            builder.AddContent(15, "Đơn thành công " + successfulOrders);
            builder.CloseElement();
            builder.AddContent(16, " | ");
            builder.OpenElement(17, "span");
            builder.AddContent(18, "Đơn huỷ " + cancelledOrders);
            builder.CloseElement();
            builder.AddContent(19, " | ");
            builder.OpenElement(20, "span");
            builder.AddContent(21, "Đơn trả " + returnedOrders);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderDateInput(RenderTreeBuilder builder, int sequence, DateTime value, Action<DateTime> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "date");
            builder.AddAttribute(2, "value", BindConverter.FormatValue(value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(3, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders only the rows of pagedProducts[currentPage]. The bounds check leaves the body
        /// empty when there are no pages, for example when the filter matches no invoices.
        /// </summary>
        private void RenderProductTable(RenderTreeBuilder builder, int sequence, string title,
            List<List<DanhSachSanPhamBanChay>> pagedProducts, int currentPage)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "table-title");
            builder.AddContent(2, title);
            builder.CloseElement();
            builder.OpenElement(3, "table");
            builder.AddAttribute(4, "class", "product-table");
            builder.AddMarkupContent(5, "<thead><tr><th>Ảnh</th><th>Tên sản phẩm</th><th>Số lượng</th><th>Giá tiền</th><th>Thể loại</th></tr></thead>");
            builder.OpenElement(6, "tbody");
            if (pagedProducts != null && currentPage < pagedProducts.Count)
            {
                foreach (var product in pagedProducts[currentPage])
                {
                    builder.OpenElement(7, "tr");
                    builder.OpenElement(8, "td");
                    builder.OpenElement(9, "img");
                    builder.AddAttribute(10, "src", product.Anh);
                    builder.AddAttribute(11, "alt", product.TenSanPham);
                    builder.AddAttribute(12, "style", "width: 50px; height: 50px; object-fit: cover;");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(13, "td");
                    builder.AddContent(14, product.TenSanPham);
                    builder.CloseElement();
                    builder.OpenElement(15, "td");
                    builder.AddContent(16, product.SoLuong);
                    builder.CloseElement();
                    builder.OpenElement(17, "td");
                    builder.AddContent(18, product.GiaTien.ToString("N0"));
                    builder.AddContent(19, " ₫");
                    builder.CloseElement();
                    builder.OpenElement(20, "td");
                    builder.AddContent(21, product.TheLoai);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders the page-size select and the page buttons. Previous is disabled on page 0 and
        /// Next on the last page. With zero pages, Next stays enabled, but the setPage(1) it sends
        /// is ignored by SetPage1 and SetPage2 because it is out of range.
        /// </summary>
        private void RenderPagination(RenderTreeBuilder builder, int sequence, List<int> pageSizes, int pageSize,
            Action<int> setPageSize, int currentPage, int totalPages, Action<int> setPage)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "table-pagination");
            builder.OpenElement(2, "span");
            builder.AddContent(3, "Xem ");
            builder.OpenElement(4, "select");
            // The page size is written and read back through BindConverter and CreateBinder, the
            // same pattern as @bind on an int, so the chosen option reaches setPageSize as an int.
            builder.AddAttribute(5, "value", BindConverter.FormatValue(pageSize));
            builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, setPageSize, pageSize));
            builder.SetUpdatesAttributeName("value");
            foreach (var size in pageSizes)
            {
                builder.OpenElement(7, "option");
                builder.AddAttribute(8, "value", size);
                builder.AddContent(9, size);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddContent(10, " sản phẩm");
            builder.CloseElement();
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "pagination-btns");
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => setPage(currentPage - 1)));
            // A boolean attribute value is emitted only when true, so the button is enabled
            // whenever currentPage is not 0.
            builder.AddAttribute(15, "disabled", currentPage == 0);
            builder.AddContent(16, "<");
            builder.CloseElement();
            for (int page = 0; page < totalPages; page++)
            {
                // A for loop shares one variable across all passes, so the copy is needed. Without
                // it, every page button's lambda would read the final value, totalPages.
                int pageNum = page;
                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => setPage(pageNum)));
                builder.AddAttribute(19, "class", page == currentPage ? "active" : "");
                // Indexes are zero-based internally but shown from 1.
                builder.AddContent(20, page + 1);
                builder.CloseElement();
            }
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => setPage(currentPage + 1)));
            builder.AddAttribute(23, "disabled", currentPage == totalPages - 1);
            builder.AddContent(24, ">");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one summary card. The percent span gets "up", "down" or no extra class from the
        /// sign of the percent string.
        /// </summary>
        private void RenderSummaryCard(RenderTreeBuilder builder, int sequence, string icon, string title, string value, string percent)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "stats-card");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "stats-icon");
            builder.AddContent(4, icon);
            builder.CloseElement();
            builder.AddContent(5, " " + title + " ");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "stats-value");
            builder.AddContent(8, value);
            builder.CloseElement();
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "stats-percent " + GetPercentageCssClass(percent));
            builder.AddContent(11, percent);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The order matters. All three sources are loaded first, because every later calculation
        /// reads them. Today's status percentages are computed before Data is rebuilt, because the
        /// new segments read the Percent* properties. Any failure is logged and rethrown.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                hoaDons = await apiService.GetAsync<List<HoaDon>>("HoaDon");
                hoaDonChiTiets = await apiService.GetAsync<List<HoaDonChiTiet>>("HoaDonChiTiet");
                chitietmonAns = await ChiTietMonAnService.GetAll();
                // The pie chart covers today only, since the start and end are the same date.
                CalculateOrderStatusPercentages(DateTime.Now.Date, DateTime.Now.Date);
                Data = new()
                {
                  new ChartSegment { Label = "Đã huỷ", Color = "#e74c3c", Value = PercentDaHuy },
    new ChartSegment { Label = "Chờ xác nhận", Color = "#f1c40f", Value = PercentChoXacNhan },
    new ChartSegment { Label = "Chờ giao hàng", Color = "#8e44ad", Value = PercentChoGiaoHang },
    new ChartSegment { Label = "Đang vận chuyển", Color = "#3498db", Value = PercentDangVanChuyen },
    new ChartSegment { Label = "Đã giao hàng", Color = "#1abc9c", Value = PercentDaGiaoHang },
    new ChartSegment { Label = "Đã thanh toán", Color = "#2ecc71", Value = PercentDaThanhToan },
    new ChartSegment { Label = "Chờ thanh toán", Color = "#95a5a6", Value = PercentChoThanhToan },
    new ChartSegment { Label = "Hoàn thành", Color = "#27ae60", Value = PercentHoanThanh },
    new ChartSegment { Label = "Trả hàng", Color = "#16a085", Value = PercentTraHang }
                };
                Console.WriteLine($"Loaded {hoaDons?.Count} HoaDon records.");
                Console.WriteLine($"Loaded {hoaDonChiTiets?.Count} HoaDonChiTiet records.");
                Console.WriteLine($"Loaded {chitietmonAns.Count} ChiTietMonAn records.");
                // Builds one row per MonAnId. The image, category and name come from the first
                // detail of the group, with fallbacks when missing. For example, details with
                // quantities 3 and 4 and prices 50000 and 45000 give SoLuong 7 and GiaTien 45000.
                monans2 = chitietmonAns
           .GroupBy(x => x.MonAnId)
           .Select(group =>
           {
               var sample = group.First(); // Lấy một ChiTietMonAnDTO bất kỳ
               return new DanhSachSanPhamBanChay
               {
                   Anh = sample.Anhs?.FirstOrDefault()?.DuongDan ?? "",
                   TheLoai = sample.TheLoai ?? "Không rõ",
                   TenSanPham = sample.Ten ?? "Chưa rõ tên",
                   SoLuong = group.Sum(x => x.Soluong), // Tổng số lượng 
                   GiaTien = group.Min(x => x.Gia) // Giá thấp nhất                       
               };
           }).ToList();

                DateTime today = DateTime.Now.Date;
                CalculateStatsForPeriod(today, today, out TongSoTienHomNay, out SoLuongSanPhamHomNay, out DonThanhCongHomNay, out DonHangHuyHomNay, out DonTraHomNay);

                // Weeks run Monday to Sunday. GetStartOfWeek returns the Monday at midnight, and
                // the end is six days later.
                var startOfWeek = GetStartOfWeek(DateTime.Now);
                var endOfWeek = startOfWeek.AddDays(6);
                CalculateStatsForPeriod(startOfWeek, endOfWeek, out TongSoTienTuanNay, out SoLuongSanPhamTuanNay, out DonThanhCongTuanNay, out DonHangHuyTuanNay, out DonTraTuanNay);

                // The last day of the month is the first day of the next month minus one day. For
                // February 2024, that gives February 29.
                var startOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).Date;
                var endOfMonth = startOfMonth.AddMonths(1).AddDays(-1).Date;
                CalculateStatsForPeriod(startOfMonth, endOfMonth, out TongSoTienThangNay, out SoLuongSanPhamThangNay, out DonThanhCongThangNay, out DonHangHuyThangNay, out DonTraThangNay);

                var startOfYear = new DateTime(DateTime.Now.Year, 1, 1).Date;
                var endOfYear = new DateTime(DateTime.Now.Year, 12, 31).Date;
                CalculateStatsForPeriod(startOfYear, endOfYear, out TongSoTienNamNay, out SoLuongSanPhamNamNay, out DonThanhCongNamNay, out DonHangHuyNamNay, out DonTraNamNay);



                // Each period is compared with the one just before it. Only the money, product and
                // successful-order figures feed percentages; the cancelled and returned outputs of
                // the previous periods are not used.
                DateTime previousDay = DateTime.Now.Date.AddDays(-1);
                CalculateStatsForPeriod(previousDay, previousDay, out var tongSoTienNgayTruoc, out var spNgayTruoc, out var donNgayTruoc, out var huyNgayTruoc, out var traNgayTruoc);

                PercentDoanhThuHomNay = CalculatePercentageChange(TongSoTienHomNay, tongSoTienNgayTruoc);
                PercentDonHangHomNay = CalculatePercentageChange(DonThanhCongHomNay, donNgayTruoc);
                PercentSanPhamHomNay = CalculatePercentageChange(SoLuongSanPhamHomNay, spNgayTruoc);
                // Taking the Monday of the date seven days back gives exactly the week before
                // startOfWeek, even when today is a Monday.
                DateTime previousStartOfWeek = GetStartOfWeek(DateTime.Now.AddDays(-7));
                DateTime previousEndOfWeek = previousStartOfWeek.AddDays(6);
                CalculateStatsForPeriod(previousStartOfWeek, previousEndOfWeek, out var tongSoTienTuanTruoc, out var spTuanTruoc, out var donTuanTruoc, out var huyTuanTruoc, out var traTuanTruoc);

                PercentDoanhThuTuanNay = CalculatePercentageChange(TongSoTienTuanNay, tongSoTienTuanTruoc);
                PercentDonHangTuanNay = CalculatePercentageChange(DonThanhCongTuanNay, donTuanTruoc);
                PercentSanPhamTuanNay = CalculatePercentageChange(SoLuongSanPhamTuanNay, spTuanTruoc);

                // Stepping back from the first of this month always lands on the first of the
                // previous month. For example, March 1 gives February 1 to February 28 or 29.
                DateTime previousStartOfMonth = startOfMonth.AddMonths(-1);
                DateTime previousEndOfMonth = previousStartOfMonth.AddMonths(1).AddDays(-1);
                CalculateStatsForPeriod(previousStartOfMonth, previousEndOfMonth, out var tongSoTienThangTruoc, out var spThangTruoc, out var donThangTruoc, out var huyThangTruoc, out var traThangTruoc);

                PercentDoanhThuThangNay = CalculatePercentageChange(TongSoTienThangNay, tongSoTienThangTruoc);
                PercentDonHangThangNay = CalculatePercentageChange(DonThanhCongThangNay, donThangTruoc);
                PercentSanPhamThangNay = CalculatePercentageChange(SoLuongSanPhamThangNay, spThangTruoc);

                DateTime previousStartOfYear = startOfYear.AddYears(-1);
                DateTime previousEndOfYear = endOfYear.AddYears(-1);
                CalculateStatsForPeriod(previousStartOfYear, previousEndOfYear, out var tongSoTienNamTruoc, out var spNamTruoc, out var donNamTruoc, out var huyNamTruoc, out var traNamTruoc);

                PercentDoanhThuNamNay = CalculatePercentageChange(TongSoTienNamNay, tongSoTienNamTruoc);
                PercentDonHangNamNay = CalculatePercentageChange(DonThanhCongNamNay, donNamTruoc);
                PercentSanPhamNamNay = CalculatePercentageChange(SoLuongSanPhamNamNay, spNamTruoc);
                // FilterData builds the best-seller list for the initial "NGÀY" filter.
                // UpdatePaging2 must run here because monans2 is built only in this method.
                await FilterData();
                UpdatePaging1();
                UpdatePaging2();
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred during component initialization: " + ex.Message);
                throw;
            }
        }
        /// <summary>
        /// The range is inclusive on both ends and compares NgayTao.Date against the bounds, so
        /// callers pass midnight dates. A start with a time part would exclude invoices from its
        /// own day. TrangThai on an invoice is a collection of status strings, and the checks ask
        /// whether any entry matches, ignoring case.
        /// </summary>
        private void CalculateStatsForPeriod(DateTime startDate, DateTime endDate,
            out decimal totalMoney, out int totalProducts, out int successfulOrders, out int cancelledOrders, out int returnedOrders)
        {
            // Revenue counts each invoice once, with no join to its lines. An invoice qualifies if
            // it was ever delivered, paid or completed and its last status is not "trả hàng". Its
            // TongTienSauKhiGiam is summed through decimal?, so null amounts, if any, are skipped.
            totalMoney = (hoaDons ?? new List<HoaDon>())
                .Where(hd => hd.NgayTao.Date >= startDate &&
                             hd.NgayTao.Date <= endDate &&
                             hd.TrangThai != null && hd.TrangThai.Any(t => t.Equals("đã giao", StringComparison.OrdinalIgnoreCase) ||
                                                                             t.Equals("đã thanh toán", StringComparison.OrdinalIgnoreCase) ||
                                                                             t.Equals("hoàn thành", StringComparison.OrdinalIgnoreCase)) && (hd.TrangThai.LastOrDefault()?.Equals("trả hàng", StringComparison.OrdinalIgnoreCase) == false))
                .Sum(hd => (decimal?)hd.TongTienSauKhiGiam) ?? 0;

            // Products are counted per invoice line. The query sums Soluong over lines whose own
            // TrangThai is true on invoices with a "hoàn thành" status. For example, a completed
            // invoice with lines of 2 (true) and 1 (false) adds 2.
            totalProducts = (from hoaDon in (hoaDons ?? new List<HoaDon>())
                             join hoaDonChiTiet in hoaDonChiTiets on hoaDon.Id equals hoaDonChiTiet.HoaDonId
                             select new
                             {
                                 hoaDon.NgayTao,
                                 Soluong = hoaDonChiTiet.Soluong,
                                 hoaDon.TrangThai,
                                 TTHoaDonct = hoaDonChiTiet.TrangThai
                             }).Where(x => x.NgayTao.Date >= startDate &&
                                           x.NgayTao.Date <= endDate &&
                                           x.TrangThai.Any(t => t.Equals("hoàn thành", StringComparison.OrdinalIgnoreCase)) && x.TTHoaDonct)
           .Sum(x => (int?)x.Soluong) ?? 0;

            // Unlike the revenue query, this count and the next do not guard TrangThai against
            // null.
            successfulOrders = (hoaDons ?? new List<HoaDon>())
             .Count(hd => hd.NgayTao.Date >= startDate &&
                          hd.NgayTao.Date <= endDate && hd.TrangThai.Any(t => t.Equals("hoàn thành", StringComparison.OrdinalIgnoreCase)));

            cancelledOrders = (hoaDons ?? new List<HoaDon>())
                .Count(hd => hd.NgayTao.Date >= startDate &&
                             hd.NgayTao.Date <= endDate && hd.TrangThai.Any(t => t.Equals("đã hủy", StringComparison.OrdinalIgnoreCase)));

            // This counts invoice lines, not invoices. A completed invoice with two lines marked
            // false adds 2.
            returnedOrders = (from hoaDon in hoaDons ?? new List<HoaDon>()
                              join hoaDonChiTiet in hoaDonChiTiets on hoaDon.Id equals hoaDonChiTiet.HoaDonId
                              select new
                              {
                                  hoaDon.NgayTao,
                                  hoaDon.TrangThai,
                                  TTHoaDonct = hoaDonChiTiet.TrangThai
                              }).Where(x => x.NgayTao.Date >= startDate &&
                                            x.NgayTao.Date <= endDate &&
                                           x.TrangThai.Any(t => t.Equals("hoàn thành", StringComparison.OrdinalIgnoreCase)) && !x.TTHoaDonct) // Giả định trạng thái "Trả hàng"
                                    .Count();
        }
        /// <summary>
        /// Chooses an inclusive date range from activeFilter. It then joins completed invoices to
        /// their true lines and to one detail per dish, using DistinctBy so that a dish with
        /// several details does not multiply its lines. The rows are grouped by dish name, so
        /// dishes sharing a name merge into one row.
        /// </summary>
        private async Task FilterData()
        {
            DateTime startDateFilter;
            DateTime endDateFilter;

            switch (activeFilter)
            {
                case "NGÀY":
                    startDateFilter = DateTime.Now.Date;
                    endDateFilter = DateTime.Now.Date;
                    break;
                case "TUẦN":
                    startDateFilter = GetStartOfWeek(DateTime.Now);
                    endDateFilter = startDateFilter.AddDays(6);
                    break;
                case "THÁNG":
                    startDateFilter = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).Date;
                    endDateFilter = startDateFilter.AddMonths(1).AddDays(-1).Date;
                    break;
                case "NĂM":
                    startDateFilter = new DateTime(DateTime.Now.Year, 1, 1).Date;
                    endDateFilter = new DateTime(DateTime.Now.Year, 12, 31).Date;
                    break;
                case "TÙY CHỈNH":
                    startDateFilter = StartDate.Date;
                    // A custom range with StartDate after EndDate matches nothing and yields an
                    // empty list.
                    endDateFilter = EndDate.Date;
                    break;
                default: // Tổng quát (mặc định là ngày)
                    startDateFilter = DateTime.Now.Date;
                    endDateFilter = DateTime.Now.Date;
                    break;
            }

            // GiaTien here is the sum of ThanhTien over the matched lines, not a unit price. For
            // example, lines for one dish with quantity 2 / 100000 and quantity 1 / 50000 give
            // SoLuong 3 and GiaTien 150000. Rows are ordered by quantity, highest first.
            sanPhamBanChays = (from hoaDon in hoaDons ?? new List<HoaDon>()
                               join hoaDonChiTiet in hoaDonChiTiets on hoaDon.Id equals hoaDonChiTiet.HoaDonId
                               join chitietmonAn in chitietmonAns.DistinctBy(x => x.MonAnId) on hoaDonChiTiet.MonAnId equals chitietmonAn.MonAnId
                               select new { hoaDon, hoaDonChiTiet, chitietmonAn })
                      .Where(e => e.hoaDon.NgayTao.Date >= startDateFilter
                               && e.hoaDon.NgayTao.Date <= endDateFilter
                               && e.hoaDon.TrangThai.Any(t => t.Equals("hoàn thành", StringComparison.OrdinalIgnoreCase))
                               && e.hoaDonChiTiet.TrangThai)
                      .Select(e => new
                      {
                          TenMonAn = e.chitietmonAn.Ten,
                          DuongDanAnh = e.chitietmonAn.Anhs.FirstOrDefault()?.DuongDan ?? "",
                          Gia = e.hoaDonChiTiet.ThanhTien,
                          TheLoai = e.chitietmonAn.TheLoai,
                          SoLuong = e.hoaDonChiTiet.Soluong,
                      })
                      .GroupBy(x => x.TenMonAn)
                      .Select(g => new DanhSachSanPhamBanChay
                      {
                          TenSanPham = g.Key,
                          Anh = g.First().DuongDanAnh,
                          GiaTien = g.Sum(x => x.Gia),
                          TheLoai = string.Join(", ", g.Select(x => x.TheLoai).Distinct()),
                          SoLuong = g.Sum(x => x.SoLuong)

                      })
                      .OrderByDescending(x => x.SoLuong)
                       .ToList();
            // Re-slices the pages so that the table reflects the new list. CurrentPage1 is clamped
            // if the list shrank.
            UpdatePaging1();


        }

        /// <summary>
        /// Clicking "TÙY CHỈNH" rebuilds the list at once with the current StartDate and EndDate,
        /// before any date is edited.
        /// </summary>
        private async Task SetActiveFilter(string filter)
        {
            activeFilter = filter;
            await FilterData();
            Console.WriteLine(activeFilter);
            StateHasChanged();
        }

        /// <summary>
        /// This runs only from the "Áp dụng" button, after the date inputs have updated StartDate
        /// and EndDate.
        /// </summary>
        private async Task ApplyCustomFilter()
        {
            await FilterData();
            StateHasChanged();
        }

        /// <summary>
        /// DayOfWeek runs from Sunday = 0 to Saturday = 6, so diff is the number of days back to
        /// Monday. Sunday gives (7 − 1) % 7 = 6, Wednesday gives (7 + 2) % 7 = 2, and Monday gives
        /// 0. The result is a date at midnight.
        /// </summary>
        private DateTime GetStartOfWeek(DateTime date)
        {
            int diff = (7 + (date.DayOfWeek - DayOfWeek.Monday)) % 7;
            return date.AddDays(-1 * diff).Date;
        }

        /// <summary>
        /// With no previous value, any positive current value reads "+100%", and zero or less reads
        /// "0%". Otherwise the three-section format puts an explicit sign on the change and trims
        /// it to two decimals. For example, 150 against 100 gives "+50%", 120 against 150 gives
        /// "-20%", and a change of 0.5 gives "+.5%" because "#" prints no leading zero.
        /// </summary>
        private string CalculatePercentageChange(decimal currentValue, decimal previousValue)
        {
            if (previousValue == 0)
            {
                return currentValue > 0 ? "+100%" : "0%";
            }
            decimal change = ((currentValue - previousValue) / previousValue) * 100;
            return $"{change:+#.##;-#.##;0}%";
        }
        /// <summary>
        /// Widening to decimal means integer counts give fractional percentages. For example, 2
        /// against 3 gives "-33.33%".
        /// </summary>
        private string CalculatePercentageChange(int currentValue, int previousValue)
        {
            return CalculatePercentageChange((decimal)currentValue, (decimal)previousValue);
        }

        /// <summary>
        /// Only the leading character is checked, so "0%" gets no extra class.
        /// </summary>
        private string GetPercentageCssClass(string percentage)
        {
            if (percentage.StartsWith("+"))
                return "up";
            if (percentage.StartsWith("-"))
                return "down";
            return "";
        }
        /// <summary>
        /// These properties are set by CalculateOrderStatusPercentages and copied into the chart
        /// segments in OnInitializedAsync.
        /// </summary>
        private int PercentDaHuy { get; set; }
        private int PercentChoXacNhan { get; set; }
        private int PercentChoGiaoHang { get; set; }
        private int PercentDangVanChuyen { get; set; }
        private int PercentDaGiaoHang { get; set; }
        private int PercentDaThanhToan { get; set; }
        private int PercentChoThanhToan { get; set; }
        private int PercentHoanThanh { get; set; }
        private int PercentTraHang { get; set; }

        /// <summary>
        /// Each segment's angle is its share of the summed values times 360. With the initial data
        /// (35, 20, 10, 5; total 70), the first segment spans 0 to 180deg and the second 180 to
        /// about 283deg. Rounding with F0 affects only the text; the next start carries the
        /// unrounded end. A zero total gives plain grey.
        /// </summary>
        private string BuildPieGradient()
        {
            int total = Data.Sum(x => x.Value);
            if (total == 0) return "#ccc";
            var stops = new List<string>();
            double start = 0;
            foreach (var segment in Data)
            {
                double share = (double)segment.Value / total;
                double end = start + share * 360;
                stops.Add($"{segment.Color} {start:F0}deg {end:F0}deg");
                start = end;
            }
            return "conic-gradient(" + string.Join(", ", stops) + ")";
        }
        /// <summary>
        /// An invoice counts toward every status that appears anywhere in its history, so the
        /// percentages can add up to more than 100. Integer division truncates, so 1 of 3 orders
        /// gives 33.
        /// </summary>
        private void CalculateOrderStatusPercentages(DateTime startDate, DateTime endDate)
        {
            var filteredHoaDons = (hoaDons ?? new List<HoaDon>())
                                    .Where(hd => hd.NgayTao.Date >= startDate &&
                                                 hd.NgayTao.Date <= endDate)
                                    .ToList();

            int totalOrders = filteredHoaDons.Count;

            // With no orders in the range, all shares are zero. BuildPieGradient then sees a zero
            // total and draws grey.
            if (totalOrders == 0)
            {
                PercentDaHuy = 0;
                PercentChoXacNhan = 0;
                PercentChoGiaoHang = 0;
                PercentDangVanChuyen = 0;
                PercentDaGiaoHang = 0;
                PercentDaThanhToan = 0;
                PercentChoThanhToan = 0;
                PercentHoanThanh = 0;
                PercentTraHang = 0;
                return;
            }

            int daHuy = filteredHoaDons.Count(hd => hd.TrangThai.Any(t => t.Equals("đã hủy", StringComparison.OrdinalIgnoreCase)));
            int choXacNhan = filteredHoaDons.Count(hd => hd.TrangThai.Any(t => t.Equals("chờ xác nhận", StringComparison.OrdinalIgnoreCase)));
            int choGiaoHang = filteredHoaDons.Count(hd => hd.TrangThai.Any(t => t.Equals("chờ giao hàng", StringComparison.OrdinalIgnoreCase)));
            int dangVanChuyen = filteredHoaDons.Count(hd => hd.TrangThai.Any(t => t.Equals("đang vận chuyển", StringComparison.OrdinalIgnoreCase)));
            int daGiaoHang = filteredHoaDons.Count(hd => hd.TrangThai.Any(t => t.Equals("đã giao", StringComparison.OrdinalIgnoreCase)));
            int daThanhToan = filteredHoaDons.Count(hd => hd.TrangThai.Any(t => t.Equals("đã thanh toán", StringComparison.OrdinalIgnoreCase)));
            int choThanhToan = filteredHoaDons.Count(hd => hd.TrangThai.Any(t => t.Equals("chờ thanh toán", StringComparison.OrdinalIgnoreCase)));
            int hoanThanh = filteredHoaDons.Count(hd => hd.TrangThai.Any(t => t.Equals("hoàn thành", StringComparison.OrdinalIgnoreCase)));

            // An invoice counts here when it has a "đã thanh toán" status and at least one line
            // whose TrangThai is false.
            int traHang = filteredHoaDons.Count(hd => hd.TrangThai.Any(t => t.Equals("đã thanh toán", StringComparison.OrdinalIgnoreCase)) && hoaDonChiTiets.Any(hdct => hdct.HoaDonId == hd.Id && !hdct.TrangThai));

            PercentDaHuy = daHuy * 100 / totalOrders;
            PercentChoXacNhan = choXacNhan * 100 / totalOrders;
            PercentChoGiaoHang = choGiaoHang * 100 / totalOrders;
            PercentDangVanChuyen = dangVanChuyen * 100 / totalOrders;
            PercentDaGiaoHang = daGiaoHang * 100 / totalOrders;
            PercentDaThanhToan = daThanhToan * 100 / totalOrders;
            PercentChoThanhToan = choThanhToan * 100 / totalOrders;
            PercentHoanThanh = hoanThanh * 100 / totalOrders;
            PercentTraHang = traHang * 100 / totalOrders;
        }
        /// <summary>
        /// The page count is the ceiling of rows divided by page size, so 12 rows at 5 per page
        /// give pages of 5, 5 and 2. Zero rows give zero pages and page index 0.
        /// </summary>
        private void UpdatePaging1()
        {
            TotalPages1 = (int)Math.Ceiling(sanPhamBanChays.Count / (double)PageSize1);
            PagedProducts1 = new List<List<DanhSachSanPhamBanChay>>();
            for (int i = 0; i < TotalPages1; i++)
            {
                PagedProducts1.Add(sanPhamBanChays.Skip(i * PageSize1).Take(PageSize1).ToList());
            }
            // Clamping keeps CurrentPage1 a valid index after the list shrinks, for example when a
            // narrower filter returns fewer rows.
            if (CurrentPage1 >= TotalPages1 && TotalPages1 > 0)
            {
                CurrentPage1 = TotalPages1 - 1;
            }
            else if (TotalPages1 == 0)
            {
                CurrentPage1 = 0;
            }
        }

        /// <summary>
        /// Out-of-range requests are ignored. This is what makes Previous on the first page and
        /// Next past the last page do nothing.
        /// </summary>
        private void SetPage1(int page)
        {
            if (page >= 0 && page < TotalPages1)
            {
                CurrentPage1 = page;
            }
        }
        /// <summary>
        /// Mirrors UpdatePaging1 for monans2, PageSize2 and CurrentPage2.
        /// </summary>
        private void UpdatePaging2()
        {
            TotalPages2 = (int)Math.Ceiling(monans2.Count / (double)PageSize2);
            PagedProducts2 = new List<List<DanhSachSanPhamBanChay>>();
            for (int i = 0; i < TotalPages2; i++)
            {
                PagedProducts2.Add(monans2.Skip(i * PageSize2).Take(PageSize2).ToList());
            }
            if (CurrentPage2 >= TotalPages2 && TotalPages2 > 0)
            {
                CurrentPage2 = TotalPages2 - 1;
            }
            else if (TotalPages2 == 0)
            {
                CurrentPage2 = 0;
            }
        }

        /// <summary>
        /// Ignores page indexes outside 0 to TotalPages2 − 1, just as SetPage1 does.
        /// </summary>
        private void SetPage2(int page)
        {
            if (page >= 0 && page < TotalPages2)
            {
                CurrentPage2 = page;
            }
        }
    }
}
