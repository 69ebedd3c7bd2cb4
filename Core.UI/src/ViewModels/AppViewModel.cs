/*
 * Provides a fixed header string for binding that never changes.
 */
namespace Core.UI.ViewModels
{
    public class AppViewModel
    {
        public string HeaderText
        {
            get { return "Control Template Demo App"; }
        }
    }
}
