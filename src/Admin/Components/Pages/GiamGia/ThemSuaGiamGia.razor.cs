/*
 * Renders a modal dialog for creating or editing a discount voucher, building the Blazor render
 * tree by hand rather than from markup. OnInitialized fills a private GiamGiaDTO, either copied
 * from the Voucher parameter or set to defaults, and picks a percentage or fixed discount mode.
 * BuildRenderTree draws the overlay and an EditForm whose content comes from BuildFormContent,
 * which uses the AddLabel, AddBoundInput and AddValidationMessage helpers to bind each input to
 * that DTO. A valid submit clears the discount field of the unselected mode and passes the DTO to
 * OnSave, while the close button, Cancel and a backdrop click all invoke OnClose.
 */
using API.Models.DTO;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace Admin.Components.Pages.GiamGia
{
    public class ThemSuaGiamGia : ComponentBase
    {
        /// <summary>
        /// Utility CSS class lists reused by the helpers, so every input, label and error message
        /// in the form is styled the same way.
        /// </summary>
        private const string InputClass = "w-full px-3 py-2 border border-gray-300 rounded-md focus:outline-none focus:ring-2 focus:ring-blue-500";
        private const string CheckboxClass = "h-4 w-4 text-blue-600 focus:ring-blue-500 border-gray-300 rounded";
        private const string LabelClass = "block text-sm font-medium text-gray-700 mb-1";
        private const string ErrorClass = "text-red-500 text-sm mt-1";
        private const string RowClass = "grid grid-cols-1 md:grid-cols-2 gap-4";

        [Parameter] public GiamGiaDTO? Voucher { get; set; }
        [Parameter] public bool IsEdit { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }
        [Parameter] public EventCallback<GiamGiaDTO> OnSave { get; set; }

        /// <summary>
        /// The one object that the EditForm validates and that every input writes into, so the
        /// parent sees edits only through OnSave.
        /// </summary>
        private GiamGiaDTO formData = new GiamGiaDTO();
        /// <summary>
        /// Chooses which discount input is shown and which discount field survives HandleSubmit;
        /// the select can only set it to one of the two strings shown.
        /// </summary>
        private string discountType = "percentage"; // "percentage" or "fixed"

        protected override void OnInitialized()
        {
            // Edit mode copies the voucher into a new DTO, so typing changes the copy and the
            // Voucher instance held by the parent keeps its values if the dialog is cancelled.
            if (Voucher != null)
            {
                formData = new GiamGiaDTO
                {
                    Id = Voucher.Id,
                    Ten = Voucher.Ten,
                    Soluong = Voucher.Soluong,
                    DaSuDung = Voucher.DaSuDung,
                    SoTienKhuyenMai = Voucher.SoTienKhuyenMai,
                    PhanTramKhuyenMai = Voucher.PhanTramKhuyenMai,
                    SoTienToiThieu = Voucher.SoTienToiThieu,
                    NgayBatDau = Voucher.NgayBatDau,
                    NgayKetThuc = Voucher.NgayKetThuc,
                    MoTa = Voucher.MoTa,
                    ApDungSanPham = Voucher.ApDungSanPham,
                    TrangThai = Voucher.TrangThai
                };

                // Determine discount type from existing data
                discountType = Voucher.PhanTramKhuyenMai.HasValue ? "percentage" : "fixed";
            }
            else
            {
                // Create-mode defaults: percentage mode with 1%, matching the percent input's min
                // of 1, quantity 1, both dates today, and the voucher active.
                formData = new GiamGiaDTO
                {
                    Ten = string.Empty,
                    Soluong = 1,
                    SoTienKhuyenMai = 0,
                    PhanTramKhuyenMai = 1,
                    SoTienToiThieu = 0,
                    NgayBatDau = DateTime.Today,
                    NgayKetThuc = DateTime.Today,
                    MoTa = string.Empty,
                    ApDungSanPham = false,
                    TrangThai = true
                };
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link href=\"css/ThemSuaGiamGia.css\" rel=\"stylesheet\">");

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "modal-overlay");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "modal-box");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "fixed inset-0 bg-black bg-opacity-50 flex items-center justify-center z-50");
            // A click that reaches the full-screen dimmed layer closes the dialog through
            // HandleOverlayClick.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOverlayClick));

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "bg-white rounded-lg p-6 w-full max-w-2xl max-h-[90vh] overflow-y-auto");
            // Stops clicks inside the white panel from bubbling up to the backdrop handler, which
            // would otherwise close the dialog whenever the user clicked a field.
            builder.AddEventStopPropagationAttribute(10, "onclick", true);

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "flex justify-between items-center mb-6");
            builder.OpenElement(13, "h2");
            builder.AddAttribute(14, "class", "text-xl font-bold");
            builder.AddContent(15, IsEdit ? "Chỉnh sửa voucher" : "Tạo voucher mới");
            builder.CloseElement();
            builder.OpenElement(16, "button");
            // The × button passes OnClose straight through as the handler, so the parent decides
            // whether and how the dialog is removed.
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
            builder.AddAttribute(18, "class", "text-gray-500 hover:text-gray-700 text-2xl");
            builder.AddContent(19, "×");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<EditForm>(20);
            builder.AddComponentParameter(21, nameof(EditForm.Model), formData);
            // OnValidSubmit calls HandleSubmit only once the EditContext reports no validation
            // errors, so OnSave never receives a form that failed validation.
            builder.AddComponentParameter(22, nameof(EditForm.OnValidSubmit), EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
            // The EditContext passed to the child content is ignored; BuildFormContent reads
            // formData directly, which is the same object given as Model.
            builder.AddComponentParameter(23, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            // Hooks data-annotation validation into the EditForm's EditContext; the
            // ValidationMessage components added below display its errors for their own fields.
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "space-y-4");

            // Name
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", RowClass);
            builder.OpenElement(5, "div");
            AddLabel(builder, 6, "Tên voucher", required: true);
            AddBoundInput<InputText, string>(builder, 10, InputClass, formData.Ten, value => formData.Ten = value, () => formData.Ten,
                placeholder: "Tên hiển thị");
            AddValidationMessage(builder, 20, () => formData.Ten);
            builder.CloseElement();
            builder.CloseElement();

            // Discount type and value
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", RowClass);
            builder.OpenElement(25, "div");
            AddLabel(builder, 26, "Loại giảm giá");
            builder.OpenElement(27, "select");
            builder.AddAttribute(28, "class", InputClass);
            // The select is bound by hand: the formatted value is written out, the change binder
            // stores the chosen option in discountType, and SetUpdatesAttributeName tells the
            // renderer the browser changes "value" itself, so the element stays in sync. The
            // change event re-renders the component, which swaps the value input below.
            builder.AddAttribute(29, "value", BindConverter.FormatValue(discountType));
            builder.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder(this, value => discountType = value, discountType));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(31, "option");
            builder.AddAttribute(32, "value", "percentage");
            builder.AddContent(33, "Phần trăm (%)");
            builder.CloseElement();
            builder.OpenElement(34, "option");
            builder.AddAttribute(35, "value", "fixed");
            builder.AddContent(36, "Số tiền cố định");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(37, "div");
            AddLabel(builder, 38, "Giá trị", required: true);
            // Only one discount input is rendered at a time, but both fields keep their values in
            // formData until HandleSubmit clears the unused one.
            if (IsPercentage)
            {
                AddBoundInput<InputNumber<int?>, int?>(builder, 40, InputClass, formData.PhanTramKhuyenMai,
                    value => formData.PhanTramKhuyenMai = value, () => formData.PhanTramKhuyenMai,
                    placeholder: "20", min: "1", max: "100");
                AddValidationMessage(builder, 50, () => formData.PhanTramKhuyenMai);
            }
            if (IsFixed)
            {
                // Each bound input uses sequence numbers from its start to start + 8 and each
                // validation message from its start to start + 2, so callers space them: 60 to 68
                // here, then 70 to 72, and the next element opens at 80.
                AddBoundInput<InputNumber<float?>, float?>(builder, 60, InputClass, formData.SoTienKhuyenMai,
                    value => formData.SoTienKhuyenMai = value, () => formData.SoTienKhuyenMai,
                    placeholder: "50000", min: "1000");
                AddValidationMessage(builder, 70, () => formData.SoTienKhuyenMai);
            }
            builder.CloseElement();
            builder.CloseElement();

            // Minimum order and quantity
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", RowClass);
            builder.OpenElement(82, "div");
            AddLabel(builder, 83, "Đơn hàng tối thiểu");
            AddBoundInput<InputNumber<float?>, float?>(builder, 90, InputClass, formData.SoTienToiThieu,
                value => formData.SoTienToiThieu = value, () => formData.SoTienToiThieu,
                placeholder: "100000", min: "0");
            builder.CloseElement();
            builder.OpenElement(100, "div");
            AddLabel(builder, 101, "Số lượng", required: true);
            AddBoundInput<InputNumber<int?>, int?>(builder, 110, InputClass, formData.Soluong,
                value => formData.Soluong = value, () => formData.Soluong,
                placeholder: "1000", min: "1");
            AddValidationMessage(builder, 120, () => formData.Soluong);
            builder.CloseElement();
            builder.CloseElement();

            // Validity period
            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", RowClass);
            builder.OpenElement(132, "div");
            AddLabel(builder, 133, "Ngày bắt đầu");
            // InputDate<DateTime> is non-nullable, so these two fields always hold a date; no
            // check comparing the start date with the end date is made in this form.
            AddBoundInput<InputDate<DateTime>, DateTime>(builder, 140, InputClass, formData.NgayBatDau,
                value => formData.NgayBatDau = value, () => formData.NgayBatDau);
            AddValidationMessage(builder, 150, () => formData.NgayBatDau);
            builder.CloseElement();
            builder.OpenElement(160, "div");
            AddLabel(builder, 161, "Ngày kết thúc");
            AddBoundInput<InputDate<DateTime>, DateTime>(builder, 170, InputClass, formData.NgayKetThuc,
                value => formData.NgayKetThuc = value, () => formData.NgayKetThuc);
            AddValidationMessage(builder, 180, () => formData.NgayKetThuc);
            builder.CloseElement();
            builder.CloseElement();

            // Product scope
            builder.OpenElement(190, "div");
            builder.AddAttribute(191, "class", RowClass);
            builder.OpenElement(192, "div");
            builder.AddAttribute(193, "class", "flex items-center space-x-2");
            AddBoundInput<InputCheckbox, bool>(builder, 200, CheckboxClass, formData.ApDungSanPham,
                value => formData.ApDungSanPham = value, () => formData.ApDungSanPham);
            builder.AddMarkupContent(210, "<label class=\"text-sm font-medium text-gray-700\">Áp dụng cho sản phẩm cụ thể</label>");
            builder.CloseElement();
            builder.CloseElement();

            // Description
            builder.OpenElement(220, "div");
            AddLabel(builder, 221, "Mô tả (tùy chọn)");
            AddBoundInput<InputTextArea, string>(builder, 230, InputClass, formData.MoTa,
                value => formData.MoTa = value, () => formData.MoTa,
                placeholder: "Mô tả chi tiết về voucher...", rows: "3");
            builder.CloseElement();

            // Activation
            builder.OpenElement(240, "div");
            builder.AddAttribute(241, "class", "flex items-center space-x-2");
            AddBoundInput<InputCheckbox, bool>(builder, 250, CheckboxClass, formData.TrangThai,
                value => formData.TrangThai = value, () => formData.TrangThai);
            builder.AddMarkupContent(260, "<label class=\"text-sm font-medium text-gray-700\">Kích hoạt voucher ngay</label>");
            builder.CloseElement();

            builder.CloseElement();

            // Actions
            builder.OpenElement(270, "div");
            builder.AddAttribute(271, "class", "flex justify-end space-x-3 mt-6 pt-4 border-t border-gray-200");
            builder.OpenElement(272, "button");
            builder.AddAttribute(273, "type", "button");
            builder.AddAttribute(274, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
            builder.AddAttribute(275, "class", "px-4 py-2 text-gray-600 border border-gray-300 rounded-md hover:bg-gray-50");
            builder.AddContent(276, "Hủy");
            builder.CloseElement();
            builder.OpenElement(277, "button");
            builder.AddAttribute(278, "type", "submit");
            builder.AddAttribute(279, "class", "px-4 py-2 bg-blue-600 text-white rounded-md hover:bg-blue-700");
            builder.AddContent(280, IsEdit ? "Cập nhật" : "Tạo voucher");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Emits the whole label as one markup frame, so it uses a single sequence number; required
        /// fields get a red asterisk.
        /// </summary>
        private static void AddLabel(RenderTreeBuilder builder, int sequence, string text, bool required = false)
        {
            var markup = required
                ? $"<label class=\"{LabelClass}\">{text} <span class=\"text-red-500\">*</span></label>"
                : $"<label class=\"{LabelClass}\">{text}</label>";
            builder.AddMarkupContent(sequence, markup);
        }

        private void AddBoundInput<TComponent, TValue>(RenderTreeBuilder builder, int sequence, string cssClass,
            TValue value, Action<TValue> setValue, Expression<Func<TValue>> valueExpression,
            string? placeholder = null, string? min = null, string? max = null, string? rows = null)
            where TComponent : InputBase<TValue>
        {
            builder.OpenComponent<TComponent>(sequence);
            builder.AddComponentParameter(sequence + 1, "class", cssClass);
            if (placeholder != null)
            {
                builder.AddComponentParameter(sequence + 2, "placeholder", placeholder);
            }
            if (min != null)
            {
                builder.AddComponentParameter(sequence + 3, "min", min);
            }
            if (max != null)
            {
                builder.AddComponentParameter(sequence + 4, "max", max);
            }
            if (rows != null)
            {
                builder.AddComponentParameter(sequence + 5, "rows", rows);
            }
            builder.AddComponentParameter(sequence + 6, nameof(InputBase<TValue>.Value), value);
            // Creating the callback with this as receiver means the component re-renders after
            // each change, so dependent parts of the form reflect the new value.
            builder.AddComponentParameter(sequence + 7, nameof(InputBase<TValue>.ValueChanged), EventCallback.Factory.Create(this, setValue));
            builder.AddComponentParameter(sequence + 8, nameof(InputBase<TValue>.ValueExpression), valueExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// The For expression must name the same property as the input's ValueExpression, or the
        /// messages for that field will not appear here; it uses three sequence numbers.
        /// </summary>
        private static void AddValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
        {
            builder.OpenComponent<ValidationMessage<TValue>>(sequence);
            builder.AddComponentParameter(sequence + 1, nameof(ValidationMessage<TValue>.For), field);
            builder.AddComponentParameter(sequence + 2, "class", ErrorClass);
            builder.CloseComponent();
        }

        /// <summary>
        /// The unused field is set to null on formData itself. For example, in fixed mode with
        /// SoTienKhuyenMai 50000 and the default PhanTramKhuyenMai 1, OnSave receives 50000 and
        /// null. If the dialog stays open afterwards, switching modes shows the cleared field as
        /// empty.
        /// </summary>
        private async Task HandleSubmit()
        {
            // Clear the unused discount value based on type
            formData.PhanTramKhuyenMai = discountType == "percentage" ? formData.PhanTramKhuyenMai : null;
            formData.SoTienKhuyenMai = discountType == "fixed" ? formData.SoTienKhuyenMai : null;

            await OnSave.InvokeAsync(formData);
        }

        /// <summary>
        /// Receives the click on the dimmed layer and ignores the mouse details, so a backdrop
        /// click closes the dialog the same way as the close button.
        /// </summary>
        private async Task HandleOverlayClick()
        {
            await OnClose.InvokeAsync();
        }

        /// <summary>
        /// Since discountType only ever holds one of these two strings, exactly one of these
        /// properties is true, so exactly one discount input is rendered.
        /// </summary>
        private bool IsPercentage => discountType == "percentage";
        private bool IsFixed => discountType == "fixed";
    }
}
