namespace Jalbeno.DataClasses.Dispo
{
    public partial class ts_DataActivity : ts_DataClass
    {
        public int ActivityId { get; set; }
    }
}
