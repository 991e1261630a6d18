namespace Jalbeno.Framework.Enums
{
    /// <summary>
    /// A flag that is set, not set, or left to the default of where it is used.
    /// </summary>
    public enum DefaultBoolean
    {
        Default = 0,
        True = 1,
        False = 2
    }
}
