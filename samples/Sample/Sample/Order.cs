/*
 * Holds an order's number, customer and total, and stamps Placed with local clock time at
 * construction; the constructor does not add the order to Customer.Orders.
 */
using System;

namespace Sample.Shop
{
    public class Order
    {
        public Order(int number, Customer customer, decimal total)
        {
            Number = number;
            Customer = customer;
            Total = total;
            Placed = DateTime.Now;
        }

        public int Number { get; }
        public Customer Customer { get; }
        public decimal Total { get; }
        public DateTime Placed { get; }
    }
}
