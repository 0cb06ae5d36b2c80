/*
 * Sets up the MVC application at startup: it registers areas, a global error filter and the URL
 * routes. Application_Start runs the three steps in order, once per application start.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace jqGridSample
{
    // Note: For instructions on enabling IIS6 or IIS7 classic mode, 
    // visit http://go.microsoft.com/?LinkId=9394801

    public class MvcApplication : System.Web.HttpApplication
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            // Applied to every action, this shows the Error view for unhandled exceptions when
            // custom errors are on.
            filters.Add(new HandleErrorAttribute());
        }

        public static void RegisterRoutes(RouteCollection routes)
        {
            // Requests for .axd handler resources bypass MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // The root URL maps to Home.Index. A path such as /User/Index, with page, rows, sidx
            // and sord in the query string, reaches UserController.
            routes.MapRoute(
                "Default", // Route name
                "{controller}/{action}/{id}", // URL with parameters
                new { controller = "Home", action = "Index", id = UrlParameter.Optional } // Parameter defaults
            );

        }

        protected void Application_Start()
        {
            // Areas are registered first so their routes come before the default route added
            // below.
            AreaRegistration.RegisterAllAreas();

            RegisterGlobalFilters(GlobalFilters.Filters);
            RegisterRoutes(RouteTable.Routes);
        }
    }
}
