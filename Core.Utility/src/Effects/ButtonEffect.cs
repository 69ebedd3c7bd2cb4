/*
 * Attached bool properties that put a platform effect on any View: setting IsLowercase or
 * IsBorderless to true adds a new LowercaseButtonEffect or BorderlessButtonEffect to the view's
 * Effects, and setting it back to false removes the first effect of that type. Both pairs follow
 * the same pattern of getter, setter and change handler.
 */
using System.Linq;
using Xamarin.Forms;

namespace Core.Utility.Effects
{
    public static class ButtonEffect
    {
		/// <summary>
		/// Defaults to false, so a view has no lowercase effect until the property is set to true.
		/// </summary>
		public static readonly BindableProperty IsLowercaseProperty =
            BindableProperty.CreateAttached ("IsLowercase", typeof(bool), typeof(ButtonEffect), false, propertyChanged: OnIsLowercaseChanged);

		public static bool GetIsLowercase (BindableObject view)
		{
			return (bool)view.GetValue (IsLowercaseProperty);
		}

		public static void SetIsLowercase (BindableObject view, bool value)
		{
			view.SetValue (IsLowercaseProperty, value);
		}

		static void OnIsLowercaseChanged (BindableObject bindable, object oldValue, object newValue)
		{
			// Bindables that are not a View have no Effects collection, so they are ignored.
			var view = bindable as View;
			if (view == null) {
				return;
			}
			bool attached = (bool)newValue;
			if (attached) {
				view.Effects.Add (new LowercaseButtonEffect ());
			} else {
				// Only the first match is removed, so each change to false undoes one earlier add.
				var toRemove = view.Effects.FirstOrDefault (e => e is LowercaseButtonEffect);
                if (toRemove != null) {
                    view.Effects.Remove(toRemove);
                }
			}
		}

		public static readonly BindableProperty IsBorderlessProperty =
			BindableProperty.CreateAttached ("IsBorderless", typeof(bool), typeof(ButtonEffect), false, propertyChanged: OnIsBorderlessChanged);

		public static bool GetIsBorderless (BindableObject view)
		{
			return (bool)view.GetValue (IsBorderlessProperty);
		}

		public static void SetIsBorderless (BindableObject view, bool value)
		{
			view.SetValue (IsBorderlessProperty, value);
		}

		static void OnIsBorderlessChanged (BindableObject bindable, object oldValue, object newValue)
		{
			var view = bindable as View;
			if (view == null) {
				return;
			}
			bool attached = (bool)newValue;
            if (attached)
            {
                view.Effects.Add(new BorderlessButtonEffect());
            }
            else
            {
                var toRemove = view.Effects.FirstOrDefault(e => e is BorderlessButtonEffect);
                if (toRemove != null) {
                    view.Effects.Remove(toRemove);
                }
			}
		}
    }
}
