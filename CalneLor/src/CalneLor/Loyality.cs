namespace CalneLor
{
    /// <summary>
    /// Loyalty programme of the signed-in client; the flyout menu keeps one.
    /// </summary>
    public class Loyality
    {
    }
}
