/*
 * Derives a view name by cutting the nine-character "ViewModel" length off the end, so
 * "LoginPageViewModel" becomes "LoginPage".
 */
namespace NodeV2.ViewModels.Infrastructure
{
    public static class View
    {
        public static string For(string fullName)
        {
            var viewModelNaming = "ViewModel";

            var viewName = fullName.Substring(0, fullName.Length - viewModelNaming.Length);

            return viewName;
        }
    }
}
