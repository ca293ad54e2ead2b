// Local stand-in service for tries and tests: the in-memory store all the local services share.
using System;
using System.Collections.Generic;
using System.Linq;

namespace WebServices
{
    public class Customer
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string City { get; set; }
    }

    public class Order
    {
        public int Id { get; set; }
        public string Product { get; set; }
        public int Quantity { get; set; }
        /// <summary>The customer the order is linked to (OData $links), or null.</summary>
        public int? CustomerId { get; set; }
    }

    /// <summary>A record the store rejects: Code is "InvalidRecord" or "UnknownId".</summary>
    public class StoreException : Exception
    {
        public StoreException(string code, string message) : base(message) { Code = code; }
        public string Code { get; }
        public bool NotFound => Code == "UnknownId";
    }

    public class Store
    {
        private readonly object _lock = new object();
        private readonly SortedDictionary<int, Customer> _customers = new SortedDictionary<int, Customer>();
        private readonly SortedDictionary<int, Order> _orders = new SortedDictionary<int, Order>();
        private int _nextCustomer = 1, _nextOrder = 1;

        public List<Customer> Customers(string city = null)
        {
            lock (_lock)
                return _customers.Values.Where(c => string.IsNullOrEmpty(city) || string.Equals(c.City, city, StringComparison.OrdinalIgnoreCase))
                    .Select(Copy).ToList();
        }

        public Customer GetCustomer(int id)
        {
            lock (_lock) return Copy(FindCustomer(id));
        }

        public Customer AddCustomer(string name, string city)
        {
            CheckName(name);
            lock (_lock)
            {
                var c = new Customer { Id = _nextCustomer++, Name = name.Trim(), City = city };
                _customers.Add(c.Id, c);
                return Copy(c);
            }
        }

        /// <summary>Replaces name and city; a null city keeps the old one.</summary>
        public Customer UpdateCustomer(int id, string name, string city)
        {
            CheckName(name);
            lock (_lock)
            {
                var c = FindCustomer(id);
                c.Name = name.Trim();
                if (city != null) c.City = city;
                return Copy(c);
            }
        }

        public void DeleteCustomer(int id)
        {
            lock (_lock)
            {
                FindCustomer(id);
                _customers.Remove(id);
                foreach (var o in _orders.Values.Where(o => o.CustomerId == id)) o.CustomerId = null;
            }
        }

        public List<Order> Orders(int? customerId = null)
        {
            lock (_lock)
                return _orders.Values.Where(o => customerId == null || o.CustomerId == customerId).Select(Copy).ToList();
        }

        public Order GetOrder(int id)
        {
            lock (_lock) return Copy(FindOrder(id));
        }

        public Order AddOrder(string product, int quantity, int? customerId)
        {
            CheckOrder(product, quantity);
            lock (_lock)
            {
                if (customerId != null) FindCustomer(customerId.Value);
                var o = new Order { Id = _nextOrder++, Product = product.Trim(), Quantity = quantity, CustomerId = customerId };
                _orders.Add(o.Id, o);
                return Copy(o);
            }
        }

        public Order UpdateOrder(int id, string product, int quantity)
        {
            CheckOrder(product, quantity);
            lock (_lock)
            {
                var o = FindOrder(id);
                o.Product = product.Trim();
                o.Quantity = quantity;
                return Copy(o);
            }
        }

        public void DeleteOrder(int id)
        {
            lock (_lock)
            {
                FindOrder(id);
                _orders.Remove(id);
            }
        }

        /// <summary>Links an order to a customer, or unlinks it when customerId is null.</summary>
        public void LinkOrder(int orderId, int? customerId)
        {
            lock (_lock)
            {
                var o = FindOrder(orderId);
                if (customerId != null) FindCustomer(customerId.Value);
                o.CustomerId = customerId;
            }
        }

        /// <summary>A copy of the whole store for Restore (an OData changeset that fails is undone).</summary>
        public object Snapshot()
        {
            lock (_lock)
                return Tuple.Create(_customers.Values.Select(Copy).ToList(), _orders.Values.Select(Copy).ToList(), _nextCustomer, _nextOrder);
        }

        public void Restore(object snapshot)
        {
            var s = (Tuple<List<Customer>, List<Order>, int, int>)snapshot;
            lock (_lock)
            {
                _customers.Clear();
                _orders.Clear();
                foreach (var c in s.Item1) _customers.Add(c.Id, Copy(c));
                foreach (var o in s.Item2) _orders.Add(o.Id, Copy(o));
                _nextCustomer = s.Item3;
                _nextOrder = s.Item4;
            }
        }

        private static void CheckName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new StoreException("InvalidRecord", "A customer needs a name.");
        }

        private static void CheckOrder(string product, int quantity)
        {
            if (string.IsNullOrWhiteSpace(product))
                throw new StoreException("InvalidRecord", "An order needs a product.");
            if (quantity <= 0)
                throw new StoreException("InvalidRecord", "An order needs a quantity above 0.");
        }

        private Customer FindCustomer(int id)
        {
            Customer c;
            if (!_customers.TryGetValue(id, out c))
                throw new StoreException("UnknownId", "There is no customer " + id + ".");
            return c;
        }

        private Order FindOrder(int id)
        {
            Order o;
            if (!_orders.TryGetValue(id, out o))
                throw new StoreException("UnknownId", "There is no order " + id + ".");
            return o;
        }

        private static Customer Copy(Customer c) => new Customer { Id = c.Id, Name = c.Name, City = c.City };
        private static Order Copy(Order o) => new Order { Id = o.Id, Product = o.Product, Quantity = o.Quantity, CustomerId = o.CustomerId };
    }
}
