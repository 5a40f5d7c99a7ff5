// Stand-in for Nancy: only what this project calls. Views are not rendered.
namespace Nancy.ViewEngines
{
    public class DefaultViewRenderer
    {
        public DefaultViewRenderer(IViewFactory factory)
        {
        }
    }
}
