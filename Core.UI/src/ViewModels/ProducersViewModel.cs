/*
 * Lists the active producers so that one can be picked before moving on to its plants. The list
 * comes from the database and reloads on every Realm change notification. Each appearance, refresh
 * or Try again shows an activity indicator while the producers sync from the cloud; if the list is
 * still empty afterwards, an internet-connection alert appears carrying the menu. A picked cell
 * becomes the only checked one and the selected producer, which CanEdit and Add use.
 */
using Core.Authentication.Services;
using Core.DAL.APICloudServices;
using Core.DAL.DBModel;
using Core.UI.Models;
using Core.UI.SyncTasks;
using Core.UI.Utility;
using Core.Utility;
using Core.Utility.Custom;
using Core.Utility.Messages;
using Core.Utility.Services;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Core.UI.ViewModels
{
    public class ProducersViewModel : ListViewModelBase<Producer, ProducerCell>
    {
        #region Properties

        /// <summary>
        /// These three fields go to the Contact us dialog in this order: phone, email, then
        /// producer name, which the constructor sets to an empty string.
        /// </summary>
        private string phonenumber;
        private string email;
        private string producername;
        /// <summary>
        /// Once this is set, ReloadViewData stops taking the selection from
        /// SelectedProducerManager.
        /// </summary>
        private Producer _selectedProducer;

        #endregion // Properties

        #region Constructor

        public ProducersViewModel(ContentPage page, ProgressBar scanningbar = null)
            : base(page, scanningbar)
        {
            phonenumber = "+15550100000";
            email = "support@contact.example";
            producername = string.Empty;

            // Initialize ToolBar
            string title = 
                StringService.GetLocalizedString("producerlist_selectproducer");
            this.InitializeToolBar(title, false, false);

            // Toolbar Menu Entries
            this.LoadMenuItems();

            // Button Text
            this.BottomButtonText = 
                StringService.GetLocalizedString("all_next");

            // Request for List 
            this.DataList = 
                DalServiceManager.GetActiveProducersResult();

            // Refresh View Data
            this.ReloadViewData();
        }

        #endregion //Contructor

        #region Override

        public override void OnPageAppearing()
        {
            base.OnPageAppearing();
            DownloadData();
        }
        #endregion //Override

        #region Methods

        /// <summary>
        /// Codes 0 and 1 tell the two items apart. The same list is attached to the alert that
        /// DownloadData raises when no producers have loaded.
        /// </summary>
        private void LoadMenuItems()
        {
            //Menu Try Again
            this.MenuItems.Add(new ImageMenuItem()
            {
                Title = StringService.GetLocalizedString("all_try_again"),
                Command = new Command(() => DownloadData()),
                Code = 0
            });

            //Menu Contact Us
            this.MenuItems.Add(new ImageMenuItem()
            {
                Title = StringService.GetLocalizedString("all_contact_us"),
                Command = new Command(() => OpenContactUsDialog()),
                Code = 1
            });
        }

        /// <summary>
        /// selectedProducer的Setter，当Producer（原始本地数据）发生变化时，
        /// 重新计算Add，Edit按钮的Enable属性
        /// </summary>
        private Producer SelectedProducer
        {
            // Stores the producer, then asks the base to re-evaluate its commands, whose CanEdit
            // reads _selectedProducer.
            set
            {
                _selectedProducer = value;
                // 重新计算Add/Edit按钮的Enable属性
                this.ReEvaluateExecutionOfCommands();
            }
        }

        /// <summary>
        /// Unchecks every cell and then checks the tapped one, so at most one cell is checked.
        /// SelectedItem must already be set, because it is read before the null-conditional on the
        /// last line.
        /// </summary>
        public override void OpenSelectItemPage()
        {
            // Clear all Selected
            foreach (ProducerCell item in this.AllItems)
                if (item.IsChecked) item.IsChecked = false;

            // SelectedItem Selected 
            this.SelectedItem.IsChecked = true;

            // 更新SelectedProducer
            this.SelectedProducer = this.SelectedItem?.DBEntity;
        }

        /// <summary>
        /// Loads the list once, then reloads it on each change notification of the query. If
        /// DataList is not an IQueryable, no subscription is made.
        /// </summary>
        protected override void LoadListAndSubscribeListUpdate()
        {
            //首先加载一次客户资料
            this.ReloadViewData();
            //监控列表变化
            this.subscriptionOnListUpdateInDB = 
                (this.DataList as IQueryable<Producer>)?.SubscribeForNotifications(
                    delegate (IRealmCollection<Producer> dbsender, ChangeSet changes, Exception error)
                {
                    this.ReloadViewData();
                });
        }

        /// <summary>
        /// While nothing is selected yet, takes SelectedProducerManager's producer and checks the
        /// cell with the same UUID. After that, reloads keep the user's pick.
        /// </summary>
        protected override void ReloadViewData()
        {
            base.ReloadViewData();

            if (_selectedProducer != null)
            {
                return;
            }

            // 更新当前选择的项目
            this.SelectedProducer = SelectedProducerManager.SelectedProducer;
            // Matches cells by UUID, not by reference. With no stored selection, Equals(null) is
            // false for every cell, so none is checked.
            foreach (ProducerCell item in this.AllItems)
                if (item.DBEntity.UUID.Equals(_selectedProducer?.UUID))
                {
                    item.IsChecked = true;
                    OnPropertyChanged("AllItems");
                }
        }

        /// <summary>
        /// Starts the sync without awaiting it, so the returned task completes at once.
        /// </summary>
        public override async Task RefreshData()
        {
            DownloadData();
        }

        /// <summary>
        /// SyncProducers is called while the message is built. ConfirmAction checks the list
        /// afterwards and, when it is null or empty, raises an alert that carries the Try again and
        /// Contact us items.
        /// </summary>
        public void DownloadData()
        {
            // 后台开始更新 应用程序在每次打开，或者是从后台恢复的时候，必须要后台请求数据
            MessagingCenter.Send<object, Message>(this, "message", new Message()
            {
                // Show Alert Window
                Type = MessageType.ActivityIndicator,
                Text = StringService.GetLocalizedString("foreground_sync"),

                // Task During Loading
                TaskDuringLoading = SyncCloudTaskManager.SyncProducers(),

                // Action when Task is confirmed
                ConfirmAction = () =>
                {
                    // 如果加载失败到底，则跳出提醒
                    if (this.DataList == null || this.DataList.Count() == 0)
                        MessagingCenter.Send<object, Message>(this, "message", new Message()
                        {
                            Type = MessageType.Alert,
                            Title = StringService.GetLocalizedString("all_errortitle_internetconnection"),
                            Text = StringService.GetLocalizedString("sc_errormsg_internetconnection"),
                            MenuItems = this.MenuItems
                        });
                }
            });
        }

        private void OpenContactUsDialog()
        {
            // Preparing Receipient List
            List<string> sendDataOut = new List<string>();
            sendDataOut.Add(phonenumber);
            sendDataOut.Add(email);
            sendDataOut.Add(producername);

            MessagingCenter.Send<object, Message>(this, "message", new Message()
            {
                // Contact Us Dialog
                Type = MessageType.ContactUsDialog,
                // Binding Content
                ReferenceContentPage = (ContentPage)ContextPage,
                // Data to receipient
                ContactDetails = sendDataOut
            });
        }

        /// <summary>
        /// Passes the selected producer, which can be null, as the navigation parameter of the
        /// Plants page.
        /// </summary>
        public override void Add()
        {
            ServiceLocator.GetService<INavigationService>().
                NavigateAsync("Plants", new object[] { _selectedProducer });
        }

        /// <summary>
        /// Editing is allowed only once a producer is selected, whether picked in the list or taken
        /// from SelectedProducerManager.
        /// </summary>
        public override bool CanEdit()
        {
            return _selectedProducer != null;
        }
        #endregion // Methods
    }
}
