/*
 * Base for view models acting for the signed-in account. It captures Account.Current and sends
 * "invalid_token" for an account that is not anonymous yet has no UUID. It exposes permission
 * checks derived from the account's grants. It refreshes the subtitle, the company name, when a
 * login flag changes.
 */
using CarouselView.FormsPlugin.Abstractions;
using Core.Authentication.Model;
using Core.UI.Models;
using Core.UI.Utility;
using Core.Utility;
using Core.Utility.Custom;
using Core.Utility.Services;
using Syncfusion.SfChart.XForms;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Core.UI.ViewModels
{
	public class AuthorizedViewModelBase : NavigationPageBase
	{
		public Account LoggedInAccount { get; set; }

		public AuthorizedViewModelBase(Page page) : base(page)
		{
			LoggedInAccount = Account.Current;
			if (!LoggedInAccount.IsAnonymous && string.IsNullOrEmpty(LoggedInAccount.UUID))
			{
				MessagingCenter.Send<object, object>(LoggedInAccount, "invalid_token", null);
			}
			SubscribeWeakly(LoggedInAccount, this);
			SetSubtitle();
		}

		/// <summary>
		/// A null account counts as anonymous.
		/// </summary>
		public bool IsAnonymousUser()
		{
			return LoggedInAccount == null || LoggedInAccount.IsAnonymous;
		}

		public bool IsEditable
		{
			get
			{
				return CanEdit();
			}
		}

		/// <summary>
		/// Anonymous users may edit, share and connect to a sensor, but CanTransfer needs a
		/// signed-in account with TransferGranted.
		/// </summary>
		public virtual bool CanEdit()
		{
			return IsAnonymousUser() || LoggedInAccount.EditGranted;
		}

		public bool CanTransfer()
		{
			return !IsAnonymousUser() && LoggedInAccount.TransferGranted;
		}

		public bool CanConnectToSensor()
		{
			return IsAnonymousUser() || LoggedInAccount.AppConnectGranted;
		}

        public bool CanShare()
        {
            return IsAnonymousUser() || LoggedInAccount.ShareGranted;
        }

		/// <summary>
		/// The handler holds only a weak reference, so the account does not keep the view model
		/// alive. Once the view model is collected, the next account event removes the handler
		/// itself. That is why handler is declared before assignment, so the lambda can refer to
		/// it.
		/// </summary>
		private static void SubscribeWeakly(Account account, AuthorizedViewModelBase target)
		{
			WeakReference<AuthorizedViewModelBase> weakTarget = new WeakReference<AuthorizedViewModelBase>(target);
			PropertyChangedEventHandler handler = null;
			handler = (sender, e) =>
			{
				AuthorizedViewModelBase vm;
				if (weakTarget.TryGetTarget(out vm))
					vm.LoggedInAccount_PropertyChanged(sender, e);
				else
					account.PropertyChanged -= handler;
			};
			account.PropertyChanged += handler;
		}

		private void SetSubtitle()
		{
			Subtitle = LoggedInAccount?.CompanyName;
		}

		/// <summary>
		/// Only the two login flags refresh the subtitle; other account properties are ignored.
		/// </summary>
		private void LoggedInAccount_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "SmartRockLoggedIn":
				case "LanviNoLoggedIn":
					SetSubtitle();
					break;
			}
		}
	}
}
