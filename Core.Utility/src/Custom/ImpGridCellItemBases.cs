/*
 * Bases of the list cell models: the fields each kind of grid cell shows.
 */
namespace Core.Utility.Custom
{
    using Xamarin.Forms;

    /// <summary>
    /// Holds the bindable fields of three list cell kinds: each property keeps its value in a
    /// backing field and raises PropertyChanged under its own name through the caller-member-name
    /// default, so a bound cell updates on any change. The first kind has a formatted subtitle, a
    /// visibility flag and an image aspect; the second has a plain string subtitle; the third has
    /// only two text fields.
    /// </summary>
    public class ImpGridCellWithLeftRightImagesAndTwoTitlesItemBase : ImpNotifyPropertyChangedBase, IGridCellWithLeftRightImagesAndTwoTitlesItem
    {
        string title;
        FormattedString subtitle;
        ImageSource leftImage;
        ImageSource rightImage;
        bool isVisible = true;
        /// <summary>
        /// Images default to AspectFit: scaled to fit whole inside their area, keeping their
        /// proportions.
        /// </summary>
        Aspect aspectRatio = Aspect.AspectFit;
        FontAttributes attributes;
        /// <summary>
        /// The subtitle starts available, just as rows start visible through isVisible.
        /// </summary>
        bool isSubTitleAvailable = true;

        public string Title { get => title; set { title = value; OnPropertyChanged(); } }

        public FormattedString Subtitle { get => subtitle; set { subtitle = value; OnPropertyChanged(); } }

        /// <summary>
        /// Only LeftImage is virtual in this kind, so a subclass can supply its own left image.
        /// </summary>
        public virtual ImageSource LeftImage { get => leftImage; set { leftImage = value; OnPropertyChanged(); } }

        public ImageSource RightImage { get => rightImage; set { rightImage = value; OnPropertyChanged(); } }

        public bool IsVisible { get => isVisible; set { isVisible = value; OnPropertyChanged(); } }

        public Aspect AspectRatio { get => aspectRatio; set { aspectRatio = value; OnPropertyChanged(); } }

        public FontAttributes Attributes { get => attributes; set { attributes = value; OnPropertyChanged(); } }

        public bool IsSubTitleAvailable { get => isSubTitleAvailable; set { isSubTitleAvailable = value; OnPropertyChanged(); } }
    }

    /// <summary>
    /// Every member is virtual, so a subclass can replace any getter or setter, for example to
    /// derive Subtitle from its own data.
    /// </summary>
    public class ImpGridCellWithRightImageAndTwoTitlesItemBase : ImpNotifyPropertyChangedBase, IGridCellWithRightImageAndTwoTitles
    {
        string title;
        string subtitle;
        ImageSource leftImage;
        ImageSource rightImage;
        FontAttributes attributes;
        bool isSubTitleAvailable = true;

        public virtual string Title { get => title; set { title = value; OnPropertyChanged(); } }

        public virtual string Subtitle { get => subtitle; set { subtitle = value; OnPropertyChanged(); } }

        public virtual ImageSource LeftImage { get => leftImage; set { leftImage = value; OnPropertyChanged(); } }

        public virtual ImageSource RightImage { get => rightImage; set { rightImage = value; OnPropertyChanged(); } }

        public virtual FontAttributes Attributes { get => attributes; set { attributes = value; OnPropertyChanged(); } }

        public virtual bool IsSubTitleAvailable { get => isSubTitleAvailable; set { isSubTitleAvailable = value; OnPropertyChanged(); } }
    }

    public class ImpGridCellWithRightImageItemBase : ImpNotifyPropertyChangedBase, IGridCellWithRightImage
    {
        string field1;
        string field2;

        public string Field1 { get => field1; set { field1 = value; OnPropertyChanged(); } }

        public string Field2 { get => field2; set { field2 = value; OnPropertyChanged(); } }

        /// <summary>
        /// Protected and virtual with an empty body, so it does nothing unless a subclass overrides
        /// it.
        /// </summary>
        protected virtual void OnUnfocused()
        {
        }
    }
}
