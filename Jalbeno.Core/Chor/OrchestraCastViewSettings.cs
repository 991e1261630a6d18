namespace Jalbeno.Chor
{
    /// <summary>
    /// A user's settings of the orchestra cast view; the plain time plan has none.
    /// </summary>
    public class OrchestraCastViewSettings
    {
    }
}
