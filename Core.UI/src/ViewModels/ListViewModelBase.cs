/*
 * Base view model for list pages that show database entities of type T as cells of type TCell. On
 * appearing it calls the subclass's LoadListAndSubscribeListUpdate, whose subscription in
 * subscriptionOnListUpdateInDB is disposed on disappearing, and cells re-read their values then
 * and on every application heartbeat. ReloadViewData turns non-deleted entities into cells, and
 * SetItems merges them into AllItems by UUID, removing vanished rows and inserting new ones in a
 * type-dependent order. It also builds the popup menu, hands a tapped row to the subclass and runs
 * pull-to-refresh syncs.
 */
using System;
using Core.UI.Models;
using Core.DAL.DBModel;
using Core.Utility.Services;
using System.Windows.Input;
using Core.Utility.Custom;
using Core.DAL.DBServices;
using Core.Utility.Popup;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using Core.Utility;
using Core.Utility.Messages;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Core.UI.SyncTasks;
using System.Threading.Tasks;

namespace Core.UI.ViewModels
{
	/// <summary>
	/// Base class for list view models.
	/// </summary>
	public abstract class ListViewModelBase<T,TCell>: ProgressBarViewModel, IPopupMenuHost<ImageMenuItem>, IBindedObservableMenuList<ImageMenuItem>,IBindedObservableList<TCell>
		where TCell : ImpEntityCellBase<T>,new()
		where T : class,IEntity,INotifyPropertyChanged
	{
        protected DALServiceManager DalServiceManager { get; private set; } = DALServiceManager.UISingleton();

		/// <summary>
		/// Gets or sets the fab command.
		/// </summary>
		/// <value>The fab command.</value>
		private ICommand _bottomButtonCommand;
		/// <summary>
		/// Gets or sets the text of the fab.
		/// </summary>
		/// <value>The text of the fab.</value>
		private string _bottomButtonText;
		/// <summary>
		/// The data list.
		/// </summary>
		protected IEnumerable<T> DataList;
		protected IDisposable subscriptionOnListUpdateInDB;
		protected bool Subscribed;
		private Color _popUpMenuBackgroundColor;
		public TCell _selectedItem;
		private ObservableCollection<TCell> _allItems = new ObservableCollection<TCell>();
		public ObservableCollection<ImageMenuItem> AllMenuItems { get; set; } = new ObservableCollection<ImageMenuItem>();
        protected List<ImageMenuItem> AllMenuItemsList { get; private set; } = new List<ImageMenuItem>();
		private bool _isListVisible = true;

		protected ListViewModelBase(ContentPage page,ProgressBar scanningbar = null) : base(page,scanningbar)
		{
			SetExecutableCommands ();

			// Hiding needs PopupMenu, which only UpdatePopupMenu creates.
			this.DismissMenu = new Command (() => 
			{
				((PopupDialog)this.PopupMenu).Show =  false;
			});
		}

        /// <summary>
        /// The heartbeat subscription is added on every appearance and removed in
        /// OnPageDisAppearing, keeping the two calls paired.
        /// </summary>
        public override void OnPageAppearing()
        {
            base.OnPageAppearing();
            LoadListAndSubscribeListUpdate();
            RefreshList();

            MessagingCenter.Subscribe<HeartBeat>(this, "application_heartbeated", (args) =>
            {
                RefreshList();
            });
        }

        public override void OnPageDisAppearing()
        {
            base.OnPageDisAppearing();
            subscriptionOnListUpdateInDB?.Dispose();
            MessagingCenter.Unsubscribe<HeartBeat>(this, "application_heartbeated");
        }


        public abstract void Add ();
		protected abstract void LoadListAndSubscribeListUpdate ();
        /// <summary>
        /// Asks each cell to re-read its entity through SetValues and raises AllItems; an empty
        /// list is skipped.
        /// </summary>
        public void RefreshList()
        {
            if (AllItems == null || AllItems.Any() == false)
                return;
            foreach (TCell item in AllItems)
            {
                item.SetValues();
            }
            OnPropertyChanged("AllItems");
        }
		///Sets the executable.
		public ICommand BottomButtonCommand {
			get {
				return _bottomButtonCommand;
			}
			// Tints the background by CanEdit alone.
			set {
				_bottomButtonCommand = value;
				OnPropertyChanged ("BottomButtonCommand");

				if (CanEdit ()) {
					this.BackgroundColor = ThemeManager.Current.BackgroundColor;
				} else {
					this.BackgroundColor = ThemeManager.Current.TextColorDisabled;
				}
			}
		}
		public string BottomButtonText{
			get { 
				return _bottomButtonText;
			}
			set{ 
				_bottomButtonText = value;
				OnPropertyChanged ("BottomButtonText");
			}
		}
		/// <summary>
		/// Res the evaluate execution of commands.
		/// </summary>
		public void ReEvaluateExecutionOfCommands()
		{
			((Command)BottomButtonCommand).ChangeCanExecute ();

		}

		/// <summary>
		/// Sets the executable commands.
		/// </summary>
		/// <returns>The executable commands.</returns>
		public void SetExecutableCommands ()
		{
			// Assigns the field directly, bypassing the setter, so no PropertyChanged or tint
			// happens at construction; Add runs only while CanEdit is true.
			_bottomButtonCommand = new Command (() => Add(), CanEdit);
		}

		/// <summary>
		/// DataList must be set first; rows flagged IsDeleted get no cell.
		/// </summary>
		protected virtual void ReloadViewData()
		{
			List<TCell> newList =DataList.Where (entity => !entity.IsDeleted).Select (item => {
				var listItem = new TCell {
					DBEntity = item
				};
				return listItem;
			}).ToList ();
			SetItems (newList);
		}
		public ObservableCollection<TCell> AllItems {
			get {
				return _allItems;
			}
			set {
				_allItems = value;
				OnPropertyChanged ("AllItems");
			}
		}

		public void SetItems(List<TCell> itemsParameter)
		{
			// Cells of rows removed from the database (the company's projects at logout) cannot be read any more.
			if (AllItems.Any(cell => cell.DBEntity is Realms.RealmObject entity && !entity.IsValid))
				AllItems = new ObservableCollection<TCell>(AllItems.Where(cell => !(cell.DBEntity is Realms.RealmObject entity) || entity.IsValid));
			// Empty input clears the list and switches to the empty-list state.
			if (itemsParameter == null || itemsParameter.Any () == false) {
				AllItems.Clear ();
				IsListVisible = false;
				return;
			}
			IsListVisible = true;
			// addedItems starts as all incoming cells. An existing cell with no incoming UUID
			// match is removed; Remove(item) takes it out of the pending additions by the cell's
			// Equals, and whatever remains is inserted.
			List<TCell> deletedItems = new List<TCell> ();
			List<TCell> addedItems = new List<TCell> ();
			addedItems.AddRange (itemsParameter);
			foreach (TCell item in AllItems) {
				if (addedItems.Find (element => element.DBEntity.UUID == item.DBEntity.UUID) == null)
				{
					deletedItems.Add (item);

				}
				addedItems.Remove (item);
			}

			if (deletedItems.Any ()) {
				foreach (TCell item in deletedItems) {
					AllItems.Remove (item);
				}
			}

			// The first added entity's type picks the order: Producer by name ascending, Plant
			// appended at the end, anything else by CreatedAt, newest first.
			if (addedItems != null && addedItems.Count > 0) {
				if (addedItems[0].DBEntity is Producer)
				{
					foreach(TCell item in addedItems)
					{
							AddSorted (item, Comparer<string>.Default);
					}
				}
				else  if (addedItems[0].DBEntity is Plant)//new plant has no creat date
				{
					foreach(TCell item in addedItems)
					{
                        AllItems.Add(item);
					}
				}
				else
				{
					foreach (TCell item in addedItems) {
						AddSorted (item, Comparer<long>.Default);
					}
				}
			}
		}

		/// <summary>
		/// Walks to the first position where the new item belongs and inserts it there; with a null
		/// comparer nothing is inserted. The string comparer is told apart by equality with
		/// Comparer&lt;string&gt;.Default. For CreatedAt values [30, 20, 10] and a new 15 the loop
		/// stops at 2, giving [30, 20, 15, 10].
		/// </summary>
		private void AddSorted(TCell item, System.Collections.IComparer comparer = null)
		{
			int i = 0;
			if (comparer != null) {
				if (comparer.Equals (Comparer<string>.Default)) {
					while (i < AllItems.Count && comparer.Compare (AllItems [i].DBEntity.Name, item.DBEntity.Name) == -1) {
						i++;
					}
				} else {
					while (i < AllItems.Count && comparer.Compare (AllItems [i].DBEntity.CreatedAt, item.DBEntity.CreatedAt) > 0) {
						i++;
					}
				}

				AllItems.Insert (i, item);
			}

		}

		/// <summary>
		/// Gets or sets the dismiss menu command.
		/// </summary>
		/// <value>The dismiss menu command.</value>
		public ICommand DismissMenu {get;set;}

		public string MenuTitle {get;set;}

		protected PopupMenu PopupMenu {get;private set;}
		public double ListViewHeight {get;set;}



		/// <summary>
		/// Each item gets 60 units of height and Android adds 50 more, so three items get 180 on
		/// iOS and 230 on Android. The ListViewHeight notification is raised before that platform
		/// adjustment, and the adjusted value goes to the new PopupMenu.
		/// </summary>
		public void UpdatePopupMenu (List<ImageMenuItem> menuItems, string name, Color color, double listviewheight = 0.0)
		{
			AllMenuItems.Clear ();

			foreach (var item in menuItems) {
				AllMenuItems.Add (item);
			}

			OnPropertyChanged ("AllMenuItems");
			MenuTitle = name;

			ListViewHeight = this.AllMenuItems.Count * 40 + (20 * this.AllMenuItems.Count);

			PopUpMenuBackgroundColor = color;

			OnPropertyChanged("MenuTitle");
			OnPropertyChanged ("ListViewHeight");
			OnPropertyChanged ("BackgroundColor");
			switch (Device.RuntimePlatform) {
			case ("iOS"):
				ListViewHeight = this.AllMenuItems.Count * 40 + (20 * this.AllMenuItems.Count);
				break;
			case ("Android"):
				ListViewHeight = this.AllMenuItems.Count * 40 + (20 * this.AllMenuItems.Count) + 50;
				break;
			}
			PopupMenu= new PopupMenu (this.ContextPage, ListViewHeight);
		}
		/// <summary>
		/// Gets or sets the color of the pop up menu background.
		/// </summary>
		/// <value>The color of the pop up menu background.</value>
		public Xamarin.Forms.Color PopUpMenuBackgroundColor{
			get {
				return _popUpMenuBackgroundColor;
			}
			set{
				_popUpMenuBackgroundColor = value;
				OnPropertyChanged ("PopUpMenuBackgroundColor");
			}
		}
		public IEntity SelectedEntity{ get; private set;}

		public TCell SelectedItem {
			get {
				return _selectedItem;
			}
			// Null is ignored. OpenSelectItemPage runs while SelectedItem still holds the tapped
			// cell and SelectedEntity still the previous one; afterwards the field is cleared
			// without a notification.
			set {
				if (object.Equals (value, null)) {
					return;
				}
                _selectedItem = value;
				OnPropertyChanged("SelectedItem");
				OpenSelectItemPage ();
				//pass selecteditem to the page
				SelectedEntity = _selectedItem.DBEntity;
				_selectedItem = null;

			}
		}
		private bool _isRefreshing;

		/// <summary>
		/// Counts menu items; it is not a pixel size.
		/// </summary>
		public double Height { 
			get {
				return AllMenuItems.Count;			
			}		
		}

		public bool IsRefreshing {
			get { return _isRefreshing; }
			set {
				_isRefreshing = value;
				OnPropertyChanged ("IsRefreshing");
			}
		}

		/// <summary>
		/// Each read returns a new Command that shows the refresh indicator while RefreshData runs.
		/// </summary>
		public ICommand RefreshCommand {
			get {
				return new Command (async () => {
					IsRefreshing = true;
					await RefreshData ();
					IsRefreshing = false;
				});
			}
		}

		public abstract void OpenSelectItemPage ();

		/// <summary>
		/// Waits for the project sync, calls the image upload without awaiting it, then refreshes
		/// the cells.
		/// </summary>
		public virtual async Task RefreshData ()
		{
            await SyncCloudTaskManager.SyncProjects(true);
            AzureImageUpladingTaskManager.UploadAllImages(true);
            RefreshList ();
		}

		public bool IsListVisible {
			get {
				return _isListVisible;
			}

			// Keeps IsEmptyList the inverse of this flag.
			set {
				_isListVisible = value;
				OnPropertyChanged ("IsListVisible");
                if (_isListVisible)
                    IsEmptyList = false;
                else
                    IsEmptyList = true;
			}
		}

		private bool _isEmptyList;

		public bool IsEmptyList {
			get {
				return _isEmptyList;
			}

			set {
				_isEmptyList = value;
				OnPropertyChanged ("IsEmptyList");
			}
		}
	}
}
