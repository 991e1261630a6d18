using System;
using Jalbeno.DataClasses.Global;

namespace Jalbeno.DataClasses.Plan
{
    /// <summary>
    /// A document template; its file is an attachment that the template refers to itself.
    /// </summary>
    public partial class ts_DataTemplate : ts_DataClass, ts_IDataChangeTimes
    {
        public int TemplateId { get; set; }
        public int? AttachmentId { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }
    }

    /// <summary>
    /// The attachment service names this collection only as a type argument.
    /// </summary>
    public partial class ts_DataTemplate_C
    {
    }
}
