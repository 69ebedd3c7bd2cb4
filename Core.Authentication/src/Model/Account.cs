/*
 * Holds the signed-in or anonymous user's profile, token and permission set, and persists them
 * through LocalStorage under fixed keys. A single shared instance is created lazily by Current;
 * its constructor reads the stored account type, and Set loads the matching token, permissions and
 * details. Update reloads that instance from storage, and Reset wipes the authed data and falls
 * back to anonymous. Save writes any instance's token, flags and details back and copies them into
 * the shared instance. The nine Granted properties are views over the Permissions list, while the
 * three LoggedIn flags live only in storage.
 */
using Core.Utility;
using Core.Utility.Custom;
using Core.Utility.Extentions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Core.Authentication.Model
{
	public class Account : ImpNotifyPropertyChangedBase
	{
		/// <summary>
		/// Each value is stored in LocalStorage under one of these keys, so renaming a key makes
		/// values saved under the old name unreachable.
		/// </summary>
		private const string KeyEvraVelLoggedIn = "Core.Authentication.CloudAuthenticationServices.Account.KeyEvraVelLoggedIn";
		private const string KeySmartRockLoggedIn = "Core.Authentication.CloudAuthenticationServices.Account.SmartRockLoggedIn";
		private const string KeyLanviNoLoggedIn = "Core.Authentication.CloudAuthenticationServices.Account.LanviNoLoggedIn";
		private const string KeyUUID = "Core.Authentication.CloudAuthenticationServices.Account.KeyUUID";
		private const string KeyCompanyUUID = "Core.Authentication.CloudAuthenticationServices.Account.CompanyUUID";
		private const string KeyCompanyLogo = "Core.Authentication.CloudAuthenticationServices.Account.CompanyLogo";
		private const string KeyCompanyName = "Core.Authentication.CloudAuthenticationServices.Account.CompanyName";
		private const string KeyUserName = "Core.Authentication.CloudAuthenticationServices.Account.UserName";
		private const string KeyFirstName = "Core.Authentication.CloudAuthenticationServices.Account.FirstName";
		private const string KeyLastName = "Core.Authentication.CloudAuthenticationServices.Account.LastName";
		private const string KeyEmail = "Core.Authentication.CloudAuthenticationServices.Account.Email";
		private const string KeyAvatar = "Core.Authentication.CloudAuthenticationServices.Account.Avatar";
		private const string KeyTimezone = "Core.Authentication.CloudAuthenticationServices.Account.Timezone";
		private const string KeyUserRole = "Core.Authentication.CloudAuthenticationServices.Account.KeyUserRole";
		private const string KeyTransferGranted = "Core.Authentication.CloudAuthenticationServices.Account.TransferGranted";
		private const string KeyEditGranted = "Core.Authentication.CloudAuthenticationServices.Account.EditGranted";
		private const string KeyMixGranted = "Core.Authentication.CloudAuthenticationServices.Account.MixGranted";
		private const string KeyReadGranted = "Core.Authentication.CloudAuthenticationServices.Account.ReadGranted";
		private const string KeyShareGranted = "Core.Authentication.CloudAuthenticationServices.Account.ShareGranted";
		private const string KeyGlobalDeletedGranted = "Core.Authentication.CloudAuthenticationServices.Account.GlobalDeletedGranted";
		private const string KeyLocalDeletedGranted = "Core.Authentication.CloudAuthenticationServices.Account.LocalDeletedGranted";
		private const string KeyArchiveProjectGranted = "Core.Authentication.CloudAuthenticationServices.Account.ArchiveProjectGranted";
		private const string KeyAppConnectGranted = "Core.Authentication.CloudAuthenticationServices.Account.AppConnectGranted";
        private const string KeyCurrentAccountType = "Core.Authentication.CloudAuthenticationServices.Account.KeyCurrentAccountType";
        /// <summary>
        /// Shared instance returned by Current. It is volatile so that a thread outside the lock
        /// sees a fully published reference. Methods that throw when this != _instance may only be
        /// called on this object.
        /// </summary>
        private static volatile Account _instance;

		/// <summary>
		/// Fields marked JsonIgnore are not read from the server JSON; they are filled from
		/// LocalStorage by SetAuthedDetails or assigned directly before Save.
		/// </summary>
		[JsonIgnore]
		public string CompanyUUID { get; set; }

		[JsonIgnore]
		public string UUID { get; set; }

		[JsonIgnore]
		public string CompanyLogo { get; set; }

		[JsonIgnore]
		public string CompanyName { get; set; }

		/// <summary>
		/// Only username, first and last name, email, login and join dates and roles are mapped
		/// from JSON; Token has no attribute, so it uses its property name.
		/// </summary>
		[JsonProperty("username")]
		public string UserName { get; set; }

		/// <summary>
		/// Password is not among the stored keys, so it exists only in memory.
		/// </summary>
		[JsonIgnore]
		public string Password { get; set; }

		[JsonProperty("first_name")]
		public string FirstName { get; set; }

		[JsonProperty("last_name")]
		public string LastName { get; set; }

		[JsonProperty("email")]
		public string Email { get; set; }

		[JsonProperty("last_login")]
		public DateTime? LastLoginDateTime { get; set; }

		[JsonProperty("date_joined")]
		public DateTime? JoinedDateTime { get; set; }

		[JsonProperty("roles")]
		public Roles Roles { get; set; }

		[JsonIgnore]
		public string Role { get; set; }

		[JsonIgnore]
		public string Avatar { get; set; }

		/// <summary>
		/// Returns the avatar as an image. It falls back to the bundled profileicon.png when Avatar
		/// is null or empty, or when ToImageSource yields null, so callers get a source rather than
		/// null.
		/// </summary>
		public ImageSource GetAvatarImageSource()
		{
			if (string.IsNullOrEmpty(Avatar))
			{
				return ImageSource.FromFile("profileicon.png");
			}
			else
			{
				var image = Avatar.ToImageSource();
				if(image != null)
				{
					return image;
				}
				else
				{
					return ImageSource.FromFile("profileicon.png");
				}
			}
		}

		/// <summary>
		/// WebAccess is never written to storage, so it does not survive a reload through Set,
		/// unlike Timezone.
		/// </summary>
		[JsonIgnore]
		public bool WebAccess { get; set; }

		[JsonIgnore]
		public string Timezone { get; set; }

		/// <summary>
		/// Token is replaced, never mutated, by SetAuthedToken and SetAnonymousToken; Save and the
		/// Remove methods dereference it, so it must be set before they run.
		/// </summary>
		public Token Token { get; set; }

		/// <summary>
		/// The LoggedIn flags have no backing field: every get reads LocalStorage and every set
		/// writes and commits immediately, so all Account instances see the same value.
		/// </summary>
		[JsonIgnore]
		public bool EvraVelLoggedIn
		{
			get { return LocalStorage.GetBool(KeyEvraVelLoggedIn); }
			set { LocalStorage.Save(KeyEvraVelLoggedIn, value); LocalStorage.Commit(); OnPropertyChanged("EvraVelLoggedIn"); }
		}

		[JsonIgnore]
		public bool SmartRockLoggedIn
		{
			get { return LocalStorage.GetBool(KeySmartRockLoggedIn); }
			set { LocalStorage.Save(KeySmartRockLoggedIn, value); LocalStorage.Commit(); OnPropertyChanged("SmartRockLoggedIn"); }
		}

		[JsonIgnore]
		public bool LanviNoLoggedIn
		{
			get { return LocalStorage.GetBool(KeyLanviNoLoggedIn); }
			set { LocalStorage.Save(KeyLanviNoLoggedIn, value); LocalStorage.Commit(); OnPropertyChanged("LanviNoLoggedIn"); }
		}

        /// <summary>
        /// Compares the in-memory AccountType, not the stored one.
        /// </summary>
        [JsonIgnore]
        public bool IsAnonymous { get { return AccountType == AccountType.Anonymous; } }

        [JsonIgnore]
		public AccountType AccountType { get; set; }

        /// <summary>
        /// Persisted account type, usable only on the shared instance; other instances throw. The
        /// getter returns the raw stored value without mapping Invalid to Anonymous, as the
        /// constructor and Update do. The setter also updates AccountType in memory and commits the
        /// value.
        /// </summary>
        [JsonIgnore]
        public AccountType CurrentAccountType
        {
            get
            {
                if (this != _instance)
                {
                    throw new Exception("Invalid Operation");
                }

                return (AccountType)LocalStorage.GetInt(KeyCurrentAccountType);
            }
            set
            {
                if (this != _instance)
                {
                    throw new Exception("Invalid Operation");
                }

                _instance.AccountType = value;

                LocalStorage.Save(KeyCurrentAccountType, (int)value);
                LocalStorage.Commit();
            }
        }

		/// <summary>
		/// Permissions is the single source of truth for the Granted properties; it starts empty
		/// and is refilled by Set, Reset and the Granted setters.
		/// </summary>
		[JsonIgnore]
		public IList<PermissionType> Permissions { get; set; } = new List<PermissionType>();

        /// <summary>
        /// With the default Current, the type comes from storage, and a stored Invalid becomes
        /// Anonymous; any other argument is used as given. Set then loads state for Anonymous or
        /// Authed only, so for other types Token stays null.
        /// </summary>
        public Account(AccountType accountType = AccountType.Current)
        {
            if (accountType == AccountType.Current)
            {
                AccountType = (AccountType)LocalStorage.GetInt(KeyCurrentAccountType);
                if (AccountType == AccountType.Invalid)
                {
                    AccountType = AccountType.Anonymous;
                }
			}
			else
			{
                AccountType = accountType;
			}

			Set();
        }

        /// <summary>
        /// Rereads the stored type and reloads the shared instance, overwriting unsaved in-memory
        /// changes. For Anonymous only the token and permissions are replaced, and the profile
        /// fields keep their values.
        /// </summary>
        public void Update()
        {
            if (this != _instance)
            {
                throw new Exception("Invalid Operation.");
            }

            AccountType = (AccountType)LocalStorage.GetInt(KeyCurrentAccountType);
            if (AccountType == AccountType.Invalid)
            {
                AccountType = AccountType.Anonymous;
            }

            Set();
        }

		/// <summary>
		/// Anonymous gets the fixed default permissions; Authed reads permissions, token and
		/// profile fields back from storage.
		/// </summary>
		private void Set()
		{
			if (AccountType == AccountType.Anonymous)
			{
				SetAnonymousPermissions();
				SetAnonymousToken();
			}
            else if (AccountType == AccountType.Authed)
			{
				SetAuthedPermissions();
				SetAuthedToken();
				SetAuthedDetails();
			}
		}

        /// <summary>
        /// Removes the stored flags, authed token and profile, persists Anonymous as the current
        /// type, then installs a fresh anonymous token and the default permissions.
        /// </summary>
        public void Reset()
        {
            if (this != _instance)
            {
                throw new Exception("Invalid Operation.");
            }

            RemoveAuthedPermissions();
            RemoveAuthedToken();
            RemoveAuthedDetails();
            CurrentAccountType = AccountType.Anonymous;

			AccountType = AccountType.Anonymous;
			// Checks the token object still held from before the reset, so it acts only when that
			// token is anonymous. It runs before SetAnonymousToken; otherwise the new token would
			// be the one checked and removed.
			RemoveAnonymousToken();
			SetAnonymousToken();
			SetAnonymousPermissions();
        }

		/// <summary>
		/// Each removal acts only when the held token's type matches, so Reset can call both
		/// without knowing which kind is held.
		/// </summary>
		private void RemoveAnonymousToken()
		{
            if (this != _instance)
            {
                throw new Exception("Invalid Operation.");
            }

            if (Token.AccountType == AccountType.Anonymous)
            {
                Token.Remove();
            }
		}

        private void RemoveAuthedToken()
        {
            if (this != _instance)
            {
                throw new Exception("Invalid Operation.");
            }

            if (Token.AccountType == AccountType.Authed)
            {
                Token.Remove();
            }
        }

        /// <summary>
        /// Clears the profile in memory and in storage, committing once; KeyUserRole is removed by
        /// RemoveAuthedPermissions instead.
        /// </summary>
        private void RemoveAuthedDetails()
		{
			if (this != _instance)
			{
				throw new Exception("Invalid Operation.");
			}

			UUID = null;
			CompanyUUID = null;
			CompanyLogo = null;
			CompanyName = null;
			UserName = null;
			FirstName = null;
			LastName = null;
			Email = null;
			Role = null;
			Avatar = null;
			Timezone = null;

			LocalStorage.Remove(KeyUUID);
			LocalStorage.Remove(KeyCompanyUUID);
			LocalStorage.Remove(KeyCompanyLogo);
			LocalStorage.Remove(KeyCompanyName);
			LocalStorage.Remove(KeyUserName);
			LocalStorage.Remove(KeyFirstName);
			LocalStorage.Remove(KeyLastName);
			LocalStorage.Remove(KeyEmail);
			LocalStorage.Remove(KeyAvatar);
			LocalStorage.Remove(KeyTimezone);
			LocalStorage.Commit();
		}

		/// <summary>
		/// Can run on any instance: it always writes the token, and for Authed also the flags and
		/// profile, then mirrors them onto the shared instance if one exists. The account type
		/// itself is not stored here; only the CurrentAccountType setter stores it.
		/// </summary>
		public void Save()
		{
			SaveToken();

            if (AccountType == AccountType.Authed)
            {
                SaveAuthedPermissions();
                SaveAuthedDetails();
            }
        }

		private void SaveToken()
		{
			Token.Save();
		}

		/// <summary>
		/// Stores each profile value and commits once. It reads the _instance field rather than
		/// Current, so a save never creates the singleton; when this is the singleton, the copies
		/// are self-assignments.
		/// </summary>
		private void SaveAuthedDetails()
		{
			LocalStorage.Save(KeyUUID, UUID);
			LocalStorage.Save(KeyCompanyUUID, CompanyUUID);
			LocalStorage.Save(KeyCompanyLogo, CompanyLogo);
			LocalStorage.Save(KeyCompanyName, CompanyName);
			LocalStorage.Save(KeyUserName, UserName);
			LocalStorage.Save(KeyFirstName, FirstName);
			LocalStorage.Save(KeyLastName, LastName);
			LocalStorage.Save(KeyEmail, Email);
			LocalStorage.Save(KeyAvatar, Avatar);
			LocalStorage.Save(KeyTimezone, Timezone);
			// Role is written here and again by SaveAuthedPermissions under the same key.
			LocalStorage.Save(KeyUserRole, Role);
			LocalStorage.Commit();

            if (_instance == null)
            {
                return;
            }

			_instance.UUID = UUID;
			_instance.CompanyUUID = CompanyUUID;
			_instance.CompanyLogo = CompanyLogo;
			_instance.CompanyName = CompanyName;
			_instance.UserName = UserName;
			_instance.FirstName = FirstName;
			_instance.LastName = LastName;
			_instance.Email = Email;
			_instance.Avatar = Avatar;
			_instance.Timezone = Timezone;
			_instance.Role = Role;
		}

		/// <summary>
		/// Clears the in-memory list and removes the nine flag keys plus the role key, committing
		/// once.
		/// </summary>
		private void RemoveAuthedPermissions()
		{
			Permissions.Clear();

			LocalStorage.Remove(KeyTransferGranted);
			LocalStorage.Remove(KeyEditGranted);
			LocalStorage.Remove(KeyMixGranted);
			LocalStorage.Remove(KeyReadGranted);
			LocalStorage.Remove(KeyShareGranted);
			LocalStorage.Remove(KeyGlobalDeletedGranted);
			LocalStorage.Remove(KeyLocalDeletedGranted);
			LocalStorage.Remove(KeyArchiveProjectGranted);
			LocalStorage.Remove(KeyAppConnectGranted);

			LocalStorage.Remove(KeyUserRole);
			LocalStorage.Commit();
		}

		/// <summary>
		/// Writes each Granted flag, derived from Permissions, plus the role. Copying through the
		/// shared instance's Granted setters updates its list and raises PropertyChanged for every
		/// flag, even unchanged ones.
		/// </summary>
		private void SaveAuthedPermissions()
		{
			LocalStorage.Save(KeyTransferGranted, TransferGranted);
			LocalStorage.Save(KeyEditGranted, EditGranted);
			LocalStorage.Save(KeyMixGranted, MixGranted);
			LocalStorage.Save(KeyReadGranted, ReadGranted);
			LocalStorage.Save(KeyShareGranted, ShareGranted);
			LocalStorage.Save(KeyGlobalDeletedGranted, GlobalDeletedGranted);
			LocalStorage.Save(KeyLocalDeletedGranted, LocalDeletedGranted);
			LocalStorage.Save(KeyArchiveProjectGranted, ArchiveProjectGranted);
			LocalStorage.Save(KeyAppConnectGranted, AppConnectGranted);
			LocalStorage.Save(KeyUserRole, Role);
			LocalStorage.Commit();

            if (_instance == null)
			{
				return;
			}

			// For example, if this account holds AppTransfer and the shared one does not, the
			// assignment adds it there; a flag that is false here removes it there.
			_instance.TransferGranted = TransferGranted;
			_instance.EditGranted = EditGranted;
			_instance.MixGranted = MixGranted;
			_instance.ReadGranted = ReadGranted;
			_instance.ShareGranted = ShareGranted;
			_instance.GlobalDeletedGranted = GlobalDeletedGranted;
			_instance.LocalDeletedGranted = LocalDeletedGranted;
			_instance.ArchiveProjectGranted = ArchiveProjectGranted;
			_instance.AppConnectGranted = AppConnectGranted;
		}

		/// <summary>
		/// Counterpart of SaveAuthedDetails, reading back the same keys, including the role.
		/// </summary>
		private void SetAuthedDetails()
		{
			UUID = LocalStorage.GetString(KeyUUID);
			CompanyUUID = LocalStorage.GetString(KeyCompanyUUID);
			CompanyLogo = LocalStorage.GetString(KeyCompanyLogo);
			CompanyName = LocalStorage.GetString(KeyCompanyName);
			UserName = LocalStorage.GetString(KeyUserName);
			FirstName = LocalStorage.GetString(KeyFirstName);
			LastName = LocalStorage.GetString(KeyLastName);
			Email = LocalStorage.GetString(KeyEmail);
			Role = LocalStorage.GetString(KeyUserRole);
			Avatar = LocalStorage.GetString(KeyAvatar);
			Timezone = LocalStorage.GetString(KeyTimezone);
		}

		/// <summary>
		/// A new Token object each time, so references to the previous one held elsewhere are not
		/// updated.
		/// </summary>
		private void SetAuthedToken()
		{
			Token = new Token(AccountType.Authed);
		}

		/// <summary>
		/// Rebuilds the list from the nine stored flags; ReadGranted maps to AppView and
		/// GlobalDeletedGranted to AppDelete, matching the Granted properties. The list order
		/// follows these checks.
		/// </summary>
		private void SetAuthedPermissions()
		{
			Permissions.Clear();

			if (LocalStorage.GetBool(KeyTransferGranted))
			{
				Permissions.Add(PermissionType.AppTransfer);
			}

			if (LocalStorage.GetBool(KeyEditGranted))
			{
				Permissions.Add(PermissionType.AppEdit);
			}

			if (LocalStorage.GetBool(KeyReadGranted))
			{
				Permissions.Add(PermissionType.AppView);
			}

			if (LocalStorage.GetBool(KeyShareGranted))
			{
				Permissions.Add(PermissionType.Share);
			}

			if (LocalStorage.GetBool(KeyGlobalDeletedGranted))
			{
				Permissions.Add(PermissionType.AppDelete);
			}

			if (LocalStorage.GetBool(KeyLocalDeletedGranted))
			{
				Permissions.Add(PermissionType.LocalDelete);
			}

			if (LocalStorage.GetBool(KeyArchiveProjectGranted))
			{
				Permissions.Add(PermissionType.ArchiveProject);
			}

			if (LocalStorage.GetBool(KeyAppConnectGranted))
			{
				Permissions.Add(PermissionType.AppConnect);
			}

			if (LocalStorage.GetBool(KeyMixGranted))
			{
				Permissions.Add(PermissionType.AppMix);
			}
		}

		private void SetAnonymousToken()
		{
			Token = new Token(AccountType.Anonymous);
		}

		/// <summary>
		/// Creates the shared instance lazily with double-checked locking. The outer test skips the
		/// lock once the instance is set, and the inner test stops two threads that both saw null
		/// from building two instances. The first access therefore loads the persisted account.
		/// </summary>
		public static Account Current
		{
			get
			{
				if(_instance == null)
				{
					lock(_lockObj)
					{
						if(_instance == null)
						{
							_instance = new Account();
						}
					}
				}

                return _instance;
            }
		}

		/// <summary>
		/// Resets the list to the fixed anonymous set of seven permissions: every permission except
		/// AppTransfer and AppDelete. Clearing first means repeated calls never duplicate entries.
		/// </summary>
		public void SetAnonymousPermissions()
		{
			Permissions.Clear();

			Permissions.Add(PermissionType.AppEdit);
			Permissions.Add(PermissionType.AppMix);
			Permissions.Add(PermissionType.AppView);
			Permissions.Add(PermissionType.Share);
			Permissions.Add(PermissionType.LocalDelete);
			Permissions.Add(PermissionType.ArchiveProject);
			Permissions.Add(PermissionType.AppConnect);
		}

		/// <summary>
		/// Lock used only by Current; as a static initializer it is set before Current can first
		/// run.
		/// </summary>
		private static readonly object _lockObj = new object();

		/// <summary>
		/// These six flags are plain in-memory values, never saved by Save or read by Set.
		/// </summary>
		[JsonIgnore]
		public bool CompanyEvraVelGranted { get; set; }

		[JsonIgnore]
		public bool CompanySmartRockGranted { get; set; }

		[JsonIgnore]
		public bool CompanyLanviNoGranted { get; set; }

		[JsonIgnore]
		public bool UserEvraVelGranted { get; set; }

		[JsonIgnore]
		public bool UserSmartRockGranted { get; set; }

		[JsonIgnore]
		public bool UserLanviNoGranted { get; set; }


		/// <summary>
		/// Each Granted property is a view over Permissions. The getter tests membership; the
		/// setter adds the permission only if absent and removes it only if present, so it never
		/// creates duplicates, and it raises PropertyChanged on every set. Example: with
		/// Permissions empty, TransferGranted = true gives [AppTransfer], and setting it true again
		/// leaves one entry. Changes reach storage only through Save.
		/// </summary>
		[JsonIgnore]
		public bool TransferGranted
		{
			get { return Permissions.Contains(PermissionType.AppTransfer); }
			set
			{
				if (value && !Permissions.Contains(PermissionType.AppTransfer))
				{
					Permissions.Add(PermissionType.AppTransfer);
				}
				else if (!value && Permissions.Contains(PermissionType.AppTransfer))
				{
					Permissions.Remove(PermissionType.AppTransfer);
				}
				OnPropertyChanged("TransferGranted");
			}
		}

		[JsonIgnore]
		public bool EditGranted
		{
			get { return Permissions.Contains(PermissionType.AppEdit); }
			set
			{
				if (value && !Permissions.Contains(PermissionType.AppEdit))
				{
					Permissions.Add(PermissionType.AppEdit);
				}
				else if (!value && Permissions.Contains(PermissionType.AppEdit))
				{
					Permissions.Remove(PermissionType.AppEdit);
				}
				OnPropertyChanged("EditGranted");
			}
		}

		[JsonIgnore]
		public bool MixGranted
		{
			get { return Permissions.Contains(PermissionType.AppMix); }
			set
			{
				if (value && !Permissions.Contains(PermissionType.AppMix))
				{
					Permissions.Add(PermissionType.AppMix);
				}
				else if (!value && Permissions.Contains(PermissionType.AppMix))
				{
					Permissions.Remove(PermissionType.AppMix);
				}
				OnPropertyChanged("MixGranted");
			}
		}

		[JsonIgnore]
		public bool AppConnectGranted
		{
			get { return Permissions.Contains(PermissionType.AppConnect); }
			set
			{
				if (value && !Permissions.Contains(PermissionType.AppConnect))
				{
					Permissions.Add(PermissionType.AppConnect);
				}
				else if (!value && Permissions.Contains(PermissionType.AppConnect))
				{
					Permissions.Remove(PermissionType.AppConnect);
				}
				OnPropertyChanged("AppConnectGranted");
			}
		}

		/// <summary>
		/// ReadGranted tracks AppView, the same permission the anonymous set includes.
		/// </summary>
		[JsonIgnore]
		public bool ReadGranted
		{
			get { return Permissions.Contains(PermissionType.AppView); }
			set
			{
				if (value && !Permissions.Contains(PermissionType.AppView))
				{
					Permissions.Add(PermissionType.AppView);
				}
				else if (!value && Permissions.Contains(PermissionType.AppView))
				{
					Permissions.Remove(PermissionType.AppView);
				}
				OnPropertyChanged("ReadGranted");
			}
		}

		[JsonIgnore]
		public bool ShareGranted
		{
			get { return Permissions.Contains(PermissionType.Share); }
			set
			{
				if (value && !Permissions.Contains(PermissionType.Share))
				{
					Permissions.Add(PermissionType.Share);
				}
				else if (!value && Permissions.Contains(PermissionType.Share))
				{
					Permissions.Remove(PermissionType.Share);
				}
				OnPropertyChanged("ShareGranted");
			}
		}

		/// <summary>
		/// GlobalDeletedGranted tracks AppDelete, one of the two permissions the anonymous set
		/// lacks.
		/// </summary>
		[JsonIgnore]
		public bool GlobalDeletedGranted
		{
			get { return Permissions.Contains(PermissionType.AppDelete); }
			set
			{
				if (value && !Permissions.Contains(PermissionType.AppDelete))
				{
					Permissions.Add(PermissionType.AppDelete);
				}
				else if (!value && Permissions.Contains(PermissionType.AppDelete))
				{
					Permissions.Remove(PermissionType.AppDelete);
				}
				OnPropertyChanged("GlobalDeletedGranted");
			}
		}

		[JsonIgnore]
		public bool LocalDeletedGranted
		{
			get { return Permissions.Contains(PermissionType.LocalDelete); }
			set
			{
				if (value && !Permissions.Contains(PermissionType.LocalDelete))
				{
					Permissions.Add(PermissionType.LocalDelete);
				}
				else if (!value && Permissions.Contains(PermissionType.LocalDelete))
				{
					Permissions.Remove(PermissionType.LocalDelete);
				}
				OnPropertyChanged("LocalDeletedGranted");
			}
		}

		[JsonIgnore]
		public bool ArchiveProjectGranted
		{
			get { return Permissions.Contains(PermissionType.ArchiveProject); }
			set
			{
				if (value && !Permissions.Contains(PermissionType.ArchiveProject))
				{
					Permissions.Add(PermissionType.ArchiveProject);
				}
				else if (!value && Permissions.Contains(PermissionType.ArchiveProject))
				{
					Permissions.Remove(PermissionType.ArchiveProject);
				}
				OnPropertyChanged("ArchiveProjectGranted");
			}
		}
	}
}
