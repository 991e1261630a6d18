/*
 * Declares measure participations and measure types by their keys, the links that tie attachments
 * to each, and collections that load one record by key or the links of one record. Unlike the
 * resource links, each attachment collection here takes a single owner and matches its id with =.
 */
using System;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Measures;

namespace Jalbeno.DataClasses.Measures
{
    /// <summary>
    /// A person's participation in a measure.
    /// </summary>
    public partial class ts_DataMeasureParticipation : ts_DataClass
    {
        public int MeasureParticipationId { get; set; }
    }

    public partial class ts_DataMeasureParticipation_C : ts_DataCollection<ts_DataMeasureParticipation>
    {
        public ts_DataMeasureParticipation_C(TsDBA connection, int measureParticipationId) : base(connection)
        {
            LoadByKey(measureParticipationId);
        }
    }

    /// <summary>
    /// A type of measure.
    /// </summary>
    public partial class ts_DataMeasureType : ts_DataClass
    {
        public int MeasureTypeId { get; set; }
    }

    public partial class ts_DataMeasureType_C : ts_DataCollection<ts_DataMeasureType>
    {
        public ts_DataMeasureType_C(TsDBA connection, int measureTypeId) : base(connection)
        {
            LoadByKey(measureTypeId);
        }
    }
}

namespace Jalbeno.DataClasses.MeasureParticipations
{
    /// <summary>
    /// Ties an attachment to a measure participation.
    /// </summary>
    public partial class ts_DataMeasureParticipationAttachment : ts_DataClass, ts_IDataChangeTimes
    {
        /// <summary>
        /// The key name follows the class name, so DataMapping finds it without an attribute.
        /// </summary>
        public int MeasureParticipationAttachmentId { get; set; }
        public int MeasureParticipationId { get; set; }
        public int AttachmentId { get; set; }
        public string Note { get; set; }
        public int Sort { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }
    }

    public partial class ts_DataMeasureParticipationAttachment_C : ts_DataCollection<ts_DataMeasureParticipationAttachment>
    {
        public ts_DataMeasureParticipationAttachment_C(TsDBA connection, ts_DataMeasureParticipation measureParticipation) : base(connection)
        {
            // The participation must not be null, because its MeasureParticipationId is read to
            // fill @p0.
            Load("measureparticipationid = @p0", measureParticipation.MeasureParticipationId);
        }
    }
}

namespace Jalbeno.DataClasses.MeasureTypes
{
    /// <summary>
    /// Ties an attachment to a measure type.
    /// </summary>
    public partial class ts_DataMeasureTypeAttachment : ts_DataClass, ts_IDataChangeTimes
    {
        /// <summary>
        /// Declared in Jalbeno.DataClasses.MeasureTypes, apart from the ts_DataMeasureType it
        /// refers to.
        /// </summary>
        public int MeasureTypeAttachmentId { get; set; }
        public int MeasureTypeId { get; set; }
        public int AttachmentId { get; set; }
        public string Note { get; set; }
        public int Sort { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }
    }

    public partial class ts_DataMeasureTypeAttachment_C : ts_DataCollection<ts_DataMeasureTypeAttachment>
    {
        public ts_DataMeasureTypeAttachment_C(TsDBA connection, ts_DataMeasureType measureType) : base(connection)
        {
            // Same single-owner query as for participations; a null measure type throws before
            // anything is loaded.
            Load("measuretypeid = @p0", measureType.MeasureTypeId);
        }
    }
}
