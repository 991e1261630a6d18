namespace Jalbeno.DataClasses
{
    /// <summary>
    /// The module of the program that data (through its owner group) belongs to.
    /// </summary>
    public enum ts_Module
    {
        Perso = 1,
        Chor = 2
    }
}
