namespace Jalbeno.DataClasses.Dispo
{
    /// <summary>
    /// A location (stage) where activities take place.
    /// </summary>
    public partial class ts_DataLocation : ts_DataClass
    {
        public int LocationId { get; set; }
    }
}
