/*
 * Defines the controller action that renders the default Home page view.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace jqGridSample.Controllers
{
    public class HomeController : Controller
    {
        // GET: /Home/

        public ActionResult Index()
        {
            // With no view name given, MVC looks for a view named after the action, Index, in the
            // Home views folder.
            return View();
        }
    }
}
