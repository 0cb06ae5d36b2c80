/*
 * Serves a fixed list of users as paged, sorted JSON rows for a jqGrid table. UserController.Index
 * builds the list and hands it to JqGridHelper.GetJson. GetJson calls
 * DataPagingHelper.GetQueryable, which sorts by the property named in sidx and then cuts out one
 * page. GetJson then turns that page into rows of string cells. The page count is worked out from
 * the size of the whole source, not the page.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Collections.Generic;
using System.Reflection;

namespace jqGridSample.Controllers
{
    public class UserController : Controller
    {
        /// <summary>
        /// page and rows are non-nullable, so a request missing either fails in model binding. An
        /// sidx that names no User property leaves the users unsorted. The list is rebuilt per
        /// request, so every ID is a new Guid each call.
        /// </summary>
        public ActionResult Index(string sidx, string sord, int page, int rows)
        {
            // There are 27 users here: "demo" plus "a" to "z". With rows = 10 that makes three
            // pages, the last holding seven users.
            List<User> users = new List<User>
            {
                new User { ID = Guid.NewGuid(), Name = "demo", Mail = "demo@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "a", Mail = "a@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "b", Mail = "b@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "c", Mail = "c@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "d", Mail = "d@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "e", Mail = "e@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "f", Mail = "f@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "g", Mail = "g@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "h", Mail = "h@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "i", Mail = "i@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "j", Mail = "j@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "k", Mail = "k@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "l", Mail = "l@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "m", Mail = "m@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "n", Mail = "n@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "o", Mail = "o@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "p", Mail = "p@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "q", Mail = "q@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "r", Mail = "r@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "s", Mail = "s@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "t", Mail = "t@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "u", Mail = "u@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "v", Mail = "v@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "w", Mail = "w@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "x", Mail = "x@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "y", Mail = "y@mail.example", Password = "abcdefg" },
                new User { ID = Guid.NewGuid(), Name = "z", Mail = "z@mail.example", Password = "abcdefg" }
            };

            // Only ID, Name and Mail are sent, so Password never reaches the JSON. AllowGet is
            // needed because MVC otherwise refuses to return JSON to a GET request.
            return JqGridHelper.GetJson<User>(users,
             sidx, sord, page, rows, JsonRequestBehavior.AllowGet, new string[] { "ID", "Name", "Mail" });
        }
    }

    public static class DataPagingHelper
    {
        /// <summary>
        /// Wraps the list as an in-memory IQueryable so that lists and queryables share one paging
        /// path.
        /// </summary>
        public static IQueryable<T> GetQueryable<T>(this IList<T> list, string sidx, string sord, int page, int rows)
        {
            return list.AsQueryable<T>().GetQueryable(sidx, sord, page, rows);
        }

        /// <summary>
        /// page is 1-based. sord must not be null, because it is lowercased before comparing.
        /// </summary>
        public static IQueryable<T> GetQueryable<T>(this IQueryable<T> queriable, string sidx, string sord, int page, int rows)
        {
            // Only "asc" in any letter case sorts ascending. Every other non-null value, including
            // an empty string, sorts descending.
            var data = ApplyOrder<T>(queriable, sidx, sord.ToLower() == "asc");
            // Skips the earlier pages. For example, page 3 with rows 10 skips 20 users and takes
            // up to 10, which gives the last 7 of the 27.
            return data.Skip((page - 1) * rows).Take(rows);
        }

        private static IOrderedQueryable<T> ApplyOrder<T>(IQueryable<T> queriable, string property, bool isASC)
        {
            // The lookup is case-sensitive. An empty, missing or unknown sidx gives null, and the
            // rows keep their order.
            PropertyInfo propertyinfo = typeof(T).GetProperty(property ?? "");
            if (propertyinfo == null)
            {
                // A constant key still yields the IOrderedQueryable the return type needs. The
                // in-memory OrderBy is stable, so equal keys keep their input order.
                return queriable.OrderBy(x => 0);
            }
            // Builds the lambda x => x.Property at runtime. The property's type is only known
            // through reflection here.
            System.Linq.Expressions.ParameterExpression xParam = System.Linq.Expressions.Expression.Parameter(typeof(T), "x");
            System.Linq.Expressions.Expression propExpression = System.Linq.Expressions.Expression.Property(xParam, propertyinfo);
            // The key type must be the property's real type, such as Guid for ID, so the generic
            // OrderBy call matches it.
            Type funcType = typeof(Func<,>).MakeGenericType(typeof(T), propertyinfo.PropertyType);
            System.Linq.Expressions.LambdaExpression lambdaExp = System.Linq.Expressions.Expression.Lambda(funcType, propExpression, xParam);
            string methodName = isASC ? "OrderBy" : "OrderByDescending";
            // Picks the two-argument overload, source plus key selector, and skips the one that
            // also takes a comparer. Single throws if the filter ever matches no method or more
            // than one.
            return (IOrderedQueryable<T>)typeof(Queryable).GetMethods().Single(
                method => method.Name == methodName
                        && method.IsGenericMethodDefinition
                        && method.GetGenericArguments().Length == 2
                        && method.GetParameters().Length == 2)
                .MakeGenericMethod(typeof(T), propertyinfo.PropertyType)
                .Invoke(null, new object[] { queriable, lambdaExp });
        }
    }

    public static class JqGridHelper
    {
        /// <summary>
        /// Converts the list to an in-memory queryable and forwards to the IQueryable overload.
        /// </summary>
        public static JsonResult GetJson<T>(this IList<T> datas, string sidx, string sord, int page, int rows, JsonRequestBehavior behavior, params string[] fields)
        {
            return datas.AsQueryable<T>().GetJson<T>(sidx, sord, page, rows, behavior, fields);
        }

        /// <summary>
        /// An empty fields array makes GetJsonData fall back to all public properties not marked
        /// Internal.
        /// </summary>
        public static JsonResult GetJson<T>(this IQueryable<T> queriable, string sidx, string sord, int page, int rows, JsonRequestBehavior behavior, params string[] fields)
        {
            IQueryable<T> queryData = queriable.GetQueryable(sidx, sord, page, rows);

            JsonResult jsonResult = new JsonResult();
            jsonResult.JsonRequestBehavior = behavior;
            // When rows is 0, Data is never set, so no grid payload is produced.
            if (rows != 0)
            {
                // Rounds the division up. 27 / 10 = 2.7 becomes 3 pages, while 20 / 10 = 2 stays
                // 2.
                decimal pageCount = (decimal)queriable.Count() / rows;
                pageCount = pageCount == (int)pageCount ? pageCount : (int)pageCount + 1;
                object[] jsonData = GetJsonData<T>(queryData, fields);
                // Lays out the data as page, records, total and rows, the shape jqGrid reads.
                // records is the total count of the source, not of this page.
                jsonResult.Data = new
                {
                    page = page,
                    records = queriable.Count(),
                    total = (int)pageCount,
                    rows = jsonData
                };
            }
            return jsonResult;
        }

        private static object[] GetJsonData<T>(IQueryable<T> queriable, params string[] fields)
        {
            // Names are matched against public instance properties only, so a non-public property
            // can never become a column.
            PropertyInfo[] piArray = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            T[] array = queriable.ToArray();
            object[] result = new object[array.Length];
            if (fields.Length == 0)
            {
                // Passing false means inherited Internal attributes are not checked on each
                // property.
                fields = Array.ConvertAll<PropertyInfo, string>(piArray.Where(x => x.GetCustomAttributes(typeof(InternalAttribute), false).Length == 0).ToArray(), p => { return p.Name; });
            }
            for (int i = 0; i < array.Length; i++)
            {
                object[] cellValues = new object[fields.Length];
                for (int j = 0; j < fields.Length; j++)
                {
                    // The match is case-sensitive, and First throws if a field names no public
                    // property of T.
                    PropertyInfo pi = piArray.First(x => x.Name == fields[j]);
                    object objValue = pi.GetValue(array[i], null);
                    // Every cell becomes a string, so a Guid is sent in text form. A null value
                    // becomes an empty string.
                    cellValues[j] = objValue != null ? objValue.ToString() : "";
                }
                // id is the row's position within this page and starts at 0 on every page. It is
                // not the user's ID.
                result[i] = new { id = i, cell = cellValues };
            }

            return result;
        }
    }
}
