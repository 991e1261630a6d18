namespace Jalbeno.DataClasses.Dispo
{
    public partial class ts_DataResourceObject : ts_DataClass
    {
        public int ResourceObjectId { get; set; }
    }
}
