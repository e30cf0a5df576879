// Stand-in for SharePoint Server 2010's audiences, part of the host program that can't be had here.
// An audience is taken to be a role of the current user's principal.
using System;
using System.Security.Principal;
using System.Threading;
using System.Web;

namespace Microsoft.Office.Server.UserProfiles { }

namespace Microsoft.Office.Server.WebControls
{
    // The audiences of the current user.
    public class AudienceLoader
    {
        internal IPrincipal User { get; private set; }
        public static AudienceLoader GetAudienceLoader()
        {
            HttpContext context = HttpContext.Current;
            return new AudienceLoader { User = context != null && context.User != null ? context.User : Thread.CurrentPrincipal };
        }
    }
}

namespace Microsoft.Office.Server.Audience
{
    using Microsoft.Office.Server.WebControls;

    public static class AudienceManager
    {
        // True when the value names no audience, else when the user is in one of the audiences it names.
        public static bool IsCurrentUserInAudienceOf(AudienceLoader loader, string audienceFieldValue, bool needValidation)
        {
            bool named = false;
            foreach (string audience in (audienceFieldValue ?? "").Split(',', ';'))
            {
                string name = audience.Trim();
                if (name == "") continue;
                named = true;
                if (loader.User != null && loader.User.IsInRole(name)) return true;
            }
            return !named;
        }
    }
}
