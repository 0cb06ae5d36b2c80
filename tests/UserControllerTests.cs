/*
 * Tests jqGrid-style paging, sorting and row building through UserController.Index and the
 * GetQueryable and GetJson extensions on lists. Results go through Read, so each assertion checks
 * the shape the browser would receive: page, records, total, and rows holding an id and a cell
 * array. Cells strips that down to the cell arrays for comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using jqGridSample.Controllers;
using Xunit;

namespace jqGridSample.Tests
{
    public class UserControllerTests
    {
        /// <summary>
        /// Small element type for the extension tests; Secret carries [Internal] so the tests can
        /// check that such properties stay out of rows.
        /// </summary>
        public class Item
        {
            public int Number { get; set; }
            public string Text { get; set; }
            [Internal]
            public string Secret { get; set; }
        }

        private static List<Item> Items(params int[] numbers)
        {
            // Text follows the number (7 gives "t7"), so each cell can be matched to its item.
            return numbers.Select(n => new Item { Number = n, Text = "t" + n, Secret = "s" }).ToList();
        }

        // Serialized and read back the way MVC writes a JsonResult.
        private static Dictionary<string, object> Read(JsonResult result)
        {
            var serializer = new JavaScriptSerializer();
            // Arrays come back as object[] and integers as int, which is why the asserts compare
            // against int and object[] values.
            return (Dictionary<string, object>)serializer.DeserializeObject(serializer.Serialize(result.Data));
        }

        private static object[][] Cells(Dictionary<string, object> json)
        {
            // Keeps only each row's "cell" array and drops its "id".
            return ((object[])json["rows"]).Select(r => (object[])((Dictionary<string, object>)r)["cell"]).ToArray();
        }

        [Fact]
        public void IndexServesTheRequestedPageOfUsersAsJqGridJson()
        {
            var json = Read((JsonResult)new UserController().Index("Name", "desc", 3, 10));

            // 27 users at 10 per page give pages of 10, 10 and 7, so page 3 holds the last 7
            // names.
            Assert.Equal(3, json["page"]);
            Assert.Equal(27, json["records"]);
            Assert.Equal(3, json["total"]);
            var cells = Cells(json);
            Assert.Equal(new[] { "f", "e", "demo", "d", "c", "b", "a" }, cells.Select(c => (string)c[1]));
            foreach (var cell in cells)
            {
                Assert.Equal(3, cell.Length);
                Assert.True(Guid.TryParse((string)cell[0], out _));
                // Each cell is ID, name and an address built from the name.
                Assert.Equal(cell[1] + "@mail.example", cell[2]);
            }
        }

        [Fact]
        public void OrdersAscendingForAscInAnyCaseAndDescendingOtherwise()
        {
            var items = Items(2, 3, 1);
            Assert.Equal(new[] { 1, 2, 3 }, items.GetQueryable("Number", "ASC", 1, 10).Select(x => x.Number));
            // Only "asc", in any case, sorts ascending; "up" falls through to descending.
            Assert.Equal(new[] { 3, 2, 1 }, items.GetQueryable("Number", "up", 1, 10).Select(x => x.Number));

            var users = Enumerable.Range(0, 5).Select(_ => new User { ID = Guid.NewGuid() }).ToList();
            Assert.Equal(users.Select(u => u.ID).OrderBy(id => id), users.GetQueryable("ID", "asc", 1, 10).Select(u => u.ID));
        }

        [Fact]
        public void SidxThatNamesNoPropertyKeepsTheListOrder()
        {
            // Neither an unknown sidx nor a null one throws, and both leave the list order
            // unchanged.
            Assert.Equal(new[] { 2, 3, 1 }, Items(2, 3, 1).GetQueryable("Nope", "desc", 1, 10).Select(x => x.Number));
            Assert.Equal(new[] { 2, 3, 1 }, Items(2, 3, 1).GetQueryable(null, "asc", 1, 10).Select(x => x.Number));
        }

        [Theory]
        [InlineData(27, 3)]
        [InlineData(20, 2)]
        public void PageCountRoundsUp(int records, int total)
        {
            // 27 rows at 10 per page round up to 3; 20 divides evenly to 2.
            var json = Read(Items(Enumerable.Range(1, records).ToArray()).GetJson("Number", "asc", 1, 10, JsonRequestBehavior.AllowGet));
            Assert.Equal(total, json["total"]);
        }

        [Fact]
        public void ZeroRowsLeavesDataNull()
        {
            // A page size of 0 yields a result with no data rather than an empty grid.
            Assert.Null(Items(1, 2).GetJson("Number", "asc", 1, 0, JsonRequestBehavior.AllowGet).Data);
        }

        [Fact]
        public void WithoutFieldsRowsCarryEveryPropertyButInternalOnes()
        {
            var json = Read(Items(7).GetJson("Number", "asc", 1, 10, JsonRequestBehavior.AllowGet));
            // Number is sent as the string "7", and Secret is dropped.
            Assert.Equal(new object[] { "7", "t7" }, Cells(json).Single());

            Assert.Throws<InvalidOperationException>(() => Items(7).GetJson("Number", "asc", 1, 10, JsonRequestBehavior.AllowGet, "Nope"));
        }

        [Fact]
        public void RowIdsRestartAtZeroOnEveryPage()
        {
            var json = Read(Items(1, 2, 3, 4).GetJson("Number", "asc", 2, 2, JsonRequestBehavior.AllowGet, "Number"));
            var rows = ((object[])json["rows"]).Cast<Dictionary<string, object>>();
            // Ids count within the page, so page 2 starts at 0 again while its cells hold items 3
            // and 4.
            Assert.Equal(new object[] { 0, 1 }, rows.Select(r => r["id"]));
            Assert.Equal(new object[] { "3", "4" }, Cells(json).Select(c => c[0]));
        }
    }
}
