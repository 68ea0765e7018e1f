namespace HillClimbRacing.Resources
{
    /// <summary>
    /// The app's string resources, served through LocalizedStrings; the project reads none yet.
    /// </summary>
    public class AppResources
    {
    }
}
