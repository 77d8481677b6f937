namespace NodeV2.ViewModels.Constants
{
    public class ApplicationResourcesConstants
    {
        /// <summary>
        /// Uses nameof, so each string value equals the application resource key it names.
        /// </summary>
        public const string ToolbarButtonColor = nameof(ToolbarButtonColor);
        public const string SecondaryColor = nameof(SecondaryColor);
    }
}
