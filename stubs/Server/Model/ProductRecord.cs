// Stands in for the IxvoNo server: part of the replacement server's stored data.
using System;

namespace IxvoNo.Server.Model
{
    public class ProductRecord
    {
        public Guid Id;
        public string Name;
    }
}
