/*
 * Service with a single call that hides the on-screen keyboard.
 */
namespace Core.Utility.Services
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
