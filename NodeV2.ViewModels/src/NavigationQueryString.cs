/*
 * Builds the query string for a selected program; for example, 'B' gives "selectedProgram=B".
 */
namespace NodeV2.ViewModels
{
    class NavigationQueryString
    {
        const string SelectedProgramKey = "selectedProgram";

        internal static string SelectedProgram(char selectedProgram) =>
            $"{SelectedProgramKey}={selectedProgram}";
    }
}
