/*
 * Renders a SharePoint web part as a grid of launcher buttons, where each cell carries a command
 * line and a start folder that page script runs through a shell object when the cell is clicked.
 * CreateChildControls first checks a trial state cached in ViewState, then builds the outer table
 * and fills it through CreateButtons. CreateButtons adds cumulative sets of predefined buttons
 * and/or custom buttons read from a settings list, optionally filtered by audience and sorted by
 * an order number. Every button goes through CreateSingleButton, which shares the current row and
 * a per-row counter so rows wrap at ButtonsInRow. The PreRender handler registers the stylesheet
 * link and the script once per page, and every property setter rebuilds the controls when they
 * already exist.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using Microsoft.Office.Server.Audience;
using Microsoft.Office.Server.UserProfiles;

namespace Lorlevo.SPS2010.WebParts.QuickLaunch
{
    /// <summary>
    /// Hidden from the designer toolbox; the web part is added to pages through SharePoint, and all
    /// its configurable state lives in the personalizable properties below.
    /// </summary>
    [ToolboxItemAttribute(false)]
    public class QuickLaunch : System.Web.UI.WebControls.WebParts.WebPart
    {

        #region Properties
        /// <summary>
        /// Base URL for the stylesheet, the predefined button images and the images stored in the
        /// sample settings item, so all of these must be deployed under this one folder.
        /// </summary>
        private string imagePath = "/_wpresources/QuateTro/1.0.0.0__b53260305f33423e/QuateTro/QuickLaunch/resources/"; 
        /// <summary>
        /// CSS class names written into the markup; the three button classes below are also
        /// concatenated into the script text at PreRender, so renaming one changes both sides
        /// together.
        /// </summary>
        private string cssBar = "wsioBar";
        private string cssInnerTable = "wsioInnerTable";
        private string cssInnerImageCell = "wsioInnerImageCell";
        private string cssInnerImage = "wsioInnerImage";
        private string cssInnerButtonText = "wsioInnerButtonText";
        private string cssButton = "wsioButton";
        /// <summary>
        /// The script sets a button cell to this class on hover and on mouse release, to
        /// cssButtonPressed while pressed, and back to cssButton when the pointer leaves.
        /// </summary>
        private string cssButtonSelected = "wsioButtonSelected";
        private string cssButtonPressed = "wsioButtonPressed";
  
        /// <summary>
        /// Settings list title; CreateCustomButtons resets an empty value to this literal, and only
        /// this exact title with an empty SiteURL allows the list to be created automatically.
        /// </summary>
        private string mSettingsURL = "Quick Launch Settings";
        /// <summary>
        /// Column whose text value is passed to IsCurrentUserInAudienceOf when FilterByAudience is
        /// on; a missing or non-text column stops custom button creation with an error.
        /// </summary>
        private string mAudienceColumn = "Target Audiences";
        /// <summary>
        /// Empty means the settings list is read from the current web; otherwise this URL is opened
        /// as a separate site.
        /// </summary>
        private string mSiteURL = "";
        private bool mFilterByAudience = false;
        
        /// <summary>
        /// Null until CreateChildControls first runs, so every setter uses it to decide whether a
        /// rebuild is needed.
        /// </summary>
        protected HtmlTable tblMain;

        /// <summary>
        /// Row that CreateSingleButton appends cells to; CheckButtonsCount replaces it with a new
        /// row once it is full.
        /// </summary>
        protected HtmlTableRow wsioRow;
        /// <summary>
        /// Number of cells already in wsioRow; it is reset to zero whenever a new row starts.
        /// </summary>
        private int iCurrentCount;
        /// <summary>
        /// Wrap limit compared by equality in CheckButtonsCount; with the default 20, twenty-five
        /// buttons give one row of 20 and one of 5. With zero, an empty first row is added and all
        /// buttons then share one row; negative values never wrap.
        /// </summary>
        private int mButtonsInRow = 20;
        [WebBrowsable(true), Personalizable(true),
        Category("QuickLaunch"), WebDisplayName("Buttons in row"),
        WebDescription("Define how many buttons shown in the single row")]
        public int ButtonsInRow
        {
            get { return mButtonsInRow; }
            // Unlike the other setters, this one rebuilds even when the value is unchanged.
            set
            {
                mButtonsInRow = value;
                if (tblMain != null)
                {
                    // Controls must be cleared first because CreateChildControls appends a new
                    // table; without it the old table and any error labels would render alongside
                    // the new ones.
                    this.Controls.Clear();
                    CreateChildControls();
                }
            }
        }

        private enLauncherStyle mLauncherStyle = enLauncherStyle.Standard;
        [WebBrowsable(true), Personalizable(true),
        Category("QuickLaunch"), WebDisplayName("Quick Launch Style"),
        WebDescription("Define predefined or custom launcher style")]
        public enLauncherStyle LauncherStyle
        {
            get { return mLauncherStyle; }
            set
            {
                // Same pattern as all setters: store the value, then rebuild only if the controls
                // already exist, since a later CreateChildControls will read the new value anyway.
                if (value != mLauncherStyle)
                {
                    mLauncherStyle = value;
                    if (tblMain != null)
                    {
                        this.Controls.Clear();
                        CreateChildControls();
                    }
                }

            }
        }


        private enButtonStyle mButtonStyle = enButtonStyle.ImageAndCaption;
        [WebBrowsable(true), Personalizable(true),
        Category("QuickLaunch"), WebDisplayName("Button Style"),
        WebDescription("Select button style")]
        public enButtonStyle ButtonStyle
        {
            get { return mButtonStyle; }
            set
            {
                if (value != mButtonStyle)
                {
                    mButtonStyle = value;
                    if (tblMain != null)
                    {
                        this.Controls.Clear();
                        CreateChildControls();
                    }
                }
            }
        }


        private enImageSize mImageSize = enImageSize.size_16x16;
        [WebBrowsable(true), Personalizable(true),
        Category("QuickLaunch"), WebDisplayName("Image size"),
        WebDescription("Select image size")]
        public enImageSize ImageSize
        {
            get { return mImageSize; }
            set
            {
                if (value != mImageSize)
                {
                    mImageSize = value;
                    if (tblMain != null)
                    {
                        this.Controls.Clear();
                        CreateChildControls();
                    }
                }
            }
        }

        private enStandardButtons mStandardButtons = enStandardButtons.OfficeBasic;
        [WebBrowsable(true), Personalizable(true),
        Category("QuickLaunch"), WebDisplayName("Buttons set"),
        WebDescription("Select one of predefined buttons sets")]
        public enStandardButtons StandardButtonsSet
        {
            get { return mStandardButtons; }
            set
            {
                if (value != mStandardButtons)
                {
                    mStandardButtons = value;
                    if (tblMain != null)
                    {
                        this.Controls.Clear();
                        CreateChildControls();
                    }
                }
            }
        }
        [WebBrowsable(true),Personalizable(true),Category("QuickLaunch"),
        WebDisplayName("Filter By Audience"),WebDescription("Filter By Audience")]
        public bool FilterByAudience
        {
            get { return mFilterByAudience; }
            set
            {
                if (value != mFilterByAudience) 
                {
                    mFilterByAudience = value;
                    if (tblMain != null)
                    {
                        this.Controls.Clear();
                        CreateChildControls();
                    }
                }
            }
        }

        [WebBrowsable(true), Personalizable(true),Category("QuickLaunch"),
        WebDisplayName("Settings Site URL"), WebDescription("To use current site stay this field blank")]
        public string SiteURL
        {
            get { return mSiteURL; }
            set
            {
                // The comparison uses the untrimmed value, so " x " against a stored "x" still
                // counts as a change; a null value throws on Trim before anything is stored.
                if (value != mSiteURL)
                {
                    mSiteURL = value.Trim();
                    if (tblMain != null)
                    {
                        this.Controls.Clear();
                        CreateChildControls();
                    }
                }
            }
        }


        [WebBrowsable(true),Personalizable(true),Category("QuickLaunch"),
        WebDisplayName("Settings List Name"), 
        WebDescription("Settings List Name. To use default Quick Launch Settings")]
        public string SettingsURL
        {
            get { return mSettingsURL; }
            set
            {
                if (value != mSettingsURL)
                {
                    mSettingsURL = value.Trim();
                    if (tblMain != null)
                    {
                        this.Controls.Clear();
                        CreateChildControls();
                    }
                }
            }
        }
        [WebBrowsable(true),Personalizable(true),Category("QuickLaunch"),
        WebDisplayName("Audience Column Name"),
        WebDescription("Audience Column Name")]
        public string AudienceColumn
        {
            get { return mAudienceColumn; }
            set
            {
                if (value != mAudienceColumn)
                {
                    mAudienceColumn = value.Trim();
                    if (tblMain != null)
                    {
                        this.Controls.Clear();
                        CreateChildControls();
                    }
                }
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Script and stylesheet registration is tied to PreRender so it happens on every request,
        /// including postbacks where the child controls come back from a rebuild.
        /// </summary>
        public QuickLaunch()
        {
            this.PreRender += new System.EventHandler(QuickLaunch_PreRender);
            // All personalized properties, the settings list name and URL included, are written
            // out when the web part is exported.
            ExportMode = WebPartExportMode.All; 
        }
        #endregion


        #region Trial
        /// <summary>
        /// Both flags are filled by CheckLicense; CreateChildControls shows the expiry message only
        /// when both are true.
        /// </summary>
        private bool bTrial = false;
        private bool bTrialExpired = false;
        /// <summary>
        /// Reads the cached flags from ViewState if present, so only the first request of a page
        /// examines the file system. A missing file marks trial and expired, a file of exactly
        /// three bytes marks the full state, and any other size marks trial, expiring once the
        /// creation time plus 30 days falls before today. For example, a file created on the 1st is
        /// still valid on the 31st and expired on the 32nd.
        /// </summary>
        private void CheckLicense()
        {
            // Only the TRIAL key is tested, because both keys are always written together below.
            if (this.ViewState["TRIAL"] != null)
            {
                bTrial = (bool)this.ViewState["TRIAL"];
                bTrialExpired = (bool)this.ViewState["TRIALEXPIRED"];
            }
            else
            {
                try
                {
                    string strSignatureFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles)
                    + @"\Microsoft Shared\Web Server Extensions\14\template\images\edwqlen.jpg";
                    if (!System.IO.File.Exists(strSignatureFile))
                    {
                        bTrialExpired = true;
                        bTrial = true;
                        
                    }
                    else
                    {
                        System.IO.FileInfo fiSignature = new System.IO.FileInfo(strSignatureFile);
                        if (fiSignature.Length == 3)
                        {
                            bTrial = false;
                            bTrialExpired = false;
                        }
                        else 
                        {
                            bTrial = true;
                            bTrialExpired = (fiSignature.CreationTime.AddDays(30) < DateTime.Today);
                            
                        }
                    }
                }

                catch 
                {
                    bTrial = true;
                    bTrialExpired = false;
                }
                this.ViewState["TRIALEXPIRED"] = bTrialExpired;
                this.ViewState["TRIAL"] = bTrial;
            }
        }



        /// <summary>
        /// Appends a red label after whatever is already in Controls; nothing is removed, so
        /// buttons built before the error stay visible and several messages can stack up.
        /// </summary>
        private void ShowError(string errMessage)
        {
              
                Label lblError = new Label();
                lblError.ForeColor = System.Drawing.Color.Red;
                this.Controls.Add(lblError);
                lblError.Text = errMessage;
        }
        #endregion
                

        #region Rendering
        /// <summary>
        /// Both blocks are keyed by this type, so with several instances on one page the stylesheet
        /// and script are emitted only once.
        /// </summary>
        private void QuickLaunch_PreRender(object sender, EventArgs e)
        {
             if (!this.Page.ClientScript.IsClientScriptBlockRegistered
                    (this.GetType(), "QuickLaunchCssKey"))
            {
                // A link element is registered through the script-block API so that it is emitted
                // into the page alongside the script.
                string strQuickLaunchCssBlock =
                "<link rel='stylesheet' type='text/css'\r\n" +
                    "                    href=\"" + imagePath + "LorlevoQuickLaunch.css\"/>";
                this.Page.ClientScript.RegisterClientScriptBlock(
                    this.GetType(), "QuickLaunchCssKey", strQuickLaunchCssBlock);
            }
             if (!this.Page.ClientScript.IsClientScriptBlockRegistered
                    (this.GetType(), "QuickLaunchJS"))
            {
                string strQuickLaunchJSBlock =
                @"<script language='javascript' type='text/javascript' id='wsioLauncherJS'>
                function wsioLauncher_getButton(el)
                    {
                        var tmp;
                        tmp = el;
                        
                        while (el.getAttribute('wstype') != ""wsioButton"")
	                    {
	                        el = el.parentNode;  
                            if (el == null)
                    	     return null;
  
	                        if ((el.tagName != ""TR"") && (el.tagName != ""TBODY"") && (el.getAttribute('wstype') == null))
                    	     return null;
	                    }
                        return el;  
                    }


                function wsioLauncher_onmouseover(e)
                    {
                        var sender;
                        if (window.event) e = window.event;
                        var srcEl = e.srcElement? e.srcElement : e.target;
                        sender = wsioLauncher_getButton(srcEl);
                        if (sender == null)
                        {
                            return;
                        }
                        sender.className = """ + cssButtonSelected + @""";  
                    }


                function wsioLauncher_onmouseout(e) 
                    {
                        var sender;
                        if (window.event) e = window.event;
                        var srcEl = e.srcElement? e.srcElement : e.target;
                        sender = wsioLauncher_getButton(srcEl);
                        if (sender == null)
                            return;
                        sender.className = """ + cssButton + @""";  

                    }

                function wsioLauncher_onmousedown(e) 
                    {
                        var sender;
                        if (window.event) e = window.event;
                        var srcEl = e.srcElement? e.srcElement : e.target;
                        sender = wsioLauncher_getButton(srcEl);
                        if (sender == null)
                            return;
                        sender.className = """ + cssButtonPressed + @""";  

                    }

                function wsioLauncher_onmouseup(e) 
                    {
                        var sender;
                        if (window.event) e = window.event;
                        var srcEl = e.srcElement? e.srcElement : e.target;
                        sender = wsioLauncher_getButton(srcEl);
                        if (sender == null)
                            return;
                        sender.className = """ + cssButtonSelected + @""";  
                    }

                function wsioLauncher_onclick(e) 
                    {
                        var sender;
                        try
                        {
                        if (window.event) e = window.event;
                        var srcEl = e.srcElement? e.srcElement : e.target;
                        sender = wsioLauncher_getButton(srcEl);
  
                        if (sender == null)
                            return;
                        var runapp = sender.getAttribute('runapp');
                        if (runapp == null)
                          return; 
                        if (runapp.toLowerCase().indexOf(""http://"") == 0)
                          {
                             window.open(runapp);
                             return;
                          }
                        var shell = new ActiveXObject(""WScript.Shell"");
                        var startin = sender.getAttribute('startin');
                        if ((startin != null) && (startin != ''))
                        {
                            var s = startin;
                            var i1 = s.indexOf('%');
                            if (i1 >= 0)
                             {
                               var i2 = s.indexOf('%',i1+1);
                               if (i2 >= 0)
                                {
                                  var s1 = s.substring(i1,i2+1);
                                  var s2 = shell.ExpandEnvironmentStrings(s1);
                                  s = s.replace(s1,s2);
                                }
                              }
                           shell.CurrentDirectory = s;
                        }
                        shell.run( runapp, 1, false);
                        }
                        catch(e)
                        {
                            alert(""An exception occurred. Error name: "" + e.name 
                            + "" "" +  e.message +'. Possible reason: required application is not installed on your computer');
                        }
                    }
                </script>";
                // Registration comes last, after the class names have been concatenated into the
                // script text.
                this.Page.ClientScript.RegisterClientScriptBlock(
                    this.GetType(), "QuickLaunchJS", strQuickLaunchJSBlock);
            }
   
        }

        #endregion

        #region Child Controls


        /// <summary>
        /// The order is fixed: the trial check decides whether anything is built, and the row and
        /// counter must be reset before CreateButtons because CreateSingleButton writes into
        /// wsioRow.
        /// </summary>
        protected override void CreateChildControls() 
        {
            base.CreateChildControls();
            CheckLicense();
            if (bTrial && bTrialExpired)
                ShowError("Trial version expired!");
            else //Not expired
            {
            tblMain = new HtmlTable();
            this.Controls.Add(tblMain);
            // The mouse handlers sit only on the outer table and catch events that bubble up from
            // every nested element.
            tblMain.Attributes.Add("class", cssBar);
            // An empty wstype is not null to getAttribute, so the script's upward walk continues
            // past the outer table and then stops at its attribute-less container.
            tblMain.Attributes.Add("wstype", "");
            tblMain.Attributes.Add("onmouseup", "wsioLauncher_onmouseup(event)");
            tblMain.Attributes.Add("onmousedown", "wsioLauncher_onmousedown(event)");
            tblMain.Attributes.Add("onmouseover", "wsioLauncher_onmouseover(event)");
            tblMain.Attributes.Add("onmouseout", "wsioLauncher_onmouseout(event)");
            tblMain.Attributes.Add("onclick", "wsioLauncher_onclick(event)");
            tblMain.CellPadding = 2;
            tblMain.CellSpacing = 2;
            tblMain.Border = 0;
            // A first row always exists, so even a launcher with no buttons renders one empty row.
            wsioRow = new HtmlTableRow();
            tblMain.Rows.Add(wsioRow);
            iCurrentCount = 0;
            CreateButtons();
            }
        }

        /// <summary>
        /// Called before each button is added; when the row already holds mButtonsInRow cells, the
        /// next button starts a new row. With the default 20, the 21st button opens row two.
        /// </summary>
        private void CheckButtonsCount()
        {
            if (iCurrentCount == mButtonsInRow)
            {
                wsioRow = new HtmlTableRow();
                tblMain.Rows.Add(wsioRow);
                iCurrentCount = 0;
            }
        }
        /// <summary>
        /// Unless the style is CustomOnly, adds the predefined tiers cumulatively: OfficeBasic
        /// gives 3 buttons, OfficeStandard 4, OfficePro 6 and OfficeFull 8. Custom buttons follow
        /// the predefined ones unless the style is Standard.
        /// </summary>
        private void CreateButtons()
        {
            if (mLauncherStyle != enLauncherStyle.CustomOnly)
            switch (mStandardButtons)
            {
                case enStandardButtons.OfficeBasic: 
                    CreateOfficeBasicButtons();   
                    break;
                case enStandardButtons.OfficeStandard:
                    CreateOfficeBasicButtons();
                    CreateOfficeStandardButtons();
                    break;
                case enStandardButtons.OfficePro:
                    CreateOfficeBasicButtons();
                    CreateOfficeStandardButtons();
                    CreateOfficeProButtons();
                    break;
                case enStandardButtons.OfficeFull:
                    CreateOfficeBasicButtons();
                    CreateOfficeStandardButtons();
                    CreateOfficeProButtons();
                    CreateOfficeFullButtons();
                    break;
                // An undefined tier value returns here and skips the custom buttons as well; with
                // CustomOnly the switch is not reached, so this return does not apply.
                default:
                    return;
            }
            if (mLauncherStyle != enLauncherStyle.Standard)
                CreateCustomButtons();

        }
        /// <summary>
        /// Resolves the site, opens or creates the settings list, collects the visible items
        /// ordered by "Order Number", then reloads each item by ID and turns it into a button. Each
        /// missing column shows its own message and stops the method, while any buttons already
        /// added stay in place.
        /// </summary>
        private void CreateCustomButtons()
        {
            try
            {
                // An empty or blank SiteURL falls back to the URL of the current web.
                string sURL = mSiteURL.Trim();
                if (sURL == "")
                    sURL = SPContext.Current.Web.Url;

                // The site and web are opened here and disposed by the using blocks, which is why
                // the list items are read inside them.
                using (SPSite site = new SPSite(sURL))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPList settings = null;
                        try
                        {
                            //Opening settings list
                            if (mSettingsURL == "")
                                mSettingsURL = "Quick Launch Settings";
                            // The list indexer throws when no list has this title, which sends
                            // control to the catch below instead of returning null.
                            settings = web.Lists[mSettingsURL];
                            // Lists made before the "Start In" column existed get it here, and it
                            // is added to the default view so editors can see it.
                            if (!settings.Fields.ContainsField("Start In"))
                            {
                                try
                                {
                                    // Allows the schema change to be saved during an ordinary page
                                    // request.
                                    web.AllowUnsafeUpdates = true;
                                    settings.Fields.Add("Start In", SPFieldType.Text, false);
                                    settings.Update();
                                    SPView defaultView = settings.DefaultView;
                                    SPViewFieldCollection viewFields = defaultView.ViewFields;
                                    viewFields.Add("Start In");
                                    defaultView.Update();
                                }
                                catch 
                                {
                                    ShowError("Can't upgrade definitions. Open 'Quick Launch Settings' list and add new text column named 'Start In' manually");
                                    return;
                                }
                            }


                        }
                        catch 
                        {
                            // Auto-creation only happens for the default title on the current web;
                            // any custom name or site is reported as misconfigured.
                            if ((mSettingsURL != "Quick Launch Settings") || (mSiteURL != ""))
                            {
                                ShowError("Settings list is not found. Check properties 'Settings Site URL' and 'Settings List Name'");
                                return;
                            }
                            try
                            {
                                CreateList();
                                // The list is read from the current web because that is where
                                // CreateList builds it; in this branch SiteURL is empty, so it is
                                // the same web that sURL points to.
                                settings = SPContext.Current.Web.Lists[mSettingsURL];
                            }
                            catch 
                            {
                                ShowError("Sorry, I cannot create Quick Launch Settings List. Probably you have not enough permissions. Please, create Settings List as shown in User Guide.");
                                return;
                            }
                        }

                        try
                        {
                            //filter by audience
                            Microsoft.Office.Server.WebControls.AudienceLoader audienceLoader = null;
                            // The loader is fetched only when filtering, and it is reused for
                            // every item in both loops below.
                            if (mFilterByAudience) audienceLoader = Microsoft.Office.Server.WebControls.AudienceLoader.GetAudienceLoader();

                            //order by Order Number
                            SPListItemCollection items = settings.Items;
                            // Keys are order numbers and values are item IDs; SortedList keeps the
                            // keys ascending, which gives the display order.
                            System.Collections.SortedList orderedItems = new System.Collections.SortedList();
                            foreach (SPListItem item in items)
                            {
                                if (mFilterByAudience)
                                {
                                    try
                                    {
                                        // A column that is missing or not text throws here, and
                                        // that is reported as a missing audience column.
                                        string targetAudiences = (string)item[mAudienceColumn];
                                        if (!AudienceManager.IsCurrentUserInAudienceOf(audienceLoader, targetAudiences, false))
                                            continue;
                                    }
                                    catch
                                    {
                                        ShowError("Audience column " + mAudienceColumn + " is not found");
                                        return;
                                    }
                                }

                                // Items with an empty "Order Number" sort as 0, before every
                                // positive number.
                                double orderNumber = 0;
                                try
                                {
                                    if (item["Order Number"] != null)
                                    orderNumber = (double)item["Order Number"];
                                }
                                catch 
                                {
                                    ShowError("Field 'Order Number' is not found in Quick Launch Settings List");
                                    return;
                                }
                                // Duplicate keys are nudged up by 0.01 until free; three items
                                // numbered 1 become 1, 1.01 and 1.02, in list enumeration order.
                                // An item numbered 1.01 that is enumerated later is then pushed to
                                // 1.02 or beyond.
                                while (orderedItems.ContainsKey(orderNumber))
                                {
                                    orderNumber += 0.01;
                                }
                                orderedItems.Add(orderNumber, item.ID);

                            }
                            // Values come back in ascending key order, so buttons appear sorted by
                            // order number.
                            foreach (int itemID in orderedItems.Values)
                            {
                                // The item is fetched again by ID, so the audience check below is
                                // repeated on the reloaded item.
                                SPListItem item = settings.GetItemById(itemID);
                                if (mFilterByAudience)
                                {
                                    try
                                    {
                                        string targetAudiences = (string)item[mAudienceColumn];
                                        if (!AudienceManager.IsCurrentUserInAudienceOf(audienceLoader, targetAudiences, false))
                                            continue;
                                    }

                                    catch
                                    {
                                        ShowError("Audience column " + mAudienceColumn + " is not found");
                                        return;
                                    }
                                }
                                string buttonCaption = item.Title;
                                // The size suffix selects which image column to read, for example
                                // "Image 32" for 32x32.
                                string size = GetImageSize();
                                string imageUrl = "";
                                try
                                {
                                    if (item["Image " + size] != null)
                                        imageUrl = item["Image " + size].ToString().Trim();
                                }
                                catch 
                                {
                                    ShowError("Field 'Image " + size + "' is not found in Quick Launch Settings List");
                                    return;
                                }
                                // URL columns store "address, description"; everything from the
                                // first comma on is dropped, so "/x/Calc16.jpg, Windows
                                // Calculator" becomes "/x/Calc16.jpg".
                                int iUrl = imageUrl.IndexOf(",");
                                if (iUrl >= 0) imageUrl = imageUrl.Substring(0, iUrl);
                    

                                string imageAlt = "";
                                try
                                {
                                    if (item["Alternative Text"] != null)
                                        imageAlt = item["Alternative Text"].ToString();
                                }
                                catch 
                                {
                                    ShowError("Field 'Alternative Text' is not found in Quick Launch Settings List");
                                    return;
                                }
                                
                                string execAttribute = "";
                                try
                                {
                                    if (item["Application Launch Path"] != null)
                                        execAttribute = item["Application Launch Path"].ToString().Trim();
                                }
                                catch 
                                {
                                    ShowError("Field 'Application Launch Path' is not found in Quick Launch Settings List");
                                    return;
                                }
                                string sParams = "";
                                try
                                {
                                    if (item["Application Parameters"] != null)
                                        sParams = item["Application Parameters"].ToString().Trim();
                                }
                                catch 
                                {
                                    ShowError("Field 'Application Parameters' is not found in Quick Launch Settings List");
                                    return;
                                }
                                string sStartIn = "";
                                try
                                {
                                if (item["Start In"] != null)
                                    sStartIn = item["Start In"].ToString().Trim();

                                }
                                catch 
                                {
                                    ShowError("Field 'Start In' is not found in Quick Launch Settings List");
                                    return;
                                }
                                
                                // Custom buttons are the only ones that pass parameters and a
                                // start folder; the predefined ones use the four-argument
                                // overload.
                                CreateSingleButton(
                                    buttonCaption, imageUrl, imageAlt, execAttribute, sParams, sStartIn);
                            }
                        }
                        catch (Exception) 
                        {
                            ShowError("You have not enough permissions to access Quick Launch Settings List");
                        }            
                    }



                }




            }
            catch 
            {
                ShowError("Site is not found. Check property 'Settings Site URL'");
            }

        }

        /// <summary>
        /// Creates the default settings list in the current web with the exact column names
        /// CreateCustomButtons reads, adds them to the default view and seeds one sample item. It
        /// must run with rights to create lists; CreateCustomButtons catches any failure and shows
        /// an error instead.
        /// </summary>
        private void CreateList()
        {
            SPSite site = SPContext.Current.Site;
            // Both site and web accept updates during this request so the list, fields, view and
            // item can be saved.
            site.AllowUnsafeUpdates = true;
            SPWeb web = SPContext.Current.Web;
            web.AllowUnsafeUpdates = true;
            SPListCollection lists = web.Lists;
            Guid g = lists.Add("Quick Launch Settings", "Quick Launch Settings", SPListTemplateType.GenericList);
            SPList newList = web.Lists[g];
            // The list is kept out of the site navigation.
            newList.OnQuickLaunch = false;
            newList.Update();
            //Adding columns
            newList.Fields.Add("Alternative Text", SPFieldType.Text, false);
            newList.Fields.Add("Application Launch Path", SPFieldType.Text, false);
            newList.Fields.Add("Start In", SPFieldType.Text, false);
            newList.Fields.Add("Application Parameters", SPFieldType.Text, false);
            newList.Fields.Add("Order Number", SPFieldType.Number, false);
            // Each image column is a URL field set to show as an image; the five sizes match the
            // suffixes returned by GetImageSize.
            newList.Fields.Add("Image 16", SPFieldType.URL, false);
            SPFieldUrl urlField = (newList.Fields["Image 16"]) as SPFieldUrl;
            urlField.DisplayFormat = SPUrlFieldFormatType.Image;
            urlField.Update();

            newList.Fields.Add("Image 32", SPFieldType.URL, false);
            urlField = (newList.Fields["Image 32"]) as SPFieldUrl;
            urlField.DisplayFormat = SPUrlFieldFormatType.Image;
            urlField.Update();

            newList.Fields.Add("Image 64", SPFieldType.URL, false);
            urlField = (newList.Fields["Image 64"]) as SPFieldUrl;
            urlField.DisplayFormat = SPUrlFieldFormatType.Image;
            urlField.Update();

            newList.Fields.Add("Image 128", SPFieldType.URL, false);
            urlField = (newList.Fields["Image 128"]) as SPFieldUrl;
            urlField.DisplayFormat = SPUrlFieldFormatType.Image;
            urlField.Update();

            newList.Fields.Add("Image 256", SPFieldType.URL, false);
            urlField = (newList.Fields["Image 256"]) as SPFieldUrl;
            urlField.DisplayFormat = SPUrlFieldFormatType.Image;
            urlField.Update();
            
            newList.Update();
            //adding new columns to the default view
            
            newList = web.Lists[g];
            SPView view = newList.DefaultView;
            SPViewFieldCollection viewFields = view.ViewFields;
            viewFields.Add("Alternative Text");
            viewFields.Add("Application Launch Path");
            viewFields.Add("Start In");
            viewFields.Add("Application Parameters");
            viewFields.Add("Order Number");
            viewFields.Add("Image 16");
            viewFields.Add("Image 32");
            viewFields.Add("Image 64");
            viewFields.Add("Image 128");
            viewFields.Add("Image 256");
            view.Update();

            // The sample item shows the expected value formats: "address, description" in the
            // image columns and a bare command in the launch path.
            SPListItem calcItem = newList.Items.Add();
            calcItem["Title"] = "Calculator";
            calcItem["Alternative Text"] = "Windows Calculator";
            calcItem["Image 16"] = imagePath + @"Calc16.jpg, Windows Calculator";
            calcItem["Image 32"] = imagePath + @"Calc32.jpg, Windows Calculator";
            calcItem["Image 64"] =  imagePath + @"Calc64.jpg, Windows Calculator";
            calcItem["Image 128"] = imagePath + @"Calc128.jpg, Windows Calculator";
            calcItem["Image 256"] = imagePath + @"Calc256.jpg, Windows Calculator";
            // A bare command like this is wrapped in quotes by CreateSingleButton, so the cell's
            // runapp becomes "calc" in quotes.
            calcItem["Application Launch Path"] = "calc";
            
            // The sample item sorts first among items with positive order numbers.
            calcItem["Order Number"] = 1;
   

            calcItem.Update();
        }
        /// <summary>
        /// Top tier, added only for OfficeFull; each image file is a name prefix, the size suffix
        /// and ".jpg", so 64x64 gives the prefix followed by "64.jpg".
        /// </summary>
        private void CreateOfficeFullButtons()
        {
            string size = GetImageSize();
            CreateSingleButton("Visio", imagePath + @"visio" + size + ".jpg",
                "Microsoft Office Visio", "visio");
            CreateSingleButton("Project", imagePath + @"project" + size + ".jpg",
                "Microsoft Office Project", "winproj");

        }
        /// <summary>
        /// Added for OfficePro and OfficeFull; as with the other tiers, the fourth argument is the
        /// bare command that the click script runs.
        /// </summary>
        private void CreateOfficeProButtons()
        {
            string size = GetImageSize();
            CreateSingleButton("Publisher", imagePath + @"publisher" + size + ".jpg",
                "Microsoft Office Publisher", "mspub");
            CreateSingleButton("OneNote", imagePath + @"one" + size + ".jpg",
                "Microsoft Office OneNote", "onenote");

        }

        /// <summary>
        /// Maps the chosen size to the suffix used in both predefined image file names and custom
        /// image column names; size_16x16 and any undefined value give "16".
        /// </summary>
        private string GetImageSize()
        {
            switch (mImageSize)
            {
                case enImageSize.size_32x32: return "32";
                case enImageSize.size_64x64: return "64";
                case enImageSize.size_128x128: return "128";
                case enImageSize.size_256x256: return "256";
                default: return "16";
            }
        }
        /// <summary>
        /// Added for every tier from OfficeStandard up.
        /// </summary>
        private void CreateOfficeStandardButtons()
        {
            string size = GetImageSize();
            CreateSingleButton("PowerPoint", imagePath + @"powerpoint" + size + ".jpg",
                "Microsoft Office PowerPoint", "powerpnt");
       
        }
        /// <summary>
        /// Added for every tier, always before any other buttons.
        /// </summary>
        private void CreateOfficeBasicButtons()
        {
            string size = GetImageSize();

            CreateSingleButton("Word", imagePath + @"word" + size + ".jpg",
                "Microsoft Office Word", "winword");
            CreateSingleButton("Excel", imagePath + @"excel" + size + ".jpg",
                "Microsoft Office Excel", "excel");
            CreateSingleButton("Outlook", imagePath + @"outlook" + size + ".jpg",
                "Microsoft Office Outlook", "outlook");

        }

        /// <summary>
        /// Overload for predefined buttons: no parameters and no start folder.
        /// </summary>
        private void CreateSingleButton(string buttonCaption, string imageURL,
           string imageAlt, string execAttribute)
        {
            CreateSingleButton(buttonCaption, imageURL, imageAlt, execAttribute, "", "");
 
        }

        /// <summary>
        /// Normalizes the command, then adds one outer cell to the current row holding an inner
        /// table with an image cell and/or a caption cell, chosen by ButtonStyle.
        /// </summary>
        private void CreateSingleButton(string buttonCaption, string imageURL,
           string imageAlt, string execAttribute, string sParams, string sStartIn)
        {
            if (execAttribute.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                execAttribute += sParams.Trim();
            else if (!execAttribute.StartsWith(@""""))
             execAttribute = (@"""" + execAttribute + @""" " + sParams).Trim();


            // The check runs before the increment, so the counter reaches mButtonsInRow and the
            // next button's check opens a new row.
            CheckButtonsCount();
            iCurrentCount++;
            HtmlTableCell outerCell = new HtmlTableCell();
            wsioRow.Cells.Add(outerCell);
            outerCell.Attributes.Add("class", cssButton);
            // This marker is what the script's upward walk stops on to find the clicked button.
            outerCell.Attributes.Add("wstype", "wsioButton");
            outerCell.VAlign = "middle";
            // The script reads runapp and startin from this cell on click; an empty startin leaves
            // the current directory unchanged.
            outerCell.Attributes.Add("runapp", execAttribute);
            outerCell.Attributes.Add("startin", sStartIn.Trim());

            HtmlTable innerTable = new HtmlTable();
            innerTable.Attributes.Add("class", cssInnerTable);
            // Every nested element gets wstype "wsinner" so that the upward walk from an image or
            // caption passes through them to the outer cell instead of stopping early.
            innerTable.Attributes.Add("wstype", "wsinner");
            innerTable.Style.Add("width","100%");
            innerTable.CellPadding = 2;
            innerTable.CellSpacing = 0;
            innerTable.Border = 0;
            outerCell.Controls.Add(innerTable);

            HtmlTableRow innerRow = new HtmlTableRow();
            innerTable.Rows.Add(innerRow);
            innerRow.Attributes.Add("wstype", "wsinner");

            // CaptionOnly skips the image cell, ImageOnly skips the caption cell, and
            // ImageAndCaption renders both, image first.
            if (mButtonStyle != enButtonStyle.CaptionOnly)
            {
                HtmlTableCell innerImageCell = new HtmlTableCell();
                innerRow.Cells.Add(innerImageCell);
                innerImageCell.Attributes.Add("class", cssInnerImageCell);
                innerImageCell.Attributes.Add("wstype", "wsinner");

                HtmlImage innerImage = new HtmlImage();
                innerImage.Attributes.Add("class", cssInnerImage);
                innerImage.Attributes.Add("wstype", "wsinner");
                innerImage.Src = imageURL;
                innerImage.Alt = imageAlt;
                innerImageCell.Controls.Add(innerImage);
            }
            if (mButtonStyle != enButtonStyle.ImageOnly)
            {
                HtmlTableCell innerButtonText = new HtmlTableCell();
                innerRow.Cells.Add(innerButtonText);
                innerButtonText.Attributes.Add("class", cssInnerButtonText);
                innerButtonText.Attributes.Add("wstype", "wsinner");
                innerButtonText.InnerText = buttonCaption;
            }
        }

        #endregion

        
        #region enums
        /// <summary>
        /// Standard shows only predefined buttons, CustomOnly only list items, and
        /// CustomWithStandard shows both, predefined first.
        /// </summary>
        public enum enLauncherStyle : int
        {
            Standard = 0,
            CustomOnly = 1,
            CustomWithStandard = 2
        }

        public enum enButtonStyle : int
        {
            ImageAndCaption = 0,
            ImageOnly = 1,
            CaptionOnly = 2
        }

        /// <summary>
        /// The tiers are cumulative: each value includes all the buttons of the lower ones.
        /// </summary>
        public enum enStandardButtons: int
        {
            OfficeBasic = 0,
            OfficeStandard = 1,
            OfficePro = 2,
            OfficeFull = 3
        }
        /// <summary>
        /// Each value maps to a size suffix in GetImageSize, which picks both the predefined image
        /// file and the custom image column.
        /// </summary>
        public enum enImageSize: int
        {
            size_16x16 = 0,
            size_32x32 = 1,
            size_64x64 = 2,
            size_128x128 = 3,
            size_256x256 = 4

        }
        #endregion
    }
}
