/*
 * Checks the SQL text that PortalPage builds for the portal by making forms with the Form and Page
 * helpers, calling GetPublishGsql or GetInitGsql, and matching fragments of the returned script.
 * ModuleCodes pulls the distinct module codes in first-seen order, so comparing its array checks
 * both which pages got a module and in what order. Count tallies fixed fragments to check how
 * often a per-page or per-script step appears, and IndexOf comparisons check the order of steps.
 */
using System.Linq;
using System.Text.RegularExpressions;
using VALRELIO.Portal.StudioAddin;
using VALRELIO.Runtime.Metadata.Model.BizComponent;
using VALRELIO.Runtime.Metadata.Model.BizForm;
using Xunit;

public class PortalPageTests
{
    /// <summary>
    /// Expected once per published page in a publish script, e.g. twice for the two pages in the
    /// first test, and never in an init script.
    /// </summary>
    private const string PerModuleMaxSelect = "select @menu_item_id=isnull(MAX(F_ID),0) from T_PTL_MENU_ITEM;--代替上面select语句";
    /// <summary>
    /// Marks the menu folder step: one per published page when menus are written, none when
    /// GetPublishGsql gets false.
    /// </summary>
    private const string MenuFolderWalk = "根据模块树补齐菜单目录";

    /// <summary>A form whose default activity opens its page "List".</summary>
    private static BizFormInfo Form(string fullName, params BizPageInfo[] pages)
    {
        // The default activity names "<fullName>.List" and links "/<fullName>", so for "HR.Leave"
        // the default page is "HR.Leave.List" and a dynamic form links its pages to "/HR.Leave".
        var form = new BizFormInfo
        {
            FullName = fullName,
            Name = fullName + " form",
            Alias = "",
            DefaultActivity = new BizActivityInfo { ActivityType = BizActivityType.MetadataObject, MetadataObjectName = fullName + ".List", Url = "/" + fullName }
        };
        foreach (var page in pages)
            form.Pages.Add(page);
        return form;
    }

    /// <summary>
    /// For "HR.Trip.List" this gives the name "HR.Trip.List page" and the URL "/HR.Trip.List",
    /// which the blank-alias case expects; T picks a plain or a custom page.
    /// </summary>
    private static T Page<T>(string fullName, string alias = "") where T : BizPageInfo, new()
    {
        return new T { FullName = fullName, Name = fullName + " page", Alias = alias, Description = "", Url = "/" + fullName };
    }

    private static int Count(string script, string part)
    {
        // Escaping makes "(", ")", "$" and "@" in SQL fragments match literally; the matches
        // counted do not overlap.
        return Regex.Matches(script, Regex.Escape(part)).Count;
    }

    private static string[] ModuleCodes(string script)
    {
        // Distinct keeps the first occurrence of each code, so a page whose code appears in
        // several WHERE clauses is listed once.
        return Regex.Matches(script, "WHERE F_MODULE_CODE = '([^']*)'").Select(m => m.Groups[1].Value).Distinct().ToArray();
    }

