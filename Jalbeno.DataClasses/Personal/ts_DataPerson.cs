namespace Jalbeno.DataClasses.Personal
{
    public partial class ts_DataPerson : ts_DataClass
    {
        public int PersonId { get; set; }
    }
}
