/*
 * Two splash page modes: app launch or a transition.
 */
namespace Core.UI.Views
{
    public enum SplashPageOpenType
    {
        Launching,
        Transition
    }
}