    [Fact]
    public void PublishWithMenusWritesAModuleBlockAndMenuWalkPerPage()
    {
        var apply = Page<BizCustomPageInfo>("HR.Leave.Apply", "Apply for leave");
        apply.Description = "Ask for days off";
        apply.NeedAuth = true;
        // Apply is published as a custom page and HR.Trip.List as its form's default page, giving
        // two module blocks.
        var forms = new IBizFormInfo[] { Form("HR.Leave", apply), Form("HR.Trip", Page<BizPageInfo>("HR.Trip.List")) };

        string script = new PortalPage().GetPublishGsql(forms);

        Assert.Equal(new[] { "HR.Leave$HR.Leave.Apply", "HR.Trip$HR.Trip.List" }, ModuleCodes(script));
        // The module code joins form and page full names with "$"; the module name is the page
        // alias.
        Assert.Contains("F_MODULE_NAME = N'Apply for leave',F_LINK_URL = N'/HR.Leave.Apply',F_BIZ_FULLCODE = N'HR.Leave'", script);
        // NeedAuth is written as "True" or "False": Apply needs it, HR.Trip.List does not.
        Assert.Contains("F_DESCRIPTION = N'Ask for days off',F_Permission_Control=True", script);
        Assert.Contains("F_DESCRIPTION = N'',F_Permission_Control=False", script);
        // With no range given the end bound is -1, so "-1=-1" holds and the branch runs.
        Assert.Contains("IF -1=-1 or @MODULE_MAX_ID<-1 THEN", script);
        Assert.Equal(2, Count(script, MenuFolderWalk));
        Assert.Equal(2, Count(script, PerModuleMaxSelect));
        // The leaf flag update must follow the last menu folder step.
        Assert.True(script.IndexOf("update T_PTL_MENU_ITEM set F_IS_LEAF=1") > script.LastIndexOf(MenuFolderWalk));
    }

    [Fact]
    public void PublishWithoutMenusClosesEachModuleBlockWithoutMenuWalk()
    {
        var forms = new IBizFormInfo[] { Form("HR.Leave", Page<BizCustomPageInfo>("HR.Leave.Apply")), Form("HR.Trip", Page<BizPageInfo>("HR.Trip.List")) };

        string script = new PortalPage().GetPublishGsql(forms, false);

        Assert.Equal(2, ModuleCodes(script).Length);
        // Without menus each module block ends in two ENDs in a row, one per block.
        Assert.Equal(2, Regex.Matches(script, @"END;\s+END;").Count);
        Assert.Equal(0, Count(script, MenuFolderWalk));
    }

    [Fact]
    public void InitDeletesTheRangeAndNumbersMenuItemsFromItsStart()
    {
        var forms = new IBizFormInfo[] { Form("HR.Leave", Page<BizCustomPageInfo>("HR.Leave.Apply"), Page<BizPageInfo>("HR.Leave.List")) };

        string script = new PortalPage().GetInitGsql(forms, 100, 200);

        // Menu items are deleted above 100 up to 200, while modules are deleted with both bounds
        // included.
        Assert.Contains("delete from t_ptl_menu_item where F_Menu=@menu_id and f_id>100 and f_id<=200;", script);
        Assert.Contains("delete from t_ptl_module where F_Module_ID>=100 and F_Module_ID<=200;", script);
        // The menu item counter starts at the range start once for the script, replacing the
        // per-page MAX select.
        Assert.Equal(1, Count(script, "set @menu_item_id=100;"));
        Assert.Equal(2, Count(script, "ISNULL(MAX(F_MODULE_ID), 100) FROM T_PTL_MODULE where F_MODULE_ID >= 100;"));
        // Both pages are published (Apply by kind, List as default), so the bound check with end
        // 200 appears twice.
        Assert.Equal(2, Count(script, "IF 200=-1 or @MODULE_MAX_ID<200 THEN"));
        Assert.Equal(2, Count(script, MenuFolderWalk));
        Assert.Equal(0, Count(script, PerModuleMaxSelect));
    }

    [Fact]
    public void DefaultPageIsTheMetadataObjectOfTheDefaultActivity()
    {
        var form = Form("HR.Leave");
        Assert.Equal("HR.Leave.List", PortalPage.GetDefaultPageFullName(form));

        form.DefaultActivity.ActivityType = BizActivityType.Url;
        // Only a MetadataObject activity names a page; a URL activity or none gives "".
        Assert.Equal("", PortalPage.GetDefaultPageFullName(form));

        form.DefaultActivity = null;
        Assert.Equal("", PortalPage.GetDefaultPageFullName(form));
    }

