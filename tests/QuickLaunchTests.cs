/*
 * Tests for the QuickLaunch web part: a subclass renders the part's child controls to a string,
 * and a regular expression picks attribute values out of that HTML. A test that needs a site first
 * calls Site, which builds an in-memory SPWeb and makes it SPContext.Current, so the part reads
 * its settings list from there; this must happen before the part renders. SettingsList builds a
 * list with the shared columns, optionally leaving some out, and AddItem fills it. The tests then
 * compare runapp, src, alt and startin values, or look for the part's error text.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Lorlevo.SPS2010.WebParts.QuickLaunch;
using Microsoft.SharePoint;
using Xunit;

public class QuickLaunchTests
{
    // The part as a host uses it; a licensed one starts behind the licence check.
    class Part : QuickLaunch
    {
        /// <summary>
        /// With licensed left false, neither ViewState flag is set, and the first test expects that
        /// part to report an expired trial and render no buttons.
        /// </summary>
        public Part(bool licensed = true)
        {
            if (!licensed) return;
            ViewState["TRIAL"] = false;
            ViewState["TRIALEXPIRED"] = false;
        }
        /// <summary>
        /// EnsureChildControls builds the controls before the lookup; SingleOrDefault gives null
        /// when no table was built and throws if there are two.
        /// </summary>
        public HtmlTable Bar { get { EnsureChildControls(); return Controls.OfType<HtmlTable>().SingleOrDefault(); } }
        /// <summary>
        /// Only the child controls are rendered, not the part itself, so the HTML holds just the
        /// bar or a message.
        /// </summary>
        public string Html()
        {
            EnsureChildControls();
            StringWriter text = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(text);
            foreach (Control control in Controls) control.RenderControl(writer);
            return text.ToString();
        }
        public string[] RunApps() { return Values(Html(), "runapp"); }
    }

    // Rendering takes an image's src out of its attributes, so each test reads one rendering.
    static string[] Values(string html, string attribute)
    {
        // The leading space keeps a longer attribute name that merely ends in the same word from
        // matching. Since [^"]* allows no raw quote, quoted paths must come out entity-encoded,
        // and HtmlDecode turns them back: runapp="&quot;winword&quot;" gives "winword" with its
        // quotes.
        return Regex.Matches(html, " " + attribute + "=\"([^\"]*)\"").Cast<Match>()
            .Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
    }

    /// <summary>
    /// Order matters: the test at 370 checks only the first ten, leaving out Target Audiences.
    /// </summary>
    static readonly string[] Columns = { "Alternative Text", "Application Launch Path", "Start In", "Application Parameters",
        "Order Number", "Image 16", "Image 32", "Image 64", "Image 128", "Image 256", "Target Audiences" };

    /// <summary>
    /// SPWeb's registry is static and keyed by URL, so a second web with the same URL replaces the
    /// first; each test therefore uses its own URL.
    /// </summary>
    static SPWeb Site(string url)
    {
        SPWeb web = new SPWeb(url);
        SPContext.Current = new SPContext(web);
        return web;
    }

    /// <summary>
    /// Lists.Add returns the new list's id, which is then looked up by Guid; only Order Number is
    /// numeric, all other columns are text.
    /// </summary>
    static SPList SettingsList(SPWeb web, string name, params string[] without)
    {
        SPList list = web.Lists[web.Lists.Add(name, name, SPListTemplateType.GenericList)];
        foreach (string column in Columns.Except(without))
            list.Fields.Add(column, column == "Order Number" ? SPFieldType.Number : SPFieldType.Text, false);
        return list;
    }

    /// <summary>
    /// Target Audiences stays unset when audiences is null, so the part sees no audience for that
    /// item.
    /// </summary>
    static void AddItem(SPList list, string title, string path, double order, string audiences = null)
    {
        SPListItem item = list.Items.Add();
        item["Title"] = title;
        item["Application Launch Path"] = path;
        item["Order Number"] = order;
        if (audiences != null) item["Target Audiences"] = audiences;
        item.Update();
    }

    [Fact]
    public void WithoutSignatureFileTheTrialHasExpired()
    {
        Part part = new Part(licensed: false);
        Assert.Contains("Trial version expired!", part.Html());
        Assert.Empty(part.RunApps());
    }

    [Theory]
    [InlineData(QuickLaunch.enStandardButtons.OfficeBasic, "winword excel outlook")]
    [InlineData(QuickLaunch.enStandardButtons.OfficeStandard, "winword excel outlook powerpnt")]
    [InlineData(QuickLaunch.enStandardButtons.OfficePro, "winword excel outlook powerpnt mspub onenote")]
    [InlineData(QuickLaunch.enStandardButtons.OfficeFull, "winword excel outlook powerpnt mspub onenote visio winproj")]
    public void StandardSetsLaunchTheirPrograms(QuickLaunch.enStandardButtons set, string programs)
    {
        Part part = new Part { StandardButtonsSet = set, ImageSize = QuickLaunch.enImageSize.size_32x32 };
        string html = part.Html();
        Assert.Equal(programs.Split(' ').Select(p => "\"" + p + "\""), Values(html, "runapp"));
        // Index 1 is the second button, Excel, whose image name carries the chosen size, 32.
        Assert.EndsWith("/QuickLaunch/resources/excel32.jpg", Values(html, "src")[1]);
    }

    [Fact]
    public void ButtonStyleAndImageSizeShapeEachButton()
    {
        // The first rendering shows both images and captions, so the default button style has
        // both.
        Part part = new Part { ImageSize = QuickLaunch.enImageSize.size_64x64 };
        string html = part.Html();
        Assert.EndsWith("word64.jpg", Values(html, "src")[0]);
        Assert.Contains(">Word</td>", html);
        part.ButtonStyle = QuickLaunch.enButtonStyle.ImageOnly;
        html = part.Html();
        // Three images means three buttons, the size of the default standard set.
        Assert.Equal(3, Values(html, "src").Length);
        Assert.DoesNotContain(">Word</td>", html);
        part.ButtonStyle = QuickLaunch.enButtonStyle.CaptionOnly;
        html = part.Html();
        Assert.Empty(Values(html, "src"));
        Assert.Contains(">Word</td>", html);
    }

    [Fact]
    public void ButtonsInRowStartsNewRows()
    {
        Part part = new Part { StandardButtonsSet = QuickLaunch.enStandardButtons.OfficePro, ButtonsInRow = 4 };
        // OfficePro has six buttons; with four in a row the bar has a row of 4 cells and a row of
        // 2.
        Assert.Equal(new[] { 4, 2 }, part.Bar.Rows.Cast<HtmlTableRow>().Select(r => r.Cells.Count));
    }

    [Fact]
    public void PropertyChangedAfterBuildingRebuildsTheBar()
    {
        Part part = new Part();
        Assert.Equal(3, part.RunApps().Length);
        part.StandardButtonsSet = QuickLaunch.enStandardButtons.OfficeFull;
        Assert.Equal(8, part.RunApps().Length);
        // A single child control proves that rebuilding replaced the old table instead of adding a
        // second one.
        Assert.Single(part.Controls);
    }

    [Fact]
    public void CustomButtonsComeFromTheSettingsListInOrder()
    {
        SPList list = SettingsList(Site("http://custom"), "Quick Launch Settings");
        AddItem(list, "Notes", "notepad", 3);
        AddItem(list, "Paint", "mspaint", 1);
        SPListItem item = list.Items.Add();
        item["Title"] = "Shell";
        item["Application Launch Path"] = "cmd";
        item["Application Parameters"] = " /k dir";
        item["Start In"] = "%TEMP%";
        item["Alternative Text"] = "Command prompt";
        item["Image 16"] = "/images/cmd16.jpg, Command prompt";
        // An int is stored as a double by the number column, the same as AddItem's values.
        item["Order Number"] = 1;
        item.Update();

        Part part = new Part { LauncherStyle = QuickLaunch.enLauncherStyle.CustomWithStandard };
        string html = part.Html();
        // Standard buttons come first, then custom ones by Order Number; Paint and Shell share
        // order 1 and keep the order they were added in, and Shell's parameters follow its quoted
        // path.
        Assert.Equal(new[] { "\"winword\"", "\"excel\"", "\"outlook\"", "\"mspaint\"", "\"cmd\" /k dir", "\"notepad\"" }, Values(html, "runapp"));
        // The image value holds a URL, a comma and a description; only the URL is expected as src.
        // With ImageSize unset, Image 16 is the column read, and Notes has no image, so the last
        // src is Shell's.
        Assert.Equal("/images/cmd16.jpg", Values(html, "src").Last());
        // Index 4 is the fifth button, Shell: three standard buttons, then Paint.
        Assert.Equal("Command prompt", Values(html, "alt")[4]);
        Assert.Equal("%TEMP%", Values(html, "startin")[4]);
        Assert.Contains(">Shell</td>", html);

        part.LauncherStyle = QuickLaunch.enLauncherStyle.CustomOnly;
        // CustomOnly drops the standard buttons, leaving the three list items.
        Assert.Equal(3, part.RunApps().Length);
    }

    [Fact]
    public void WebAddressIsLaunchedUnquoted()
    {
        SPList list = SettingsList(Site("http://web-address"), "Quick Launch Settings");
        AddItem(list, "Intranet", "HTTP://intranet/home", 1);
        AddItem(list, "Notes", "notepad", 2);
        Part part = new Part { LauncherStyle = QuickLaunch.enLauncherStyle.CustomOnly };
        // The path starts with upper-case HTTP yet is left unquoted, so the web-address check
        // ignores case.
        Assert.Equal(new[] { "HTTP://intranet/home", "\"notepad\"" }, part.RunApps());
    }

    [Fact]
    public void MissingSettingsListIsCreatedWithCalculator()
    {
        SPWeb web = Site("http://new-site");
        Part part = new Part { LauncherStyle = QuickLaunch.enLauncherStyle.CustomOnly, ImageSize = QuickLaunch.enImageSize.size_128x128 };
        string html = part.Html();
        // With no settings list at the site, the part creates one holding a single Calculator
        // item, shown at the requested 128 size.
        Assert.Equal(new[] { "\"calc\"" }, Values(html, "runapp"));
        Assert.EndsWith("/QuickLaunch/resources/Calc128.jpg", Values(html, "src")[0]);
        SPList list = web.Lists["Quick Launch Settings"];
        Assert.False(list.OnQuickLaunch);
        // The created list stays off the quick launch and has every column except Target
        // Audiences.
        Assert.All(Columns.Take(10), column => Assert.True(list.Fields.ContainsField(column)));
        Assert.Contains("Image 256", list.DefaultView.ViewFields);
    }

    [Fact]
    public void SettingsListWithoutStartInGetsTheColumn()
    {
        SPList list = SettingsList(Site("http://old-list"), "Quick Launch Settings", "Start In");
        AddItem(list, "Notes", "notepad", 1);
        Part part = new Part { LauncherStyle = QuickLaunch.enLauncherStyle.CustomOnly };
        // An old list lacking Start In still renders, and afterwards the column exists and is in
        // the default view.
        Assert.Equal(new[] { "\"notepad\"" }, part.RunApps());
        Assert.True(list.Fields.ContainsField("Start In"));
        Assert.Contains("Start In", list.DefaultView.ViewFields);
    }

    [Fact]
    public void SettingsComeFromAnotherSiteAndList()
    {
        AddItem(SettingsList(new SPWeb("http://other"), "Tools"), "Notes", "notepad", 1);
        SPWeb current = Site("http://current");
        // The site URL has spaces around it and is still found, so the part trims it.
        Part part = new Part { LauncherStyle = QuickLaunch.enLauncherStyle.CustomOnly, SiteURL = " http://other ", SettingsURL = "Tools" };
        Assert.Equal(new[] { "\"notepad\"" }, part.RunApps());

        part.SiteURL = "http://nowhere";
        Assert.Contains("Site is not found. Check property 'Settings Site URL'", part.Html());
        part.SiteURL = "http://other";
        part.SettingsURL = "Missing";
        Assert.Contains("Settings list is not found. Check properties 'Settings Site URL' and 'Settings List Name'", part.Html());
        part.SettingsURL = "Quick Launch Settings";
        Assert.Contains("Settings list is not found.", part.Html());
        // A missing list at the other site gives the error; the test also checks that no settings
        // list was created at the current site.
        Assert.Throws<ArgumentException>(() => current.Lists["Quick Launch Settings"]);
    }

    [Fact]
    public void MissingColumnIsNamed()
    {
        SPList list = SettingsList(Site("http://no-image"), "Quick Launch Settings", "Image 32");
        AddItem(list, "Notes", "notepad", 1);
        Part part = new Part { LauncherStyle = QuickLaunch.enLauncherStyle.CustomOnly, ImageSize = QuickLaunch.enImageSize.size_32x32 };
        Assert.Contains("Field 'Image 32' is not found in Quick Launch Settings List", part.Html());
        // When a required image column is missing, the part names it and renders no buttons.
        Assert.Empty(part.RunApps());
    }

    [Fact]
    public void FilterByAudienceShowsTheUsersItems()
    {
        SPList list = SettingsList(Site("http://audiences"), "Quick Launch Settings");
        AddItem(list, "Everyone", "everyone", 1);
        // An audience value made only of separators counts as no audience, so everyone sees the
        // item.
        AddItem(list, "Separators", "separators", 2, ";;;;");
        AddItem(list, "Sales", "sales", 3, "Sales;;;;");
        AddItem(list, "Finance", "finance", 4, "Finance,Board;;;;");
        // The current principal holds only the Sales role, so the Finance item, meant for Finance
        // or Board, is hidden.
        Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("ann"), new[] { "Sales" });
        Part part = new Part { LauncherStyle = QuickLaunch.enLauncherStyle.CustomOnly, FilterByAudience = true };
        Assert.Equal(new[] { "\"everyone\"", "\"separators\"", "\"sales\"" }, part.RunApps());

        part.AudienceColumn = "Readers";
        // Naming a column the list lacks gives a message instead of buttons.
        Assert.Contains("Audience column Readers is not found", part.Html());
    }
}
