namespace BuildPostProcessors
{
    /// <summary>
    /// A step run after a build. A step that cannot run for the build's target says why.
    /// </summary>
    public class BuildPostProcessorBase
    {
        public virtual string CompatibilityWarning
        {
            get { return null; }
        }
    }
}
