// Stand-in for the front-office program's plugin API: the data that the plugin reads, with only the
// members that it uses.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Data.Cheques
{
    public class ReceiptSlip
    {
        public XElement Doc { get; set; }
    }
}

namespace Resto.Front.Api.Data.Common
{
    public interface IDiscountType
    {
        Guid Id { get; }

        string Name { get; }

        bool Deleted { get; }

        bool IsActive { get; }
    }

    public interface IDiscountItem
    {
        IDiscountType DiscountType { get; }
    }

    public interface IProductGroup
    {
        Guid Id { get; }

        string Name { get; }
    }

    public interface IProduct
    {
        Guid Id { get; }

        string Name { get; }

        decimal Price { get; }

        string Description { get; }
    }

    public interface IRestaurant
    {
        Guid DepartmentId { get; }

        string Name { get; }
    }

    public interface ITerminal
    {
        Guid Id { get; }

        string Name { get; }
    }

    public interface IPaymentType
    {
        Guid Id { get; }
    }

    /// <summary>
    /// Base of the results of IViewManager.ShowExtendedInputDialog.
    /// </summary>
    public abstract class InputDialogResult
    {
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public interface IOrderItem
    {
    }

    public interface IOrderProductItem : IOrderItem
    {
        IProduct Product { get; }

        decimal Price { get; }

        decimal Amount { get; }
    }

    public interface IOrder
    {
        Guid Id { get; }

        IReadOnlyList<IOrderItem> Items { get; }

        decimal ResultSum { get; }

        IReadOnlyList<IDiscountItem> Discounts { get; }

        IReadOnlyList<IPaymentItem> Payments { get; }

        OrderStatus Status { get; }

        IUser Cashier { get; }

        IUser Waiter { get; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale
    {
        Guid Id { get; }

        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentItem
    {
        Guid Id { get; }

        IPaymentType Type { get; }
    }

    /// <summary>
    /// The payment item's custom data, kept by the host between the payment's steps.
    /// </summary>
    public interface IPaymentDataContext
    {
        void SetCustomData<T>(T data);

        T GetCustomData<T>();
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser
    {
        Guid Id { get; }

        string Name { get; }
    }

    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.View
{
    public class ExtendedInputDialogSettings
    {
        public bool EnableCardSlider { get; set; }

        public bool EnableNumericString { get; set; }

        public bool EnablePhone { get; set; }

        public string TabTitlePhone { get; set; }

        public string TabTitleNumericString { get; set; }
    }

    public class PhoneInputDialogResult : InputDialogResult
    {
        public PhoneInputDialogResult(string phoneNumber)
        {
            PhoneNumber = phoneNumber;
        }

        public string PhoneNumber { get; }
    }

    public class StringInputDialogResult : InputDialogResult
    {
        public StringInputDialogResult(string result)
        {
            Result = result;
        }

        public string Result { get; }
    }

    public class CardInputDialogResult : InputDialogResult
    {
        public CardInputDialogResult(string track2)
        {
            Track2 = track2;
        }

        public string Track2 { get; }
    }
}
