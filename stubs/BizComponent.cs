// Stand-in for the platform's runtime metadata assembly: only what this add-in calls.
namespace VALRELIO.Runtime.Metadata.Model.BizComponent
{
    public enum BizActivityType
    {
        MetadataObject,
        Url
    }

    /// <summary>
    /// What a form opens by default: a metadata object, such as one of its pages, or a URL.
    /// </summary>
    public class BizActivityInfo
    {
        public BizActivityType ActivityType { get; set; }
        public string MetadataObjectName { get; set; }
        public string Url { get; set; }
    }
}
