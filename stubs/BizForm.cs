// Stand-in for the platform's runtime metadata assembly: only what this add-in calls, with plain
// classes for what the host would hand in.
using System.Collections.Generic;
using VALRELIO.Runtime.Metadata.Model.BizComponent;

namespace VALRELIO.Runtime.Metadata.Model.BizForm
{
    public interface IBizPageBaseInfo
    {
        string FullName { get; }
        string Name { get; }
        string Alias { get; }
        string Description { get; }
        bool NeedAuth { get; }
        string Url { get; }
    }

    public interface IBizCustomPageInfo : IBizPageBaseInfo
    {
    }

    public interface IBizFormInfo
    {
        string FullName { get; }
        string Name { get; }
        string Alias { get; }
        IList<IBizPageBaseInfo> Pages { get; }
        BizActivityInfo DefaultActivity { get; }
        ExtendData ExtData { get; }
    }

    public class BizPageInfo : IBizPageBaseInfo
    {
        public string FullName { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string Description { get; set; }
        public bool NeedAuth { get; set; }
        public string Url { get; set; }
    }

    public class BizCustomPageInfo : BizPageInfo, IBizCustomPageInfo
    {
    }

    public class BizFormInfo : IBizFormInfo
    {
        public string FullName { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public IList<IBizPageBaseInfo> Pages { get; } = new List<IBizPageBaseInfo>();
        public BizActivityInfo DefaultActivity { get; set; }
        public ExtendData ExtData { get; } = new ExtendData();
    }
}
