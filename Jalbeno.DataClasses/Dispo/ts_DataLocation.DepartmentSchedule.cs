namespace Jalbeno.DataClasses.Dispo
{
    public partial class ts_DataLocation
    {
        public string Name { get; set; }
        public string ShortName { get; set; }
        public int Sort { get; set; }
    }
}
