// Does the host's part: describes two business forms with the metadata stand-in and prints the
// script that publishes their pages to the portal.
using System;
using VALRELIO.Portal.StudioAddin;
using VALRELIO.Runtime.Metadata.Model.BizComponent;
using VALRELIO.Runtime.Metadata.Model.BizForm;

var leave = new BizFormInfo
{
    FullName = "HR.Leave",
    Name = "Leave",
    Alias = "Leave requests",
    DefaultActivity = new BizActivityInfo { ActivityType = BizActivityType.MetadataObject, MetadataObjectName = "HR.Leave.List" }
};
leave.Pages.Add(new BizCustomPageInfo { FullName = "HR.Leave.Apply", Name = "Apply", Alias = "Apply for leave", Description = "", Url = "/hr/leave/apply", NeedAuth = true });
leave.Pages.Add(new BizPageInfo { FullName = "HR.Leave.List", Name = "List", Alias = "", Description = "All requests", Url = "/hr/leave/list" });
leave.Pages.Add(new BizPageInfo { FullName = "HR.Leave.Edit", Name = "Edit", Alias = "", Description = "", Url = "/hr/leave/edit" });
leave.Pages.Add(new BizPageInfo { FullName = "HR.Leave.Print", Name = "Print", Alias = "", Description = "", Url = "/hr/leave/print" });
// Publishes Apply (custom) and List (default) by their kind, Edit by its setting; Print stays unpublished.
leave.ExtData["S_PublishConfig"] = "<PublishConfig><Page FullName=\"HR.Leave.Edit\" IsPublish=\"true\" /></PublishConfig>";

var trip = new BizFormInfo
{
    FullName = "HR.Trip",
    Name = "Trip",
    Alias = "Business trips",
    DefaultActivity = new BizActivityInfo { ActivityType = BizActivityType.MetadataObject, MetadataObjectName = "HR.Trip.Form", Url = "/hr/trip" }
};
trip.Pages.Add(new BizPageInfo { FullName = "HR.Trip.Form", Name = "Form", Alias = "Trip form", Description = "", Url = "/hr/trip/form" });
trip.Pages.Add(new BizCustomPageInfo { FullName = "HR.Trip.Report", Name = "Report", Alias = "", Description = "Trip costs", Url = "/hr/trip/report" });
// Dynamic publish: every page of this form is named and linked as the form.
trip.ExtData["S_DynamicPublish"] = "true";

Console.WriteLine(new PortalPage().GetPublishGsql(new IBizFormInfo[] { leave, trip }));