    [Fact]
    public void ModuleNamesAndUrls()
    {
        // Dynamic publish: every page takes the form's alias and default activity URL.
        var dynamic = Form("HR.Leave", Page<BizCustomPageInfo>("HR.Leave.Apply", "Apply"), Page<BizPageInfo>("HR.Leave.List", "List"));
        dynamic.Alias = "Leave";
        dynamic.ExtData["S_DynamicPublish"] = "True";
        string script = new PortalPage().GetPublishGsql(new IBizFormInfo[] { dynamic });
        // Both pages take the form alias "Leave" and the default activity URL "/HR.Leave".
        Assert.Equal(2, Count(script, "F_MODULE_NAME = N'Leave',F_LINK_URL = N'/HR.Leave',"));

        // A blank alias falls back to the name, for the form and for the page.
        dynamic.Alias = "  ";
        var plain = Form("HR.Trip", Page<BizPageInfo>("HR.Trip.List", " "));
        script = new PortalPage().GetPublishGsql(new IBizFormInfo[] { dynamic, plain });
        // A whitespace-only alias counts as blank, so both pages of the dynamic form fall back to
        // the form name.
        Assert.Equal(2, Count(script, "F_MODULE_NAME = N'HR.Leave form',"));
        Assert.Contains("F_MODULE_NAME = N'HR.Trip.List page',F_LINK_URL = N'/HR.Trip.List',", script);

        // A dynamic form with no default activity links its pages to no URL.
        dynamic.DefaultActivity = null;
        script = new PortalPage().GetPublishGsql(new IBizFormInfo[] { dynamic });
        Assert.Contains("F_MODULE_NAME = N'HR.Leave form',F_LINK_URL = N'',", script);
    }

    [Fact]
    public void SingleQuotesInValuesAreDoubled()
    {
        var page = Page<BizCustomPageInfo>("HR.Leave.Apply", "Bob's page");
        page.Description = "it's";
        string script = new PortalPage().GetPublishGsql(new IBizFormInfo[] { Form("HR.Leave", page) });

        // Doubling keeps the quote inside the N'...' literal: "Bob's page" becomes N'Bob''s page'.
        Assert.Contains("SET @MODULE_NAME = N'Bob''s page';", script);
        Assert.Contains("F_DESCRIPTION = N'it''s'", script);
    }

    [Fact]
    public void PagesArePublishedByTheirSettingOrTheirKind()
    {
        var configured = Form("HR.Leave",
            Page<BizCustomPageInfo>("HR.Leave.Apply"),
            Page<BizCustomPageInfo>("HR.Leave.Draft"),
            Page<BizPageInfo>("HR.Leave.List"),
            Page<BizPageInfo>("HR.Leave.Edit"),
            Page<BizPageInfo>("HR.Leave.View"),
            Page<BizPageInfo>("HR.Leave.Print"));
        // Settings override kind and IsPublish is read regardless of case: Draft (custom) and List
        // (default) are turned off, Edit is turned on, View has no setting and is plain, so it
        // stays out.
        configured.ExtData["S_PublishConfig"] =
            "<PublishConfig><Page FullName=\"HR.Leave.Draft\" IsPublish=\"false\" /><Page FullName=\"HR.Leave.List\" IsPublish=\"False\" />" +
            "<Page FullName=\"HR.Leave.Edit\" IsPublish=\"TRUE\" /><Page FullName=\"HR.Leave.Print\" IsPublish=\"false\" /></PublishConfig>";
        var unconfigured = Form("HR.Trip", Page<BizCustomPageInfo>("HR.Trip.Apply"), Page<BizPageInfo>("HR.Trip.List"), Page<BizPageInfo>("HR.Trip.Edit"));

        string script = new PortalPage().GetPublishGsql(new IBizFormInfo[] { configured, unconfigured });

        // HR.Trip has no settings, so only its custom page and its default page List are
        // published; codes follow form order, then page order.
        Assert.Equal(new[] { "HR.Leave$HR.Leave.Apply", "HR.Leave$HR.Leave.Edit", "HR.Trip$HR.Trip.Apply", "HR.Trip$HR.Trip.List" }, ModuleCodes(script));
    }
}
