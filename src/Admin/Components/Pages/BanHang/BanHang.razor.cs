/*
 * Renders a point-of-sale page at /banhang that keeps up to five draft orders in memory as tabs.
 * Each order has its own product lines, customer, delivery details, voucher and amount paid. The
 * render tree reads everything through CurrentOrder, which CurrentOrderIndex selects, so every
 * handler edits whichever tab is active. The discount figures and the address dropdown lists live
 * on the component rather than on each order, so LoadOrderVoucher must rerun whenever the active
 * tab changes. OnInitializedAsync loads the province tree and the voucher list. ConfirmOrder
 * validates the active order, may create a customer, posts the invoice and one detail row per
 * product through the API service, and then drops the tab.
 */
using API.HeThong;
using API.HeThong.IHeThong;
using API.Models;
using API.Models.DTO;
using API.Models.ViewModels.BanHang;
using AutoMapper;
using Admin.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Admin.Components.Pages.BanHang
{
    /// <summary>
    /// The Route attribute makes this class reachable at /banhang; its markup is produced by hand
    /// in BuildRenderTree rather than from a template.
    /// </summary>
    [Route("/banhang")]
    public class BanHang : ComponentBase
    {
        /// <summary>
        /// Property injection fills these before initialization: _mapper converts between DTO and
        /// model types for API calls, apiService talks to the backend, JS opens SweetAlert2 dialogs
        /// through Swal.fire, and xuLyDiaChi parses the address file.
        /// </summary>
        [Inject] private IMapper _mapper { get; set; }
        [Inject] private IApiService apiService { get; set; }
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private IXuLyDiaChi xuLyDiaChi { get; set; }

        /// <summary>
        /// Draft orders, one per tab, capped at five by CreateOrder; they exist only in this
        /// component instance.
        /// </summary>
        private List<Order> Orders = new List<Order>();

        /// <summary>
        /// Address tree for the cascading inputs. TinhThanh is the full province list, loaded once.
        /// HuyenXa and XaPhuong hold the Con children of the currently picked province and
        /// district, and all tabs share them rather than each order keeping its own.
        /// </summary>
        private List<DiaChiNhap> TinhThanh = new List<DiaChiNhap>();
        private List<DiaChiNhap> HuyenXa = new List<DiaChiNhap>();
        private List<DiaChiNhap> XaPhuong = new List<DiaChiNhap>();

        private List<GiamGiaDTO> vouchers = new List<GiamGiaDTO>();

        private List<DiaChi> diaChiKhachHangs = new List<DiaChi>();

        /// <summary>
        /// Each holds the last value handled by its address change handler; every handler ends by
        /// setting its field to the new input text.
        /// </summary>
        private string Tinh = "";
        private string Huyen = "";
        private string Phuong = "";

        /// <summary>
        /// Position of the active tab in Orders; it drops to -1 after the last order is removed,
        /// and CurrentOrder is then null until CreateOrder sets it again.
        /// </summary>
        private int CurrentOrderIndex = 0;

        /// <summary>
        /// IsRemovingOrder stops overlapping confirmed removals and IsConfirmingOrder stops a
        /// second ConfirmOrder while one is awaiting the API. The three visibility flags go to the
        /// modal child components and are reset by their OnClose callbacks.
        /// </summary>
        private bool IsRemovingOrder;
        private bool IsConfirmingOrder;
        private bool IsProductModalVisible;
        private bool IsCustomerModalVisible;
        private bool IsAddressModalVisible;

        /// <summary>
        /// Yields the empty class only when an active order has zero products; with no active order
        /// the comparison of null with 0 is false, so the result is an empty string.
        /// </summary>
        private string OrderListClass => CurrentOrder?.Products?.Count == 0 ? "empty" : "";

        /// <summary>
        /// Null when there are no orders or the index is out of range, and the render checks this
        /// before drawing any order section. A negative index only occurs when Orders is empty,
        /// which the Count &gt; 0 test already rejects.
        /// </summary>
        private Order? CurrentOrder =>
            Orders != null && Orders.Count > 0 && CurrentOrderIndex < Orders.Count
            ? Orders[CurrentOrderIndex]
            : null;

        /// <summary>
        /// Finds the loaded voucher whose Id equals the active order's GiamGiaId. It is null when
        /// no order is active, no voucher is chosen, or the id is not in the list.
        /// </summary>
        private GiamGiaDTO? CurrentVoucher => vouchers.FirstOrDefault(v => v.Id == CurrentOrder?.ThongTinHoaDon.GiamGiaId);

        /// <summary>
        /// Discount inputs for the active order only. LoadOrderVoucher recomputes them on tab
        /// changes and OnVoucherChange sets them when the voucher text changes.
        /// </summary>
        private float DiscountPercent { get; set; } = 0;
        private float DiscountMoney { get; set; } = 0;

        /// <summary>
        /// Amount the customer hands over, stored on the order so each tab keeps its own figure; it
        /// reads 0 with no active order, and the setter writes through CurrentOrder, so it needs an
        /// active order.
        /// </summary>
        private float CustomerPay
        {
            get => CurrentOrder?.CustomerPay ?? 0;
            set
            {
                CurrentOrder.CustomerPay = value;
            }
        }

        /// <summary>
        /// Sum of quantity times discounted unit price. Example: 2 × 30,000 plus 1 × 50,000 gives
        /// 110,000. Returns 0 when no order is active.
        /// </summary>
        private float Subtotal => CurrentOrder?.Products?.Sum(p => p.SoLuongDat * p.GiaGiam) ?? 0;

        /// <summary>
        /// Flat 20,000 for a delivery order, otherwise 0. It reads CurrentOrder.ThongTinHoaDon
        /// directly, and its callers use it only while an order is active.
        /// </summary>
        private float ShippingFee
        {
            get
            {
                if (!CurrentOrder.ThongTinHoaDon.IsDelivery) return 0f;
                return 20_000f;
            }
        }

        /// <summary>
        /// The percentage applies to Subtotal only, and the fixed amount is then added. Example:
        /// Subtotal 110,000 with 10 percent and 5,000 gives 11,000 + 5,000 = 16,000.
        /// </summary>
        private float DiscountAmount => Subtotal * DiscountPercent / 100 + DiscountMoney;

        /// <summary>
        /// Shipping is added before the discount is taken off, and the percentage never applies to
        /// the fee. Continuing the example with delivery on: 110,000 + 20,000 − 16,000 = 114,000.
        /// </summary>
        private float TotalAmount => Subtotal + ShippingFee - DiscountAmount; 
        /// <summary>
        /// Positive while the customer still owes money. With a total of 114,000 and 100,000 paid
        /// it is 14,000; a payment of 120,000 gives −6,000.
        /// </summary>
        private float DeficitAmount => TotalAmount - CustomerPay;

        /// <summary>
        /// Each sequence number is fixed to its place in the source so Blazor's diff can match
        /// nodes between renders, and loop bodies reuse the same numbers on every iteration. Every
        /// section after the tab bar is guarded by CurrentOrder != null, so no order-specific
        /// markup appears when Orders is empty.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link href=\"css/BanHang.css\" rel=\"stylesheet\">\r\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "sell-container");

            // Thanh tab các đơn hàng
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "order-tabs");
            // Pairs each order with its position. Every iteration gets its own anonymous object,
            // so each onclick lambda captures the right index.
            foreach (var order in Orders.Select((value, index) => new { value, index }))
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "order-tab " + (order.index == CurrentOrderIndex ? "active" : ""));
                // The close span sits inside this tab element, so a click on it also bubbles to
                // this handler, and that tab becomes active while its removal dialog is open.
                builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchOrder(order.index)));
                builder.AddMarkupContent(8, "\r\n                Đơn hàng ");
                builder.AddContent(9, order.index + 1);
                // The badge shows total units, not the number of lines: quantities 2 and 1 show 3.
                // It is hidden for an order with no products.
                if (order.value.Products.Count > 0)
                {
                    builder.OpenElement(10, "span");
                    builder.AddAttribute(11, "class", "order-qty-badge");
                    builder.AddContent(12, order.value.Products.Sum(p => p.SoLuongDat));
                    builder.CloseElement();
                }
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "close");
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveOrderSafe(order.index)));
                builder.AddMarkupContent(16, "×");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "class", "create-order-btn");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateOrder));
            builder.AddMarkupContent(20, "+ Tạo đơn hàng");
            builder.CloseElement();
            builder.CloseElement();

            // Shown only when no tabs exist, for example after the last order is removed or
            // confirmed.
            if (Orders.Count == 0)
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "empty-order-notice");
                builder.AddMarkupContent(23, "\r\n            Bạn chưa có đơn hàng nào.\r\n            ");
                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "class", "create-order-btn");
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateOrder));
                builder.AddMarkupContent(27, "+ Tạo đơn hàng đầu tiên");
                builder.CloseElement();
                builder.CloseElement();
            }

            // Các nút thao tác sản phẩm
            if (CurrentOrder != null)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "order-actions");
                builder.AddMarkupContent(30, "<div class=\"order-list-title\">Sản phẩm</div>\r\n            ");
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "order-actions-buttons");
                builder.OpenElement(33, "button");
                builder.AddAttribute(34, "class", "qr-btn");
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ScanQRCode));
                builder.AddMarkupContent(36, "📷 Quét QR sản phẩm");
                builder.CloseElement();
                builder.AddMarkupContent(37, "\r\n                ");
                builder.OpenElement(38, "button");
                builder.AddAttribute(39, "class", "add-btn");
                builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsProductModalVisible = true; }));
                builder.AddMarkupContent(41, "Thêm sản phẩm");
                builder.CloseElement();
                builder.AddMarkupContent(42, "\r\n                ");
                // The product picker is always in the tree and is driven by Visible. Picked items
                // come back through HandleAddProduct, and closing resets the flag so the next
                // render hides the picker.
                builder.OpenComponent<ProductSelect>(43);
                builder.AddComponentParameter(44, "Visible", IsProductModalVisible);
                builder.AddComponentParameter(45, "OnAddProduct", EventCallback.Factory.Create<ChiTietMonAnDTO>(this, HandleAddProduct));
                builder.AddComponentParameter(46, "OnClose", EventCallback.Factory.Create(this, () => { IsProductModalVisible = false; }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Danh sách sản phẩm trong đơn
            if (CurrentOrder != null)
            {
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "order-list " + OrderListClass);
                if (CurrentOrder?.Products.Count == 0)
                {
                    builder.AddMarkupContent(49, "<div>Chưa có sản phẩm nào trong đơn hàng</div>");
                }
                else
                {
                    // Each row's buttons capture the product object itself, so the quantity and
                    // removal handlers change that same instance inside CurrentOrder.Products.
                    foreach (var product in CurrentOrder.Products)
                    {
                        builder.OpenElement(50, "div");
                        builder.AddAttribute(51, "class", "order-item");
                        builder.AddMarkupContent(52, "<img src class=\"order-img\">\r\n                        ");
                        builder.OpenElement(53, "div");
                        builder.AddAttribute(54, "class", "item-info");
                        builder.OpenElement(55, "div");
                        builder.AddAttribute(56, "class", "order-name");
                        builder.AddContent(57, product.Ten);
                        builder.CloseElement();
                        builder.AddMarkupContent(58, "\r\n                            ");
                        builder.OpenElement(59, "div");
                        builder.AddAttribute(60, "class", "order-price");
                        builder.OpenElement(61, "span");
                        builder.AddAttribute(62, "class", "old-price");
                        // Unit prices are cast to int before formatting, which drops any fraction.
                        // Gia is shown as the old price next to GiaGiam, and Subtotal uses
                        // GiaGiam.
                        builder.AddContent(63, FormatMoney((int)product.Gia));
                        builder.CloseElement();
                        builder.AddMarkupContent(64, "\r\n                                ");
                        builder.OpenElement(65, "span");
                        builder.AddAttribute(66, "class", "new-price");
                        builder.AddContent(67, FormatMoney((int)product.GiaGiam));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(68, "\r\n                            ");
                        builder.OpenElement(69, "div");
                        builder.AddAttribute(70, "class", "order-size");
                        builder.AddMarkupContent(71, "Thể loại: ");
                        builder.AddContent(72, product.TheLoai);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(73, "\r\n                        ");
                        builder.OpenElement(74, "div");
                        builder.AddAttribute(75, "class", "order-qty");
                        builder.OpenElement(76, "button");
                        builder.AddAttribute(77, "class", "decrease-btn");
                        builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DecreaseQuantity(product)));
                        builder.AddContent(79, "-");
                        builder.CloseElement();
                        builder.AddMarkupContent(80, "\r\n                            ");
                        builder.OpenElement(81, "input");
                        builder.AddAttribute(82, "class", "qty-input");
                        builder.AddAttribute(83, "type", "number");
                        // Read-only display; the quantity changes only through the minus and plus
                        // buttons.
                        builder.AddAttribute(84, "value", product.SoLuongDat);
                        builder.AddAttribute(85, "readonly");
                        builder.CloseElement();
                        builder.AddMarkupContent(86, "\r\n                            ");
                        builder.OpenElement(87, "button");
                        builder.AddAttribute(88, "class", "increase-btn");
                        builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => IncreaseQuantity(product)));
                        builder.AddContent(90, "+");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(91, "\r\n                        ");
                        builder.OpenElement(92, "div");
                        builder.AddAttribute(93, "class", "order-total");
                        // Computed from the int-cast unit price, while Subtotal uses GiaGiam
                        // without the cast.
                        builder.AddContent(94, FormatMoney(product.SoLuongDat * (int)product.GiaGiam));
                        builder.CloseElement();
                        builder.AddMarkupContent(95, "\r\n                        ");
                        builder.OpenElement(96, "button");
                        builder.AddAttribute(97, "class", "order-remove");
                        builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveProduct(product)));
                        builder.AddMarkupContent(99, "×");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }

            // Thông tin khách hàng
            if (CurrentOrder != null)
            {
                builder.OpenElement(100, "div");
                builder.AddAttribute(101, "class", "customer-header");
                builder.OpenElement(102, "span");
                builder.AddAttribute(103, "class", "customer-title");
                builder.AddMarkupContent(104, "\r\n                Khách hàng: ");
                builder.OpenElement(105, "span");
                builder.AddAttribute(106, "class", "customer-name");
                // Falls back to a fixed label when no customer is attached.
                builder.AddContent(107, CurrentOrder?.Customer?.HoTen ?? "Khách lẻ");
                builder.CloseElement();
                // Picking a saved address is offered only when a customer is chosen and the order
                // is for delivery; the AddressSelect result goes to HandleAddressSelected.
                if (CurrentOrder?.Customer != null && CurrentOrder.ThongTinHoaDon.IsDelivery)
                {
                    builder.OpenElement(108, "button");
                    builder.AddAttribute(109, "type", "button");
                    builder.AddAttribute(110, "class", "address-change-btn");
                    builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsAddressModalVisible = true; }));
                    builder.AddAttribute(112, "style", "margin-left:8px; background:#ff9800; color:#fff; border:none; border-radius:4px; padding:4px 8px; font-size:12px; cursor:pointer;");
                    builder.AddMarkupContent(113, "\r\n                        Chọn địa chỉ\r\n                    ");
                    builder.CloseElement();
                    builder.AddMarkupContent(114, "\r\n                    ");
                    builder.OpenComponent<AddressSelect>(115);
                    builder.AddComponentParameter(116, "Visible", IsAddressModalVisible);
                    builder.AddComponentParameter(117, "OnAddressSelected", EventCallback.Factory.Create<DiaChiDTO>(this, HandleAddressSelected));
                    builder.AddComponentParameter(118, "OnClose", EventCallback.Factory.Create(this, () => { IsAddressModalVisible = false; }));
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.AddMarkupContent(119, "\r\n            ");
                builder.OpenElement(120, "button");
                builder.AddAttribute(121, "class", "choose-customer-btn");
                builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsCustomerModalVisible = true; }));
                builder.AddMarkupContent(123, "+ CHỌN KHÁCH HÀNG");
                builder.CloseElement();
                builder.AddMarkupContent(124, "\r\n            ");
                // CustomerSelect returns a KhachHangDTO to HandleCustomerSelected, which also
                // copies the name and phone into the recipient fields.
                builder.OpenComponent<CustomerSelect>(125);
                builder.AddComponentParameter(126, "Visible", IsCustomerModalVisible);
                builder.AddComponentParameter(127, "OnCustomerSelected", EventCallback.Factory.Create<KhachHangDTO>(this, HandleCustomerSelected));
                builder.AddComponentParameter(128, "OnClose", EventCallback.Factory.Create(this, () => { IsCustomerModalVisible = false; }));
                builder.CloseComponent();
                // The reset button appears only once a customer is attached, and it calls Khachle.
                if (CurrentOrder?.Customer != null)
                {
                    builder.OpenElement(129, "button");
                    builder.AddAttribute(130, "class", "reset-customer-btn");
                    builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Khachle));
                    builder.AddAttribute(132, "style", " margin-left:8px; background:#e0e0e0; color:#333; border:none; border-radius:6px; padding:8px 16px; cursor:pointer; font-weight:500;height:40px;");
                    builder.AddMarkupContent(133, "\r\n                    Đổi về khách lẻ\r\n                ");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Thông tin giao hàng và thanh toán
            if (CurrentOrder != null)
            {
                builder.OpenElement(134, "div");
                builder.AddAttribute(135, "class", "order-footer");
                // Recipient and address inputs exist only while delivery is on. Turning the
                // checkbox off hides them but keeps the typed values on the order.
                if (CurrentOrder.ThongTinHoaDon.IsDelivery)
                {
                    builder.OpenElement(136, "div");
                    builder.AddAttribute(137, "class", "customer-info");

                    builder.OpenElement(138, "div");
                    builder.AddAttribute(139, "class", "customer-info-row");
                    builder.OpenElement(140, "div");
                    builder.AddMarkupContent(141, "<label>Tên người nhận</label>\r\n                            ");
                    builder.OpenElement(142, "input");
                    builder.AddAttribute(143, "type", "text");
                    builder.AddAttribute(144, "class", "receiver-name-input");
                    builder.AddAttribute(145, "value", BindConverter.FormatValue(CurrentOrder.ThongTinHoaDon.TenNguoiNhan));
                    // CreateBinder writes the typed text into the order on change.
                    // SetUpdatesAttributeName tells the renderer that value is the bound
                    // attribute, so the DOM stays in step with the order.
                    builder.AddAttribute(146, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => CurrentOrder.ThongTinHoaDon.TenNguoiNhan = value, CurrentOrder.ThongTinHoaDon.TenNguoiNhan));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(147, "\r\n                        ");
                    builder.OpenElement(148, "div");
                    builder.AddMarkupContent(149, "<label>Số điện thoại</label>\r\n                            ");
                    builder.OpenElement(150, "input");
                    builder.AddAttribute(151, "type", "text");
                    builder.AddAttribute(152, "class", "receiver-phone-input");
                    builder.AddAttribute(153, "value", BindConverter.FormatValue(CurrentOrder.ThongTinHoaDon.Sdt));
                    builder.AddAttribute(154, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => CurrentOrder.ThongTinHoaDon.Sdt = value, CurrentOrder.ThongTinHoaDon.Sdt));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(155, "\r\n                    ");
                    builder.OpenElement(156, "div");
                    builder.AddAttribute(157, "class", "customer-info-row");
                    builder.OpenElement(158, "div");
                    builder.AddAttribute(159, "class", "customer-info-row");

                    builder.OpenElement(160, "div");
                    builder.AddMarkupContent(161, "<label for=\"TinhThanh\">Tỉnh/Thành phố</label>\r\n                                ");
                    builder.OpenElement(162, "input");
                    builder.AddAttribute(163, "id", "TinhThanh");
                    builder.AddAttribute(163, "value", BindConverter.FormatValue(CurrentOrder.ThongTinHoaDon.TinhThanhPho));
                    // The province uses a free-text input with a datalist. OnTinhChanged resolves
                    // the text against TinhThanh by exact name, so only an exact match fills the
                    // district list.
                    builder.AddAttribute(164, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTinhChanged));
                    builder.AddAttribute(165, "style", "cursor:pointer");
                    builder.AddAttribute(166, "list", "Tinh");
                    builder.AddAttribute(167, "class", "province-input");
                    builder.CloseElement();
                    builder.AddMarkupContent(168, "\r\n                                ");
                    builder.OpenElement(169, "datalist");
                    builder.AddAttribute(170, "id", "Tinh");
                    builder.AddAttribute(171, "class", "dropdown-address");
                    foreach (var tinh in TinhThanh)
                    {
                        builder.OpenElement(172, "option");
                        builder.AddAttribute(173, "value", tinh.Ten);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(174, "\r\n                            ");
                    builder.OpenElement(175, "div");
                    builder.AddMarkupContent(176, "<label for=\"QuanHuyen\">Quận/Huyện</label>\r\n                                ");
                    builder.OpenElement(177, "input");
                    builder.AddAttribute(178, "id", "QuanHuyen");
                    builder.AddAttribute(178, "value", BindConverter.FormatValue(CurrentOrder.ThongTinHoaDon.QuanHuyen));
                    builder.AddAttribute(179, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnHuyenChanged));
                    // Disabled until the selected province yields districts; the ward input below
                    // works the same way and stays disabled until a district yields wards.
                    builder.AddAttribute(180, "disabled", !HuyenXa.Any());
                    builder.AddAttribute(181, "style", "cursor:pointer");
                    builder.AddAttribute(182, "list", "Quan");
                    builder.AddAttribute(183, "class", "province-input");
                    builder.CloseElement();
                    builder.AddMarkupContent(184, "\r\n                                ");
                    builder.OpenElement(185, "datalist");
                    builder.AddAttribute(186, "id", "Quan");
                    builder.AddAttribute(187, "class", "dropdown-address");
                    // District options set both value and text from Ten.
                    foreach (var huyen in HuyenXa)
                    {
                        builder.OpenElement(188, "option");
                        builder.AddAttribute(189, "value", huyen.Ten);
                        builder.AddContent(190, huyen.Ten);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(191, "\r\n                            ");
                    builder.OpenElement(192, "div");
                    builder.AddMarkupContent(193, "<label for=\"XaPhuongThiTran\">Xã/Phường/Thị trấn</label>\r\n                                ");
                    builder.OpenElement(194, "input");
                    builder.AddAttribute(195, "id", "XaPhuongThiTran");
                    builder.AddAttribute(195, "value", BindConverter.FormatValue(CurrentOrder.ThongTinHoaDon.XaPhuongThiTran));
                    builder.AddAttribute(196, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnXaPhuongChanged));
                    builder.AddAttribute(197, "disabled", !XaPhuong.Any());
                    builder.AddAttribute(198, "style", "cursor:pointer");
                    builder.AddAttribute(199, "list", "XaPhuong");
                    builder.CloseElement();
                    builder.AddMarkupContent(200, "\r\n                                ");
                    builder.OpenElement(201, "datalist");
                    builder.AddAttribute(202, "id", "XaPhuong");
                    builder.AddAttribute(203, "class", "dropdown-address");
                    // Ward options have no value attribute, so the browser uses their text content
                    // as the option value.
                    foreach (var xa in XaPhuong)
                    {
                        builder.OpenElement(204, "option");
                        builder.AddContent(205, xa.Ten);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(206, "\r\n                    ");
                    builder.OpenElement(207, "div");
                    builder.AddAttribute(208, "class", "customer-info-row");
                    builder.OpenElement(209, "div");
                    builder.AddAttribute(210, "style", "flex:2; position:relative;");
                    builder.AddMarkupContent(211, "<label>Địa chỉ cụ thể</label>\r\n                            ");
                    builder.OpenElement(212, "input");
                    builder.AddAttribute(213, "type", "text");
                    builder.AddAttribute(214, "class", "address-detail-input");
                    builder.AddAttribute(215, "placeholder", "Địa chỉ cụ thể");
                    builder.AddAttribute(216, "value", BindConverter.FormatValue(CurrentOrder.ThongTinHoaDon.DiaChiCuThe));
                    builder.AddAttribute(217, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => CurrentOrder.ThongTinHoaDon.DiaChiCuThe = value, CurrentOrder.ThongTinHoaDon.DiaChiCuThe));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(218, "\r\n                        ");
                    builder.OpenElement(219, "div");
                    builder.AddAttribute(220, "style", "flex:1;");
                    builder.AddMarkupContent(221, "<label>Ghi chú</label>\r\n                            ");
                    builder.OpenElement(222, "input");
                    builder.AddAttribute(223, "type", "text");
                    builder.AddAttribute(224, "class", "note-input");
                    builder.AddAttribute(225, "placeholder", "Ghi chú");
                    builder.AddAttribute(226, "value", BindConverter.FormatValue(CurrentOrder.ThongTinHoaDon.GhiChu));
                    builder.AddAttribute(227, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => CurrentOrder.ThongTinHoaDon.GhiChu = value, CurrentOrder.ThongTinHoaDon.GhiChu));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.OpenElement(228, "div");
                builder.AddAttribute(229, "class", "order-info");
                builder.OpenElement(230, "div");
                builder.AddAttribute(231, "style", "text-align: right; margin-bottom: 12px;");
                builder.AddMarkupContent(232, "<label for=\"GiaoHang\">Giao hàng</label>\r\n                    ");
                builder.OpenElement(233, "input");
                builder.AddAttribute(234, "id", "GiaoHang");
                builder.AddAttribute(235, "type", "checkbox");
                builder.AddAttribute(236, "class", "delivery-toggle");
                builder.AddAttribute(237, "checked", BindConverter.FormatValue(CurrentOrder.ThongTinHoaDon.IsDelivery));
                // Bound to IsDelivery. Toggling it switches ShippingFee between 0 and 20,000 and
                // shows or hides the address block on the next render.
                builder.AddAttribute(238, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => CurrentOrder.ThongTinHoaDon.IsDelivery = value, CurrentOrder.ThongTinHoaDon.IsDelivery));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(239, "\r\n\r\n                ");

                builder.OpenElement(240, "div");
                builder.AddAttribute(241, "class", "voucher-area");
                builder.AddMarkupContent(242, "<label style=\"display: none;visibility: hidden;\" for=\"voucher\" class=\"sr-only\">Phiếu giảm giá</label>\r\n                    ");
                builder.OpenElement(243, "input");
                builder.AddAttribute(244, "style", "cursor:pointer");
                // The voucher input is not two-way bound. It displays the name of CurrentVoucher,
                // and OnVoucherChange does the lookup and the discount update.
                builder.AddAttribute(245, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnVoucherChange));
                builder.AddAttribute(246, "list", "PhieuGiamGia");
                builder.AddAttribute(247, "id", "voucher");
                builder.AddAttribute(247, "value", BindConverter.FormatValue(CurrentVoucher?.Ten));
                builder.AddAttribute(248, "type", "text");
                builder.AddAttribute(249, "class", "voucher-input");
                builder.AddAttribute(250, "placeholder", "Phiếu giảm giá");
                builder.CloseElement();
                builder.AddMarkupContent(251, "\r\n                    ");
                builder.OpenElement(252, "datalist");
                builder.AddAttribute(253, "id", "PhieuGiamGia");
                foreach (var voucher in vouchers)
                {
                    builder.OpenElement(254, "option");
                    builder.AddContent(255, voucher.Ten);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(256, "\r\n                    ");
                builder.AddMarkupContent(257, "<label style=\"display: none;visibility: hidden;\" for=\"discount\" class=\"sr-only\">Phần trăm giảm</label>\r\n                    ");
                builder.OpenElement(258, "input");
                builder.AddAttribute(259, "disabled");
                builder.AddAttribute(260, "type", "text");
                // Only the percentage is shown here; the fixed-money part of a voucher appears
                // only inside the discount row through DiscountAmount.
                builder.AddAttribute(261, "value", $"{DiscountPercent} %");
                builder.AddAttribute(262, "class", "discount-input");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(263, "\r\n\r\n                ");

                builder.OpenElement(264, "div");
                builder.AddAttribute(265, "class", "order-summary");
                builder.OpenElement(266, "div");
                builder.AddAttribute(267, "class", "order-row");
                builder.AddMarkupContent(268, "<span>Tiền hàng</span>\r\n                        ");
                builder.OpenElement(269, "span");
                // The summary rows go through FormatMoney, which shows whole units with the
                // current culture's group separator.
                builder.AddContent(270, FormatMoney(Subtotal));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(271, "\r\n                    ");
                builder.OpenElement(272, "div");
                builder.AddAttribute(273, "class", "order-row");
                builder.AddMarkupContent(274, "<span>Phí vận chuyển</span>\r\n                        ");
                builder.OpenElement(275, "span");
                builder.AddContent(276, FormatMoney(ShippingFee));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(277, "\r\n                    ");
                builder.OpenElement(278, "div");
                builder.AddAttribute(279, "class", "order-row");
                builder.AddMarkupContent(280, "<span>Giảm giá</span>\r\n                        ");
                builder.OpenElement(281, "span");
                builder.AddContent(282, FormatMoney(DiscountAmount));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(283, "\r\n                    ");
                builder.OpenElement(284, "div");
                builder.AddAttribute(285, "class", "order-row total");
                builder.AddMarkupContent(286, "<span>Tổng số tiền</span>\r\n                        ");
                builder.OpenElement(287, "span");
                builder.AddContent(288, FormatMoney(TotalAmount));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(289, "\r\n                    ");
                builder.OpenElement(290, "div");
                builder.AddAttribute(291, "class", "order-row");
                builder.AddMarkupContent(292, "<span>Khách thanh toán:</span>\r\n                        ");
                builder.OpenElement(293, "input");
                builder.AddAttribute(294, "class", "pay-input");
                builder.AddAttribute(295, "type", "text");
                builder.AddAttribute(296, "value", BindConverter.FormatValue(CustomerPay));
                // Binds to CustomerPay, which stores the figure on the active order; BindConverter
                // parses the typed text as a float.
                builder.AddAttribute(297, "onchange", EventCallback.Factory.CreateBinder(this, (float value) => CustomerPay = value, CustomerPay));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(298, "\r\n                    ");
                builder.OpenElement(299, "div");
                builder.AddAttribute(300, "class", "order-row deficit");
                builder.AddMarkupContent(301, "<span>Tiền thiếu</span>\r\n                        ");
                builder.OpenElement(302, "span");
                // Shown as the raw float rather than through FormatMoney.
                builder.AddContent(303, DeficitAmount);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(304, "\r\n                    ");
                builder.OpenElement(305, "button");
                builder.AddAttribute(306, "class", "confirm-btn");
                builder.AddAttribute(307, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmOrder));
                builder.AddMarkupContent(308, "XÁC NHẬN ĐẶT HÀNG");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Adds a blank order and makes it active, up to five orders; at the limit only a toast
        /// appears. LoadOrderVoucher then zeroes the discount figures, because the new order has no
        /// voucher.
        /// </summary>
        private async void CreateOrder()
        {
            if (Orders.Count >= 5)
            {
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    toast = true,
                    position = "top-end",
                    icon = "info",
                    title = "Bạn đã tạo tối đa 5 đơn hàng.",
                    showConfirmButton = false,
                    timer = 3000,
                    timerProgressBar = true,
                });
                return;
            }
            // The new order is appended, so its index is Count - 1: with three existing orders it
            // becomes index 3.
            Orders.Add(new Order());
            CurrentOrderIndex = Orders.Count - 1;
            LoadOrderVoucher();
            StateHasChanged(); // Giao diện được cập nhật
        }

        /// <summary>
        /// Removes the tab at index, keeps CurrentOrderIndex on a valid neighbour, and reloads the
        /// discount for whichever order is now active. When called with no orders at all, it
        /// instead installs a single fresh order at index 0.
        /// </summary>
        private void RemoveOrder(int index)
        {
            if (Orders.Count < 1)
            {
                Orders = new List<Order>
                {
                    new Order()
                };
                CurrentOrderIndex = 0;
                return;
            }
            // Example with three orders and current 2: removing 0 moves current to 1, which is
            // still the same order. Removing 2 also gives 1, the new last tab. Removing the only
            // order leaves current at 0, then the bound check sets it to -1.
            Orders.RemoveAt(index);
            // Điều chỉnh lại tab đang chọn để tránh lỗi index
            if (index <= CurrentOrderIndex && CurrentOrderIndex > 0)
                CurrentOrderIndex--;
            if (CurrentOrderIndex >= Orders.Count)
                CurrentOrderIndex = Orders.Count - 1;
            LoadOrderVoucher();
        }

        /// <summary>
        /// Asks for confirmation through a Swal.fire dialog and waits for the result before
        /// touching Orders. The flag is checked only after the dialog closes. The 200 ms delay
        /// keeps the flag set, so another confirmed removal that arrives within that window is
        /// ignored.
        /// </summary>
        private async Task RemoveOrderSafe(int index)
        {
            var result = await JS.InvokeAsync<SwalResult>("Swal.fire", new
            {
                title = "Xác nhận xóa đơn hàng",
                text = "Bạn có chắc muốn xác nhận đơn hàng này?",
                icon = "question",
                showCancelButton = true,
                confirmButtonText = "Xác nhận",
                cancelButtonText = "Huỷ",
            });

            if (result.IsConfirmed)
            {
                if (IsRemovingOrder)
                    return;
                IsRemovingOrder = true;

                RemoveOrder(index);

                await Task.Delay(200);
                IsRemovingOrder = false;
            }
        }

        /// <summary>
        /// Switching tabs must reload the discount figures, because DiscountPercent and
        /// DiscountMoney are component fields rather than per-order values.
        /// </summary>
        private void SwitchOrder(int index)
        {
            CurrentOrderIndex = index;
            LoadOrderVoucher();
        }

        // Giảm giá theo phiếu của đơn hàng đang chọn
        private void LoadOrderVoucher()
        {
            // Takes both voucher figures as stored; each is 0 when the active order has no voucher
            // or no order is active.
            DiscountPercent = CurrentVoucher?.PhanTramKhuyenMai ?? 0;
            DiscountMoney = CurrentVoucher?.SoTienKhuyenMai ?? 0;
        }

        /// <summary>
        /// Increments first, then clamps to the product's Soluong and shows a toast when the cap is
        /// hit. Example: SoLuongDat 5 with Soluong 5 goes to 6 and back to 5. The clamp happens
        /// before the await, so the value is already correct when the framework re-renders after
        /// the handler returns.
        /// </summary>
        private async void IncreaseQuantity(ChiTietMonAnDTO product)
        {
            product.SoLuongDat++;
            if (product.SoLuongDat > product.Soluong)
            {
                product.SoLuongDat = product.Soluong;
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    toast = true,
                    position = "top-end",
                    icon = "info",
                    title = "Số lượng sản phẩm tối đa",
                    showConfirmButton = false,
                    timer = 3000,
                    timerProgressBar = true,
                });
            }
        }

        /// <summary>
        /// Going below 1 removes the line, so pressing minus on a quantity of 1 deletes the product
        /// from the order.
        /// </summary>
        private void DecreaseQuantity(ChiTietMonAnDTO product)
        {
            product.SoLuongDat--;
            if (product.SoLuongDat < 1)
            {
                RemoveProduct(product);
            }
        }

        /// <summary>
        /// Removes by reference from the active order; the row lambdas pass the same instance they
        /// rendered.
        /// </summary>
        private void RemoveProduct(ChiTietMonAnDTO product)
        {
            CurrentOrder.Products.Remove(product);
        }

        /// <summary>
        /// Orders already starts as an empty list, so this replaces it only if it was set to null;
        /// it runs before OnInitializedAsync.
        /// </summary>
        protected override void OnInitialized()
        {
            if (Orders == null)
                Orders = new List<Order>();
        }

        private void ScanQRCode()
        {
        }

        /// <summary>
        /// Detaches the customer and blanks the recipient name and phone, the same three steps
        /// Khachle performs; the address fields stay as they were.
        /// </summary>
        private void ResetCustomer()
        {
            CurrentOrder.Customer = null;
            CurrentOrder.ThongTinHoaDon.TenNguoiNhan = "";
            CurrentOrder.ThongTinHoaDon.Sdt = "";
        }

        /// <summary>
        /// Validates and submits the active order. Checks run in order: products present; for
        /// delivery orders, recipient name and phone, phone format, area parts and street address;
        /// then payment covering TotalAmount. The first failure shows a warning and returns.
        /// IsConfirmingOrder is set only after validation and cleared on each later exit, so
        /// repeated clicks during the API calls are ignored.
        /// </summary>
        private async Task ConfirmOrder()
        {
            if (IsConfirmingOrder)
                return;
            if (CurrentOrder.Products.Count == 0)
            {
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = "Chưa thêm sản phẩm",
                    text = "Đơn hàng chưa được thêm sản phẩm."
                });
                return;
            }

            if (CurrentOrder.ThongTinHoaDon.IsDelivery == true)
            {
                if (string.IsNullOrWhiteSpace(CurrentOrder.ThongTinHoaDon.TenNguoiNhan) || 
                    string.IsNullOrWhiteSpace(CurrentOrder.ThongTinHoaDon.Sdt))
                {
                    // Hiển thị Swal cảnh báo khi vi phạm
                    await JS.InvokeVoidAsync("Swal.fire", new
                    {
                        icon = "warning",
                        title = "Dữ liệu chưa đủ!",
                        text = "Chưa nhập thông tin người nhận",
                        confirmButtonText = "OK"
                    });
                    return;
                }

                // The phone must be 9 to 11 digits and nothing else: 123456789 passes, while
                // spaces, dashes or a leading plus sign fail.
                if (!System.Text.RegularExpressions.Regex.IsMatch(CurrentOrder.ThongTinHoaDon.Sdt, @"^\d{9,11}$"))
                {
                    // Hiển thị Swal cảnh báo khi vi phạm
                    await JS.InvokeVoidAsync("Swal.fire", new
                    {
                        icon = "warning",
                        title = "Dữ liệu chưa đủ!",
                        text = "Số điện thoại không hợp lệ",
                        confirmButtonText = "OK"
                    });
                    return;
                }

                // All three area parts are required. Picking a new province or district clears the
                // parts below it, so those must be chosen again.
                if (string.IsNullOrWhiteSpace(CurrentOrder.ThongTinHoaDon.TinhThanhPho) ||
                    string.IsNullOrWhiteSpace(CurrentOrder.ThongTinHoaDon.QuanHuyen) ||
                    string.IsNullOrWhiteSpace(CurrentOrder.ThongTinHoaDon.XaPhuongThiTran))
                {
                    // Hiển thị Swal cảnh báo khi vi phạm
                    await JS.InvokeVoidAsync("Swal.fire", new
                    {
                        icon = "warning",
                        title = "Dữ liệu chưa đủ!",
                        text = "Chưa chọn địa chỉ khu vực",
                        confirmButtonText = "OK"
                    });    
                return;
                }

                if (string.IsNullOrWhiteSpace(CurrentOrder.ThongTinHoaDon.DiaChiCuThe))
                {
                    // Hiển thị Swal cảnh báo khi vi phạm
                    await JS.InvokeVoidAsync("Swal.fire", new
                    {
                        icon = "warning",
                        title = "Dữ liệu chưa đủ!",
                        text = "Địa chỉ cụ thể chưa thêm",
                        confirmButtonText = "OK"
                    });
                    return;
                }
            }

            // Exact payment is accepted; only paying less than TotalAmount blocks. With a total of
            // 114,000 and 100,000 paid, the warning reports 14,000 missing.
            if (CustomerPay < TotalAmount)
            {
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = "Chưa đủ tiền!",
                    text = "Khách còn thiếu " + FormatMoney(TotalAmount- CustomerPay),
                    confirmButtonText = "OK"
                });
                return;
            }

            IsConfirmingOrder = true;
            // With no chosen customer but a recipient name, a customer record is created from the
            // recipient name and phone and attached before the invoice is built, so the invoice
            // gets its id. Without a name, the invoice is saved with a null customer id.
            if (CurrentOrder.Customer == null && !string.IsNullOrWhiteSpace(CurrentOrder.ThongTinHoaDon.TenNguoiNhan))
            {
                NguoiDung newKhachHang = new NguoiDung()
                {
                    Ten = CurrentOrder.ThongTinHoaDon.TenNguoiNhan,
                    Sdt = CurrentOrder.ThongTinHoaDon.Sdt,
                };

                // The NguoiDung is mapped to the API KhachHang model. A null reply counts as
                // failure and stops the whole confirmation before any invoice is posted.
                API.Models.KhachHang? resultKhachHang = await apiService.PostAsync<API.Models.KhachHang, API.Models.KhachHang?>("KhachHang", _mapper.Map<API.Models.KhachHang>(newKhachHang));

                if (resultKhachHang != null)
                {
                    CurrentOrder.Customer = _mapper.Map<KhachHangDTO>(resultKhachHang);
                    await JS.InvokeVoidAsync("Swal.fire", new
                    {
                        icon = "success",
                        title = "Thành công",
                        text = "Đã thêm khách hàng " + CurrentOrder.ThongTinHoaDon.TenNguoiNhan + "."
                    });
                }
                else
                {
                    await JS.InvokeVoidAsync("Swal.fire", new
                    {
                        icon = "warning",
                        title = "Thất bại",
                        text = "Thêm khách hàng " + CurrentOrder.ThongTinHoaDon.TenNguoiNhan + " thất bại."
                    });
                    IsConfirmingOrder = false;
                    return;
                }
            }

            // TongTien is Subtotal, taken before shipping and discount. TongTienSauKhiGiam is
            // TotalAmount, which includes the shipping fee. The status list records creation and
            // completion together.
            HoaDonDTO hoaDonMoi = new HoaDonDTO
            {
                KhachHangId = CurrentOrder.Customer?.Id,
                GiamGiaId = CurrentOrder.ThongTinHoaDon.GiamGiaId,

                TrangThai = new List<string>() { "Tạo Đơn Hàng", "Hoàn Thành" },
                TongTien = Subtotal,
                TongTienSauKhiGiam = TotalAmount,
                GhiChu = CurrentOrder.ThongTinHoaDon.GhiChu,
            };

            // The invoice is posted first, because each detail row needs its generated Id.
            var result = await apiService.PostAsync<HoaDon, HoaDon>("HoaDon", _mapper.Map<HoaDon>(hoaDonMoi));

            if (result != null)
            {
                // Posts one detail per product, awaiting each in turn. ThanhTien is GiaGiam times
                // quantity, for example 30,000 × 2 = 60,000.
                foreach (ChiTietMonAnDTO product in CurrentOrder.Products)
                {
                    var chiTietHoaDon = new HoaDonChiTietDTO
                    {
                        MonAnId = product.MonAnId,
                        HoaDonId = result.Id,
                        Soluong = product.SoLuongDat,
                        ThanhTien = product.GiaGiam * product.SoLuongDat,
                    };
                    HoaDonChiTiet? resultChiTiet = await apiService.PostAsync<HoaDonChiTiet, HoaDonChiTiet?>("HoaDonChiTiet", _mapper.Map<HoaDonChiTiet>(chiTietHoaDon));

                    // If any detail fails, the saved invoice's status list is replaced and sent
                    // back with PutAsync, a warning is shown, and the tab stays open.
                    if (resultChiTiet == null)
                    {
                        result.TrangThai = new List<string>() { "Tạo Đơn Hàng", "Đã Hủy" };
                        await apiService.PutAsync<HoaDon>("HoaDon", result);
                        await JS.InvokeVoidAsync("Swal.fire", new
                        {
                            icon = "warning",
                            title = "Thất bại",
                            text = "Thêm chi tiết hóa đơn thất bại."
                        });
                        IsConfirmingOrder = false;
                        return;
                    }
                }

                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "success",
                    title = "Thành công",
                    text = "Đơn hàng đã được ghi nhận."
                });

                // The tab is removed only after every detail succeeds, and removing it also
                // reloads the discount for the next active order.
                RemoveOrder(CurrentOrderIndex);
                StateHasChanged();
            }
            else
            {
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = "Lỗi!",
                    text = "Có lỗi khi lưu đơn hàng."
                });
            }
            // Reached after success or after a failed invoice post; both paths release the
            // confirmation lock.
            IsConfirmingOrder = false;
        }


        /// <summary>
        /// N0 rounds to whole units and uses the current culture's grouping; for example 114000
        /// becomes 114,000 VND under an English culture.
        /// </summary>
        private string FormatMoney(float amount)
        {
            return string.Format("{0:N0} VND", amount);
        }

        /// <summary>
        /// Merges a picked item into the active order by Id. An existing line gains the picked
        /// quantity, capped at the picked item's Soluong; otherwise the item instance itself is
        /// added. Example: existing 3 plus picked 2 with Soluong 4 gives 5, then 4. Ignored when no
        /// order is active.
        /// </summary>
        void HandleAddProduct(ChiTietMonAnDTO item)
        {
            if (CurrentOrder == null) return;
            var foundItem = CurrentOrder.Products.Find(x => x.Id == item.Id);
            if (foundItem != null)
            {
                foundItem.SoLuongDat += item.SoLuongDat;
                if (foundItem.SoLuongDat > item.Soluong)
                {
                    foundItem.SoLuongDat = item.Soluong;
                }
            }
            else
            {
                CurrentOrder.Products.Add(item);
            }
        }

        /// <summary>
        /// Attaches the chosen customer and prefills the recipient name and phone, using empty
        /// strings when the customer has none.
        /// </summary>
        private async Task HandleCustomerSelected(KhachHangDTO kh)
        {
            CurrentOrder.Customer = kh;
            CurrentOrder.ThongTinHoaDon.TenNguoiNhan = kh.HoTen ?? "";
            CurrentOrder.ThongTinHoaDon.Sdt = kh.Sdt ?? "";
        }

        /// <summary>
        /// Bound to the reset button: detaches the customer and clears the recipient name and
        /// phone, so a later confirmation does not create a customer from old text.
        /// </summary>
        private void Khachle()
        {
            CurrentOrder.Customer = null;
            CurrentOrder.ThongTinHoaDon.TenNguoiNhan = "";
            CurrentOrder.ThongTinHoaDon.Sdt = "";
        }

        /// <summary>
        /// Copies the four address parts from the chosen saved address into the order and keeps the
        /// DTO on Address. HuyenXa and XaPhuong are not rebuilt here, so the district and ward
        /// inputs show the copied text but stay disabled if their lists are empty.
        /// </summary>
        private void HandleAddressSelected(DiaChiDTO diaChi)
        {
            CurrentOrder.Address = diaChi;
            CurrentOrder.ThongTinHoaDon.TinhThanhPho = diaChi.TinhThanhPho;
            CurrentOrder.ThongTinHoaDon.QuanHuyen = diaChi.QuanHuyen;
            CurrentOrder.ThongTinHoaDon.XaPhuongThiTran = diaChi.XaPhuongThiTran;
            CurrentOrder.ThongTinHoaDon.DiaChiCuThe = diaChi.DiaChiCuThe;
        }

        /// <summary>
        /// Runs after OnInitialized. The province tree comes from a file under wwwroot parsed by
        /// xuLyDiaChi, and the vouchers come from the GiamGia endpoint; both are loaded once and
        /// shared by all tabs.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            TinhThanh = await xuLyDiaChi.ParseDiaChiAsync("wwwroot/Files/ThanhPho.txt");
            vouchers = await apiService.GetAsync<List<GiamGiaDTO>>("GiamGia");
        }

        /// <summary>
        /// Stores the new province text on the order, looks it up by exact name in TinhThanh, and
        /// fills HuyenXa with its Con children or an empty list. It then clears the ward list and
        /// the order's district and ward. Tinh briefly holds the old value but ends with the new
        /// one.
        /// </summary>
        private void OnTinhChanged(ChangeEventArgs e)
        {
            if (CurrentOrder.ThongTinHoaDon.TinhThanhPho != null) Tinh = CurrentOrder.ThongTinHoaDon.TinhThanhPho;
            CurrentOrder.ThongTinHoaDon.TinhThanhPho = Tinh = e.Value?.ToString();
            var selectedTinh = TinhThanh.FirstOrDefault(t => t.Ten == Tinh);
            HuyenXa = selectedTinh?.Con ?? new List<DiaChiNhap>();
            XaPhuong = new List<DiaChiNhap>();
            // Clearing the lower parts stops a district or ward from the previous province staying
            // on the order.
            CurrentOrder.ThongTinHoaDon.QuanHuyen = CurrentOrder.ThongTinHoaDon.XaPhuongThiTran = null;
        }

        /// <summary>
        /// Same pattern one level down: the district is matched in HuyenXa, XaPhuong gets its
        /// children, and only the ward is cleared.
        /// </summary>
        private void OnHuyenChanged(ChangeEventArgs e)
        {
            if (CurrentOrder.ThongTinHoaDon.QuanHuyen != null) Huyen = CurrentOrder.ThongTinHoaDon.QuanHuyen;
            CurrentOrder.ThongTinHoaDon.QuanHuyen = Huyen = e.Value?.ToString();
            var selectedHuyen = HuyenXa.FirstOrDefault(h => h.Ten == Huyen);
            XaPhuong = selectedHuyen?.Con ?? new List<DiaChiNhap>();
            CurrentOrder.ThongTinHoaDon.XaPhuongThiTran = null;
        }

        /// <summary>
        /// Leaf level: it only stores the chosen ward text, and no list depends on it.
        /// </summary>
        private void OnXaPhuongChanged(ChangeEventArgs e)
        {
            if (CurrentOrder.ThongTinHoaDon.XaPhuongThiTran != null) Phuong = CurrentOrder.ThongTinHoaDon.XaPhuongThiTran;
            CurrentOrder.ThongTinHoaDon.XaPhuongThiTran = Phuong = e.Value?.ToString();
        }

        /// <summary>
        /// Matches the trimmed input against voucher names exactly, resets both discount figures,
        /// and stores the matched Id, or null, on the order so CurrentVoucher and LoadOrderVoucher
        /// see the same choice later. A voucher with percent 10 and money 0 yields DiscountPercent
        /// 10 and DiscountMoney 0; unmatched text yields 0 for both.
        /// </summary>
        private void OnVoucherChange(ChangeEventArgs e)
        {
            var selectedVoucher = e.Value?.ToString()?.Trim();
            var voucherFound = vouchers
                .FirstOrDefault(v => v.Ten == selectedVoucher);

            DiscountPercent = DiscountMoney = 0;
            CurrentOrder.ThongTinHoaDon.GiamGiaId = voucherFound?.Id;
            if (voucherFound != null)
            {
                // Null and zero are treated alike and leave the reset value of 0 in place.
                if (voucherFound.PhanTramKhuyenMai != null && voucherFound.PhanTramKhuyenMai != 0)
                {
                    DiscountPercent = voucherFound.PhanTramKhuyenMai ?? 0;
                }

                if (voucherFound.SoTienKhuyenMai != null && voucherFound.SoTienKhuyenMai != 0)
                {
                    DiscountMoney = voucherFound.SoTienKhuyenMai ?? 0;
                }
            }
            else
            {
                DiscountPercent = 0;
            }
        }
    }
}
