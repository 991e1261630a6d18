/*
 * Declares resources, resource containers and the links that tie attachments to containers,
 * resource objects and resources, with collections that load them by key or by owner. Each
 * attachment collection takes a list of owners, collects their ids into one array and matches it
 * with ANY(@p0). The single-owner constructor wraps its owner in a one-element array and delegates
 * to the list form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;

namespace Jalbeno.DataClasses.Dispo
{
    /// <summary>
    /// A resource (e.g. an instrument's or a costume's kind), owned by an owner group.
    /// </summary>
    public partial class ts_DataResource : ts_DataClass
    {
        public int ResourceId { get; set; }
        public int OwnerId { get; set; }
    }

    public partial class ts_DataResource_C : ts_DataCollection<ts_DataResource>
    {
        public ts_DataResource_C(TsDBA connection, int resourceId) : base(connection)
        {
            LoadByKey(resourceId);
        }
    }

    /// <summary>
    /// A container of resource objects, owned by an owner group.
    /// </summary>
    public partial class ts_DataResourceContainer : ts_DataClass
    {
        public int ResourceContainerId { get; set; }
        public int OwnerGroupId { get; set; }
    }

    public partial class ts_DataResourceContainer_C : ts_DataCollection<ts_DataResourceContainer>
    {
        public ts_DataResourceContainer_C(TsDBA connection, int resourceContainerId) : base(connection)
        {
            LoadByKey(resourceContainerId);
        }

        /// <summary>
        /// Takes the ids as one array, whereas the constructor above loads a single container.
        /// </summary>
        public ts_DataResourceContainer_C(TsDBA connection, int[] resourceContainerIds) : base(connection)
        {
            LoadByKeys(resourceContainerIds);
        }
    }

    /// <summary>
    /// Ties an attachment to a resource container.
    /// </summary>
    public partial class ts_DataResourceContainerAttachment : ts_DataClass, ts_IDataChangeTimes
    {
        /// <summary>
        /// The key name follows the class name, as the default rule in DataMapping expects.
        /// </summary>
        public int ResourceContainerAttachmentId { get; set; }
        public int ResourceContainerId { get; set; }
        public int AttachmentId { get; set; }
        /// <summary>
        /// Nullable, so a link may carry no value here, unlike the required ResourceContainerId
        /// above.
        /// </summary>
        public int? ResourceObjectContainerId { get; set; }
        public string Note { get; set; }
        public int Sort { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }
    }

    public partial class ts_DataResourceContainerAttachment_C : ts_DataCollection<ts_DataResourceContainerAttachment>
    {
        /// <summary>
        /// Chains to the list constructor with a one-element array, so both forms share one query.
        /// </summary>
        public ts_DataResourceContainerAttachment_C(TsDBA connection, ts_DataResourceContainer resourceContainer) : this(connection, new[] { resourceContainer })
        {
        }

        public ts_DataResourceContainerAttachment_C(TsDBA connection, IEnumerable<ts_DataResourceContainer> resourceContainers) : base(connection)
        {
            // Every owner must be non-null; an empty list sends an empty array, for which ANY
            // matches no row.
            Load("resourcecontainerid = ANY(@p0)", resourceContainers.Select(c => c.ResourceContainerId).ToArray());
        }
    }

    /// <summary>
    /// Ties an attachment to a resource object (also an instrument or a score).
    /// </summary>
    public partial class ts_DataResourceObjectAttachment : ts_DataClass, ts_IDataChangeTimes
    {
        public int ResourceObjectAttachmentId { get; set; }
        public int ResourceObjectId { get; set; }
        public int AttachmentId { get; set; }
        public string Note { get; set; }
        public int Sort { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }
    }

    public partial class ts_DataResourceObjectAttachment_C : ts_DataCollection<ts_DataResourceObjectAttachment>
    {
        public ts_DataResourceObjectAttachment_C(TsDBA connection, ts_DataResourceObject resourceObject) : this(connection, new[] { resourceObject })
        {
        }

        public ts_DataResourceObjectAttachment_C(TsDBA connection, IEnumerable<ts_DataResourceObject> resourceObjects) : base(connection)
        {
            // Same pattern as for containers: the ids are gathered into one array parameter,
            // giving one query for all objects.
            Load("resourceobjectid = ANY(@p0)", resourceObjects.Select(o => o.ResourceObjectId).ToArray());
        }
    }
}

namespace Jalbeno.DataClasses.ResourceData
{
    /// <summary>
    /// Ties an attachment to a resource.
    /// </summary>
    public partial class ts_DataResourceAttachment : ts_DataClass, ts_IDataChangeTimes
    {
        /// <summary>
        /// Declared in Jalbeno.DataClasses.ResourceData, while the ts_DataResource it points to is
        /// in Jalbeno.DataClasses.Dispo.
        /// </summary>
        public int ResourceAttachmentId { get; set; }
        public int ResourceId { get; set; }
        public int AttachmentId { get; set; }
        public string Note { get; set; }
        public int Sort { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }
    }

    public partial class ts_DataResourceAttachment_C : ts_DataCollection<ts_DataResourceAttachment>
    {
        public ts_DataResourceAttachment_C(TsDBA connection, ts_DataResource resource) : this(connection, new[] { resource })
        {
        }

        public ts_DataResourceAttachment_C(TsDBA connection, IEnumerable<ts_DataResource> resources) : base(connection)
        {
            // One query covers all resources; a null resource in the list throws in the Select
            // before any query runs.
            Load("resourceid = ANY(@p0)", resources.Select(r => r.ResourceId).ToArray());
        }
    }
}
