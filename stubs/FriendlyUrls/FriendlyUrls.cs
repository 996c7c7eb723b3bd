// Stand-in for the Microsoft.AspNet.FriendlyUrls package, which no registry serves here.
// Manage.aspx.cs only imports its two namespaces and calls nothing of them, so each holds one empty type.
namespace Microsoft.AspNet.FriendlyUrls
{
    public static class FriendlyUrl
    {
    }
}

namespace Microsoft.AspNet.FriendlyUrls.Resolvers
{
    public class WebFormsFriendlyUrlResolver
    {
    }
}
