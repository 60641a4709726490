/*
 * Serializable data holder for one portal module row. PortalPage fills it from a published
 * business form page and formats its values into the generated SQL that inserts or updates
 * T_PTL_MODULE.
 */
using System;

namespace VALRELIO.Portal.StudioAddin
{
    [Serializable]
    public class ModuleInfo
    {
        public long ModuleId { get; set; }
        public string ModuleCode { get; set; }
        public string ModuleName { get; set; }
        public string LinkUrl { get; set; }
        public long ModuleType { get; set; }
        public int OrderNo { get; set; }
        public bool Enabled { get; set; }
        public long CreateUser { get; set; }
        public string Description { get; set; }
        public DateTime CreateDate { get; set; }
        public bool IsCustom { get; set; }
        public bool Deleted { get; set; }
        public string BizFullCode { get; set; }

        public long CategoryId { get; set; }
        public bool PermissionControl { get; set; }
    }
}
