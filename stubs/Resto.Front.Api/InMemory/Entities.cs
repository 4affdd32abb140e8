// Stand-in for the front-office program's data: the in-memory host's orders, menu and staff.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.InMemory
{
    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public List<OrderProductItem> ProductItems { get; } = new List<OrderProductItem>();

        /// <summary>
        /// The order's items of other kinds than products, such as compound items.
        /// </summary>
        public List<IOrderItem> OtherItems { get; } = new List<IOrderItem>();

        public List<DiscountItem> DiscountItems { get; } = new List<DiscountItem>();

        public List<PaymentItem> PaymentItems { get; } = new List<PaymentItem>();

        public Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();

        /// <summary>
        /// While set, AddOrderExternalData throws EntityAlreadyInUseException.
        /// </summary>
        public bool Locked { get; set; }

        public IReadOnlyList<IOrderItem> Items => ProductItems.Concat(OtherItems).ToList();

        /// <summary>
        /// The items' sum less the discounts.
        /// </summary>
        public decimal ResultSum => ProductItems.Sum(i => i.Price * i.Amount) - DiscountItems.Sum(d => d.Sum);

        public IReadOnlyList<IDiscountItem> Discounts => DiscountItems;

        public IReadOnlyList<IPaymentItem> Payments => PaymentItems;

        public OrderStatus Status { get; set; }

        public IUser Cashier { get; set; }

        public IUser Waiter { get; set; }
    }

    public class OrderProductItem : IOrderProductItem
    {
        public IProduct Product { get; set; }

        public decimal Price { get; set; }

        public decimal Amount { get; set; }
    }

    public class DiscountItem : IDiscountItem
    {
        public IDiscountType DiscountType { get; set; }

        public decimal Sum { get; set; }
    }

    /// <summary>
    /// A payment item with its custom data: the same string serves as the payment's data context
    /// and as what the edit session's ChangePaymentItemCustomData writes.
    /// </summary>
    public class PaymentItem : IPaymentItem, IPaymentDataContext
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public IPaymentType Type { get; set; }

        public decimal Sum { get; set; }

        public string CustomData { get; set; }

        public void SetCustomData<T>(T data)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, data);
                CustomData = writer.ToString();
            }
        }

        public T GetCustomData<T>()
        {
            if (string.IsNullOrEmpty(CustomData))
                return default;
            using (var reader = new StringReader(CustomData))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }

    public class PaymentType : IPaymentType
    {
        public Guid Id { get; set; } = Guid.NewGuid();
    }

    public class DiscountType : IDiscountType
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public bool Deleted { get; set; }

        public bool IsActive { get; set; } = true;
    }

    public class ProductGroup : IProductGroup
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public ProductGroup Parent { get; set; }
    }

    public class Product : IProduct
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public decimal Price { get; set; }

        public string Description { get; set; }

        public ProductGroup Parent { get; set; }
    }

    public class User : IUser
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }
    }

    public class PointOfSale : IPointOfSale
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }
    }

    public class Restaurant : IRestaurant
    {
        public Guid DepartmentId { get; set; } = Guid.NewGuid();

        public string Name { get; set; }
    }

    public class Terminal : ITerminal
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }
    }
}
