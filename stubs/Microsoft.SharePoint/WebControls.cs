// Stand-in for SharePoint Server: the application page base and the query string decoding that pages use.
using System.Web;

namespace Microsoft.SharePoint.WebControls {
    public class LayoutsPageBase : System.Web.UI.Page { }
}

namespace Microsoft.SharePoint.Utilities {
    public static class SPHttpUtility {
        public static string UrlKeyValueDecode(string keyOrValueToDecode) {
            return HttpUtility.UrlDecode(keyOrValueToDecode);
        }
    }
}
