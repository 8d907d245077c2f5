/*
 * Holds a customer with a fixed id, a changeable name and one Orders list that starts empty and
 * whose reference is never replaced.
 */
using System.Collections.Generic;

namespace Sample.Shop
{
    public class Customer
    {
        public Customer(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }
        public string Name { get; set; }
        public List<Order> Orders { get; } = new List<Order>();
    }
}
