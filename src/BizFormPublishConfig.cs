using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using VALRELIO.Runtime.Metadata.Model.BizForm;

namespace VALRELIO.Portal.StudioAddin
{
    /// <summary>
    /// Each page's publish settings of a form, kept as XML in the form's extended data entry
    /// S_PublishConfig: one Page element a page, e.g.
    /// &lt;PublishConfig&gt;&lt;Page FullName="HR.Leave.List" IsPublish="true" /&gt;&lt;/PublishConfig&gt;.
    /// </summary>
    public class BizFormPublishConfig
    {
        private readonly XElement config;

        public BizFormPublishConfig(IBizFormInfo bizForm)
        {
            if (bizForm.ExtData.HasExtendData("S_PublishConfig"))
                config = XElement.Parse(bizForm.ExtData.GetValue("S_PublishConfig"));
        }

        /// <summary>
        /// The attributes of the page's element, name to value; empty when the form has no
        /// settings or none for that page, so that the caller's defaults apply.
        /// </summary>
        public IDictionary<string, string> GetConfig(string pageFullName)
        {
            XElement page = config == null ? null : config.Elements("Page").FirstOrDefault(p => (string)p.Attribute("FullName") == pageFullName);
            return page == null ? new Dictionary<string, string>() : page.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value);
        }
    }
}
