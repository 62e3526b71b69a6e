// Stands in for the IxvoNo server: part of the replacement server's stored data.
using System;
using System.Collections.Generic;

namespace IxvoNo.Server.Model
{
    public class CategoryRecord
    {
        public Guid Id;
        public string Name;
        public int Order;
        public List<Guid> ProductIds = new List<Guid>();
    }
}
