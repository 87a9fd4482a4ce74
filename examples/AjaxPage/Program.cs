using System;
using System.IO;
using System.Web;
using Ninject.Integration.AjaxPro;

namespace AjaxPageExample
{
    /// <summary>
    /// A page whose method an ajax host calls out of band.
    /// </summary>
    public class OrderPage : AjaxPageBase
    {
        public string DescribeRequest()
        {
            return string.Format("ajax call: {0}, url: {1}, id: {2}", IsAjaxCall, Context.Request.Url, Context.Request.QueryString["id"]);
        }
    }

    public static class Program
    {
        /// <summary>
        /// Does the ajax host's part: builds the request's context, hands it to the page, then calls the page's method.
        /// </summary>
        public static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : "http://localhost/orders.aspx?id=42";
            var uri = new Uri(url);
            var context = new HttpContext(new HttpRequest(uri.AbsolutePath.TrimStart('/'), uri.GetLeftPart(UriPartial.Path), uri.Query.TrimStart('?')),
                new HttpResponse(new StringWriter()));

            var page = new OrderPage();
            page.InitializeContext(context);
            Console.WriteLine(page.DescribeRequest());
        }
    }
}
