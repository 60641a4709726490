/*
 * Plain property bag for one page: its form full code, page code, name, URL, description and
 * permission flag.
 */
using System.Data.Common;

namespace VALRELIO.Portal.StudioAddin
{
    public class PageInfo2
    {
        public string BizFullCode { get; set; }
        public string PageCode { get; set; }
        public string PageName { get; set; }
        public string Url { get; set; }
        public string PageDescription { get; set; }
        public bool PermissionControl { get; set; }
    }
}
