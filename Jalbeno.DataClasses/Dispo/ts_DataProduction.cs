namespace Jalbeno.DataClasses.Dispo
{
    public partial class ts_DataProduction : ts_DataClass
    {
        public int ProductionId { get; set; }
    }
}
