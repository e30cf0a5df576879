<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Register Assembly="QuickLaunch" Namespace="Lorlevo.SPS2010.WebParts.QuickLaunch" TagPrefix="ql" %>
<%@ Register Assembly="Example" Namespace="QuickLaunchExample" TagPrefix="host" %>
<script runat="server">
    // The page's site, as SharePoint's SPContext gives it.
    static readonly SPWeb Web = new SPWeb("http://localhost/");
    protected void Page_PreInit(object sender, EventArgs e) { SPContext.Current = new SPContext(Web); }
</script>
<!DOCTYPE html>
<html>
<head><title>Quick Launch</title></head>
<body>
<form runat="server">
    <%-- The part's properties stand in for SharePoint's tool pane: change them here. --%>
    <host:PartZone runat="server">
        <ql:QuickLaunch ID="Launcher" runat="server" LauncherStyle="CustomWithStandard"
            StandardButtonsSet="OfficePro" ButtonStyle="ImageAndCaption" ImageSize="size_32x32"
            ButtonsInRow="20" SiteURL="" SettingsURL="Quick Launch Settings" FilterByAudience="false" />
    </host:PartZone>
</form>
</body>
</html>
