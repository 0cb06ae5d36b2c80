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
        [Fact]
        public void IndexServesTheRequestedPageOfUsersAsJqGridJson()
        {
            var result = (JsonResult)new UserController().Index("Name", "desc", 3, 10);
            // Serialized and read back the way MVC writes a JsonResult.
            var serializer = new JavaScriptSerializer();
            var json = (Dictionary<string, object>)serializer.DeserializeObject(serializer.Serialize(result.Data));

            Assert.Equal(3, json["page"]);
            Assert.Equal(27, json["records"]);
            Assert.Equal(3, json["total"]);
            var rows = ((object[])json["rows"]).Cast<Dictionary<string, object>>().ToArray();
            Assert.Equal(new[] { "f", "e", "demo", "d", "c", "b", "a" },
                rows.Select(r => (string)((object[])r["cell"])[1]));
            foreach (var row in rows)
            {
                var cell = (object[])row["cell"];
                Assert.Equal(3, cell.Length);
                Assert.Equal(cell[1] + "@mail.example", cell[2]);
                Assert.Matches("^[0-9a-f]{8}-", (string)cell[0]);
            }
        }
    }
}
