/*
 * A list row for the entity cell models: left icon, title, subtitle, and a right icon that opens the row's menu
 * through the list's view model. A tap clears the list's selection so that the same row can be chosen again.
 */
namespace Core.UI.Views
{
    using System;
    using Core.Utility.Custom;
    using Xamarin.Forms;

    public partial class EntityCell : ViewCell
    {
        public EntityCell()
        {
            InitializeComponent();
        }

        protected override void OnTapped()
        {
            base.OnTapped();
            if (Parent is ListView list)
            {
                list.SelectedItem = null;
            }
        }

        void OnRightImageTapped(object sender, EventArgs e)
        {
            (Parent?.BindingContext as IGridCellWithLeftRightImagesAndTwoTitlesItemHost)?.OnRightImageTapped(BindingContext);
        }
    }
}
