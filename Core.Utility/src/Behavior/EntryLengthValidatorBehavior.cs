/*
 * Keeps an Entry's text within MaxLength by putting back the previous text whenever an edit makes
 * it longer.
 */
namespace Core.Utility.Behavior
{
    using System;
    using Xamarin.Forms;

    /// <summary>
    /// Validate the lenght of a string in an entry element
    /// </summary>
    public class EntryLengthValidatorBehavior : Behavior<Entry>
	{
		/// <summary>
		/// The default int.MaxValue means there is no limit until MaxLength is set.
		/// </summary>
		public static readonly BindableProperty MaxLengthProperty =
			BindableProperty.Create (
										propertyName:  "MaxLength", 
										returnType: typeof(int), 
										declaringType: typeof(EntryLengthValidatorBehavior), 
										defaultValue: int.MaxValue);

		public int MaxLength
		{
			get { return (int)GetValue (MaxLengthProperty); }
			set { SetValue (MaxLengthProperty, value); }
		}

		protected override void OnAttachedTo (Entry bindable)
		{
			base.OnAttachedTo (bindable);
			bindable.TextChanged += OnEntryTextChanged;
		}

		protected override void OnDetachingFrom (Entry bindable)
		{
			base.OnDetachingFrom (bindable);
			bindable.TextChanged -= OnEntryTextChanged;
		}

		void OnEntryTextChanged (object sender, TextChangedEventArgs e)
		{
			var entry = (Entry)sender;

			if (!String.IsNullOrEmpty (entry.Text) && entry.Text.Length > this.MaxLength) {
				// Unhooking first stops the reverting assignment below from re-entering this
				// handler.
				entry.TextChanged -= this.OnEntryTextChanged;
			    // With MaxLength 3, typing d after abc gives abcd, which has length 4, so the text
			    // goes back to abc.
			    entry.Text = e.OldTextValue;
				entry.TextChanged += this.OnEntryTextChanged;
			}
		}
    }
}
