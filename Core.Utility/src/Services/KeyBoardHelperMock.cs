/*
 * Keyboard helper for mockup mode whose HideKeyboard does nothing.
 */
namespace Core.Utility.Services
{
    public class KeyBoardHelperMock : IKeyboardHelper
    {
        public void HideKeyboard()
        {
        }
    }
}
