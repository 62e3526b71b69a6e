using System;
using System.Collections.Generic;
using System.Linq;
using IxvoNo.Common;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DTS.Products;
using IxvoNo.Interfaces;
using Xunit;
using RootOf = IxvoNo.Root.Root;

namespace IxvoNo.Tests
{
    /// <summary>
    /// the data layer through Root.Data's modules against the server stand-in in-process
    /// </summary>
    [Collection(PlayerLoopCollection.Name)]
    public class DataTests
    {
        private static IData Data => RootOf.Data;

        [Fact]
        public void GlobalCategoriesComeSortedByOrder()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                var list = world.Wait(Data.Categories.GetGlobal());
                Assert.Equal(new[] { "Walls", "Furniture", "Graphics and lighting" }, list.categories.Select(c => c.name));
            }
        }
    }
}
