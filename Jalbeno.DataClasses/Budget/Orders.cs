using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;

namespace Jalbeno.DataClasses.Budget
{
    /// <summary>
    /// A purchase order, booked on a cost center or paid from a cash fund.
    /// </summary>
    public partial class ts_DataOrder : ts_DataClass
    {
        public int OrderId { get; set; }
        public int? CostCenterId { get; set; }
        public int? CashFundId { get; set; }

        public ts_DataCostCenter CostCenter => DataMapping.Load<ts_DataCostCenter>(Connection ?? ts_evt.aktConnection, "costcenterid = @p0", CostCenterId).FirstOrDefault();

        public ts_DataCashFund CashFund => DataMapping.Load<ts_DataCashFund>(Connection ?? ts_evt.aktConnection, "cashfundid = @p0", CashFundId).FirstOrDefault();
    }

    public partial class ts_DataOrder_C : ts_DataCollection<ts_DataOrder>
    {
        public ts_DataOrder_C(TsDBA connection, int orderId) : base(connection)
        {
            LoadByKey(orderId);
        }
    }

    /// <summary>
    /// A cost center; the users of its owner groups work with its orders.
    /// </summary>
    public partial class ts_DataCostCenter : ts_DataClass
    {
        public int CostCenterId { get; set; }

        public List<ts_DataOwnerGroup> OwnerGroups =>
            DataMapping.Load<ts_DataOwnerGroup>(Connection ?? ts_evt.aktConnection,
                "ownergroupid IN (SELECT ownergroupid FROM ts_datacostcenterownergroup WHERE costcenterid = @p0)", CostCenterId);
    }

    /// <summary>
    /// A cash fund, kept by one user.
    /// </summary>
    public partial class ts_DataCashFund : ts_DataClass
    {
        public int CashFundId { get; set; }
        public int OwnerUserId { get; set; }
    }

    /// <summary>
    /// Ties an attachment to an order.
    /// </summary>
    public partial class ts_DataOrderAttachment : ts_DataClass, ts_IDataChangeTimes
    {
        public int OrderAttachmentId { get; set; }
        public int OrderId { get; set; }
        public int AttachmentId { get; set; }
        public string Note { get; set; }
        public int Sort { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }
    }

    public partial class ts_DataOrderAttachment_C : ts_DataCollection<ts_DataOrderAttachment>
    {
        public ts_DataOrderAttachment_C(TsDBA connection, ts_DataOrder order) : base(connection)
        {
            Load("orderid = @p0", order.OrderId);
        }
    }
}
