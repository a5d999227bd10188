using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace Zenlelio.Micro
{
	/// <summary>
	/// <see cref="Licensor"/>
	/// </summary>
	public class LicenseInformation : BindableBase
	{
        private ZENLicenseID licenseID;
        private bool isLicensed;
		private string name;
		private string localizedName;
        private string description;
		private bool isEnabled;
        private LicenseOrigin licenseOrigin;
        private long expireDays;

		internal LicenseInformation(ZENLicenseID licenseID, bool isLicensed, LicenseOrigin licenseOrigin = LicenseOrigin.Unknown, long expireDays = 0)
		{
			this.licenseID = licenseID;
			this.isLicensed = isLicensed;
			IsEnabled = true;
            this.licenseOrigin = licenseOrigin;
            this.expireDays = expireDays;
		}

		/// <summary>
		/// Gets the license ID.
		/// </summary>
		/// <value>
		/// The license ID.
		/// </value>
		public ZENLicenseID LicenseID
		{
			get
			{
				return licenseID;
			}
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>
		/// The name of the license
		/// </value>
		public string Name
		{
			get
			{
                if (string.IsNullOrEmpty(name))
                {
                    name = licenseID.ToString();
                }

				return name;
			}
		}

		/// <summary>
		/// Gets the localized name.
		/// </summary>
		/// <value>
		/// The localized name.
		/// </value>
		public string LocalizedName
		{
			get
			{
				if (string.IsNullOrEmpty(localizedName))
				{
					localizedName = licenseID.ToLocalizedString();
				}

				return localizedName;
			}
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		public string Description
		{
			get
			{
                if (string.IsNullOrEmpty(description))
                {
                    description = Localizer.Instance.GetGroupedString("Zenlelio.Micro.ZENLicenseID", licenseID.ToString() + "Description", Name);
                }

				return description;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is licensed.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is licensed; otherwise, <c>false</c>.
		/// </value>
		public bool IsLicensed
        {
			get
			{
				return isLicensed;
			}
		}

        /// <summary>
        /// Gets the days left until license expiration.
        /// </summary>
        /// <value>Days left until expiration; 0 for permanent license.</value>
        public long ExpireDays
        {
            get { return expireDays; }
        }

        /// <summary>
        /// Gets the license origin.
        /// </summary>
        public LicenseOrigin LicenseOrigin
        {
            get { return licenseOrigin; }
            internal set { licenseOrigin = value; }
        }

		/// <summary>
		/// Gets the visibility.
		/// </summary>
		/// <value>
		/// The visibility.
		/// </value>
		public Visibility Visibility
		{
			get
			{
				if (!IsEnabled)
				{
					return Visibility.Collapsed;
                }

				return Visibility.Visible;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is enabled.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
		/// </value>
		public bool IsEnabled
		{
			get
			{
				return isEnabled;
			}

			internal set
			{
				if (value != isEnabled)
				{
					isEnabled = value;
					OnPropertyChanged("IsEnabled");
				}
			}
		}

		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.Append("{");

			string licenseIDstr = LicenseID.ToString();
			sb.Append("LicenseID: ").Append(licenseIDstr);
            
			if (Name != licenseIDstr)
			{
				sb.Append(", Name = ").Append(Name);
			}

			sb.Append(", IsLicensed = ").Append(IsLicensed);
			sb.Append(", IsEnabled = ").Append(IsEnabled);
            
            if (LicenseOrigin != LicenseOrigin.Unknown)
            {
                sb.Append(", LicenseOrigin = ").Append(LicenseOrigin);
            }

            if (ExpireDays != 0)
            {
                sb.Append(", ExpireDays = ").Append(ExpireDays);
            }

            sb.Append("}");
			return sb.ToString();
		}
	}
}
