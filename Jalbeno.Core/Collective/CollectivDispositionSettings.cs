namespace Jalbeno.Collective
{
    /// <summary>
    /// How the casts of an ensemble are shown.
    /// </summary>
    public class CollectivDispositionSettings
    {
        public EnsembleCastDisplayStyle EnsembleCastDisplayStyle { get; set; }
    }

    public enum EnsembleCastDisplayStyle
    {
        /// <summary>
        /// By the instrument (work area) a member plays.
        /// </summary>
        ShowByApparentInstrument
    }
}
