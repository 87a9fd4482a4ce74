namespace Ninject.Integration.AjaxPro
{
    using global::Ninject.Framework.Web;
    using System.Web;

    /// <summary>
    /// Wraps a page handler but allows to take the context from the outside and so avoiding request ressource initialization.
    /// </summary>
    public abstract class AjaxPageBase : PageBase
    {
        private HttpContext _context;

        /// <summary>
        /// Returns <see langword="true"/> if this is an out of band processing.
        /// </summary>
        public bool IsAjaxCall
        {
            // True only after InitializeContext received a non-null context.
            get { return !(this._context == null); }
        }

        /// <summary>
        /// Returns the context ressource. Simply returns the <see cref="AjaxPageBase._context"/> if defined for an ajax call.
        /// </summary>
        protected override HttpContext Context
        {
            // Falls back to the page's own context when InitializeContext has not run, so normal
            // page requests still work.
            get { return this._context ?? base.Context; }
        }

        /// <summary>
        /// Initializes the ajax context by taking an outside context and and starting the request ressources.
        /// </summary>
        /// <param name="context">The context to use for this processing session.</param>
        public void InitializeContext(HttpContext context)
        {            
            this._context = context;
            // The context must be assigned before RequestActivation, so the overridden Context
            // already returns the outside context while the request resources start up.
            this.RequestActivation();
        }
    }
}
