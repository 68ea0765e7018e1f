using HillClimbRacing.Resources;

namespace HillClimbRacing
{
    /// <summary>
    /// Provides access to string resources.
    /// </summary>
    public class LocalizedStrings
    {
        /// <summary>
        /// One shared resource instance serves every LocalizedStrings object, so bindings all read
        /// the same strings.
        /// </summary>
        private static AppResources _localizedResources = new AppResources();

        public AppResources LocalizedResources { get { return _localizedResources; } }
    }
}
