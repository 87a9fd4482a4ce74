/*
 * Tests AjaxPageBase: after InitializeContext the page counts as an Ajax call and uses the given
 * context for both Context and ActivatedContext; otherwise it uses HttpContext.Current.
 */
using System.IO;
using System.Web;
using Xunit;

namespace Ninject.Integration.AjaxPro.Tests
{
    public class AjaxPageBaseTests
    {
        /// <summary>
        /// Exposes the protected Context property so the tests can compare it.
        /// </summary>
        private class TestPage : AjaxPageBase
        {
            public HttpContext CurrentContext { get { return Context; } }
        }

        [Fact]
        public void InitializeContextMakesAnAjaxCallWithThatContextInPlaceForActivation()
        {
            var context = new HttpContext(new HttpRequest("page.aspx", "http://localhost/page.aspx", "id=7"), new HttpResponse(new StringWriter()));
            var page = new TestPage();
            Assert.False(page.IsAjaxCall);

            page.InitializeContext(context);

            Assert.True(page.IsAjaxCall);
            Assert.Same(context, page.CurrentContext);
            Assert.Same(context, page.ActivatedContext);
        }

        [Fact]
        public void WithoutInitializeContextThePageUsesItsOwnContext()
        {
            var own = new HttpContext(new HttpRequest("page.aspx", "http://localhost/page.aspx", ""), new HttpResponse(new StringWriter()));
            var page = new TestPage();
            HttpContext.Current = own;
            try
            {
                Assert.False(page.IsAjaxCall);
                Assert.Same(own, page.CurrentContext);
            }
            finally
            {
                // Resetting the static HttpContext.Current in finally keeps this context from
                // leaking into other tests.
                HttpContext.Current = null;
            }
        }
    }
}
