/*
 * Tour row and tour-attachment row, with collections: ts_DataTour_C loads one tour by key, and
 * ts_DataTourAttachment_C loads the attachments whose tourid equals the given tour's TourId.
 */
using System;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;

namespace Jalbeno.DataClasses.Tours
{
    /// <summary>
    /// A tour (guest performances away from home).
    /// </summary>
    public partial class ts_DataTour : ts_DataClass
    {
        public int TourId { get; set; }
    }

    public partial class ts_DataTour_C : ts_DataCollection<ts_DataTour>
    {
        public ts_DataTour_C(TsDBA connection, int tourId) : base(connection)
        {
            LoadByKey(tourId);
        }
    }

    /// <summary>
    /// Ties an attachment to a tour.
    /// </summary>
    public partial class ts_DataTourAttachment : ts_DataClass, ts_IDataChangeTimes
    {
        public int TourAttachmentId { get; set; }
        public int TourId { get; set; }
        public int AttachmentId { get; set; }
        public string Note { get; set; }
        public int Sort { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }
    }

    public partial class ts_DataTourAttachment_C : ts_DataCollection<ts_DataTourAttachment>
    {
        public ts_DataTourAttachment_C(TsDBA connection, ts_DataTour tour) : base(connection)
        {
            // tour must not be null, as its TourId is read first; the id goes to the query as
            // parameter @p0 beside the filter text.
            Load("tourid = @p0", tour.TourId);
        }
    }
}
