// Stand-in for Ninject's web integration (Ninject.Framework.Web), which no registry serves: a page base class with
// the RequestActivation() that AjaxPageBase calls. It starts the request's resources by recording the context the
// page sees at that moment; there is no kernel to inject from.
using System.Web;
using System.Web.UI;

namespace Ninject.Framework.Web
{
    public class PageBase : Page
    {
        /// <summary>The context the request resources were started with, or null before activation.</summary>
        public HttpContext ActivatedContext { get; private set; }

        protected virtual void RequestActivation()
        {
            ActivatedContext = Context;
        }
    }
}
