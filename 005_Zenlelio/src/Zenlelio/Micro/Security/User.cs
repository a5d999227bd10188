/*
 * Holds one user's account data and persists it as XML attributes through IXStorage. LoadFromXml
 * reads each attribute with either the current field value or a fixed fallback as default, and
 * SaveToXml writes the attributes back, leaving several out when they are empty or at their
 * default. The password is plain text in memory and goes through AES with PKCS7 padding on the way
 * to and from storage, written as a lowercase hex string. Id can only be set by the Guid
 * constructor or by LoadFromXml.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Security.Cryptography;
using System.IO;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Security
{
	/// <summary>
	/// A sealed class wich contains data of a user.
	/// </summary>
	internal sealed class User : IUser, IXPersistable
	{
		#region Fields
		/// <summary>
		/// These initial values double as load defaults: LoadFromXml passes the current field as
		/// the default for IsApproved, IsDeletable and IsLockedOut, so a missing attribute keeps
		/// the value set here.
		/// </summary>
		private bool isApproved = true;
		private bool isDeletable = true;
		private bool isLockedOut;
		private bool isOnline;
		private bool mustLogin;
		private Guid id;
		private string description;
		private string email;
		private string password;
		private string sid;
		private string name;
		private State state;

		/// <summary>
		/// Set to UTC at construction; LoadFromXml replaces it only when a non-empty CreationDate
		/// attribute is present.
		/// </summary>
		private DateTime creationDate = DateTime.UtcNow;
		private DateTime lastLockoutDate;
		private DateTime lastActivityDate;
		private DateTime lastLoginDate;
		private DateTime lastPasswordChangedDate;
		#endregion Fields

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="User"/> class.
		/// </summary>
		internal User()
        {
            // UsersService.LoadFromXml creates users through this constructor and then fills them
            // from storage, so these values are what a record without CanChangePwd or
            // MustChangePwd attributes ends up with.
            this.CanChangePwd = true;
            this.MustChangePwd = false;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="User"/> class.
		/// </summary>
		/// <param name="id">The Guid the User class will be initialized with.</param>
		internal User( Guid id )
		{
			// UsersService.CreateUser uses this constructor; MustChangePwd stays at its default
			// false.
			this.id = id;
			this.CanChangePwd = true;
		}

		#endregion Construction

		#region Properties

		public DateTime CreationDate
		{
			get { return this.creationDate; }
			internal set
			{
				if( this.creationDate != value )
				{
					this.creationDate = value;
				}
			}
		}

		public string Description
		{
			get { return this.description; }
			set
			{
				if( this.description != value )
				{
					this.description = value;
				}
			}
		}

		public string Email
		{
			get { return this.email; }
			set
			{
				if( this.email != value )
				{
					this.email = value;
				}
			}
		}

		public Guid Id
		{
			get { return this.id; }
		}

		public bool IsApproved
		{
			get { return this.isApproved; }
			set
			{
				if( this.isApproved != value )
				{
					this.isApproved = value;
				}
			}
		}

		public bool IsDeletable
		{
			get { return this.isDeletable; }
			set
			{
				if( this.isDeletable != value )
				{
					this.isDeletable = value;
				}
			}
		}

		public bool IsLockedOut
		{
			get { return this.isLockedOut; }
			internal set
			{
				if( this.isLockedOut != value )
				{
					this.isLockedOut = value;
				}
			}
		}

		public bool IsOnline
		{
			get { return this.isOnline; }
			internal set
			{
				if( this.isOnline != value )
				{
					this.isOnline = value;
				}
			}
		}

		public DateTime LastActivityDate
		{
			get { return this.lastActivityDate; }
			set
			{
				if( this.lastActivityDate != value )
				{
					this.lastActivityDate = value;
				}
			}
		}

		public DateTime LastLockoutDate
		{
			get { return this.lastLockoutDate; }
		}

		public DateTime LastLoginDate
		{
			get { return this.lastLoginDate; }
			set
			{
				if( this.lastLoginDate != value )
				{
					this.lastLoginDate = value;
				}
			}
		}

		public DateTime LastPasswordChangedDate
		{
			get { return this.lastPasswordChangedDate; }
		}

		public bool MustLogin
		{
			get { return this.mustLogin; }
			set
			{
				if( this.mustLogin != value )
				{
					this.mustLogin = value;
				}
			}
		}

		public string Password
		{
			get { return this.password; }
			set
			{
				if( this.password != value )
				{
					this.password = value;
					// The timestamp is taken only when the value actually changes, and it uses
					// local time while creationDate uses UTC.
					this.lastPasswordChangedDate = DateTime.Now;
				}
			}
		}

		public string Sid
		{
			get { return this.sid; }
			set
			{
				if( this.sid != value )
				{
					this.sid = value;
				}
			}
		}

		public State State
		{
			get { return this.state; }
		}

		public string Name
		{
			get { return this.name; }
			set
			{
				if( this.name != value )
					this.name = value;
			}
		}

		public bool CanChangePwd
		{
			get;
			set;
		}

		public bool MustChangePwd
		{
			get;
			set;
		}

		public string Company
		{
			get;
			set;
		}

		public string Address
		{
			get;
			set;
		}

		public string Phone
		{
			get;
			set;
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// This method is not supported.
		/// </summary>
		/// <param name="field">The name of the field.</param>
		/// <returns>Never returns; the call always fails.</returns>
		public bool IsDirty( string field )
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// LoadFromXml implements IXPersistable LoadFromXml.
		/// </summary>
		/// <param name="st">Provides access to the XML service.</param>
		public void LoadFromXml( IXStorage st )
		{
			// Local variables
			string encryptedPassword;
			// Each date is read with a null default so that a missing or empty attribute leaves
			// the field untouched; the current UTC time is passed as the second argument to the
			// heuristic parser.
			string creationDateSring = st.GetAttributeValue( "CreationDate", null );
			if( !String.IsNullOrEmpty( creationDateSring ) )
			{
				this.creationDate = PropertyConverter.GetDateTimeFromStringByHeuristik( creationDateSring, DateTime.UtcNow );
			}

			this.description = st.GetAttributeValue( "Description", String.Empty );
			this.email = st.GetAttributeValue( "Email", this.email ); // default can be set when password should be changed and no email address exists yet

			string id = st.GetAttributeValue( "ID", String.Empty );
			// An ID the heuristic cannot turn into a Guid, including a missing one read as an
			// empty string, comes back as Guid.Empty and is replaced by a fresh Guid. Such a
			// record therefore gets a new identity on every load.
			this.id = Group.GetPrincipalGuidByHeuristik( id, false );
			this.id = this.id == Guid.Empty ? Guid.NewGuid() : this.id;
			this.isApproved = st.GetAttributeValue( "IsApproved", this.isApproved );
			this.isDeletable = st.GetAttributeValue( "IsDeletable", this.isDeletable );
			this.isLockedOut = st.GetAttributeValue( "IsLockedOut", this.isLockedOut );
            // Uses the property values the constructor set, so a missing attribute yields
            // CanChangePwd true and MustChangePwd false.
            this.CanChangePwd = st.GetAttributeValue( "CanChangePwd", this.CanChangePwd );
            this.MustChangePwd = st.GetAttributeValue( "MustChangePwd", this.MustChangePwd );

			string lastActivityDateString = st.GetAttributeValue( "LastActivityDate", null );
			if( !String.IsNullOrEmpty( lastActivityDateString ) )
			{
				this.lastActivityDate = PropertyConverter.GetDateTimeFromStringByHeuristik( lastActivityDateString, DateTime.UtcNow );
			}

			string lastLockoutDate = st.GetAttributeValue( "LastLockoutDate", null );
			if( !String.IsNullOrEmpty( lastLockoutDate ) )
			{
				this.lastLockoutDate = PropertyConverter.GetDateTimeFromStringByHeuristik( lastLockoutDate, DateTime.UtcNow );
			}

			string lastLoginDate = st.GetAttributeValue( "LastLoginDate", null );
			if( !String.IsNullOrEmpty( lastLoginDate ) )
			{
				this.lastLoginDate = PropertyConverter.GetDateTimeFromStringByHeuristik( lastLoginDate, DateTime.UtcNow );
			}

			string lastPasswordChangedDate = st.GetAttributeValue( "LastPasswordChangedDate", null );
			if( !String.IsNullOrEmpty( lastPasswordChangedDate ) )
			{
				this.lastPasswordChangedDate = PropertyConverter.GetDateTimeFromStringByHeuristik( lastPasswordChangedDate, DateTime.UtcNow );
			}

			// The default is the current field, null on a freshly constructed user.
			// DecryptPassword turns null, empty or unreadable input into an empty string.
			encryptedPassword = st.GetAttributeValue( "Password", this.password ); // default can be set when password should be changed
			this.password = this.DecryptPassword( encryptedPassword );
			this.mustLogin = st.GetAttributeValue( "MustLogin", this.mustLogin );
			this.sid = st.GetAttributeValue( "SID", this.sid ); // default can be set when password should be changed and no sid exists yet
			this.name = st.GetAttributeValue( "Name", this.name ); // default can be set when password should be changed and no name exists yet
			// Unlike Name, Sid and Email, these three fall back to an empty string rather than to
			// their current value.
			this.Address = st.GetAttributeValue( "Address", String.Empty );
			this.Company = st.GetAttributeValue( "Company", String.Empty );
			this.Phone = st.GetAttributeValue( "Phone", String.Empty );
		}

		/// <summary>
		/// Implements IXPersistable SaveToXml.
		/// </summary>
		/// <param name="st">Provides access to the XML service.</param>
		public void SaveToXml( IXStorage st )
		{
			// Dates are always written, even when unset and still DateTime.MinValue, in invariant
			// format so that LoadFromXml can parse them regardless of culture.
			st.SetAttributeValue( "CreationDate", this.creationDate.ToString( CultureInfo.InvariantCulture ) );
			if( !String.IsNullOrEmpty( this.description ) )
			{
				st.SetAttributeValue( "Description", this.description );
			}
			if( !String.IsNullOrEmpty( this.email ) )
			{
				st.SetAttributeValue( "Email", this.email );
			}
			st.SetAttributeValue( "ID", PropertyConverter.GetInvariantStringFromGuid( this.id ) );
			st.SetAttributeValue( "IsApproved", this.isApproved );
			// Attributes written only when they differ from the defaults a new User has. Because
			// loading starts from a new User, an omitted attribute restores the same value.
			if( !this.isDeletable ) // Save only when false. True is the default
			{
				st.SetAttributeValue( "IsDeletable", this.isDeletable );
			}
			if( this.isLockedOut ) // Save only when true. It is the default
			{
				st.SetAttributeValue( "IsLockedOut", this.isLockedOut );
			}
            st.SetAttributeValue( "CanChangePwd", this.CanChangePwd );
            st.SetAttributeValue( "MustChangePwd", this.MustChangePwd );
			st.SetAttributeValue( "LastActivityDate", this.lastActivityDate.ToString( CultureInfo.InvariantCulture ) );
			st.SetAttributeValue( "LastLockoutDate", this.lastLockoutDate.ToString( CultureInfo.InvariantCulture ) );
			st.SetAttributeValue( "LastLoginDate", this.lastLoginDate.ToString( CultureInfo.InvariantCulture ) );
			st.SetAttributeValue( "LastPasswordChangedDate", this.lastPasswordChangedDate.ToString( CultureInfo.InvariantCulture ) );
			if( this.mustLogin ) // Save only when true. It is the default
			{
				st.SetAttributeValue( "MustLogin", this.mustLogin );
			}
			// A null password is omitted, so on reload the field stays null and DecryptPassword
			// yields an empty string.
			if( this.password != null )
			{
				st.SetAttributeValue( "Password", this.EncryptPassword() );
			}
			if( !String.IsNullOrEmpty( this.sid ) )
			{
				st.SetAttributeValue( "SID", this.sid );
			}
			if( !String.IsNullOrEmpty( this.name ) )
			{
				st.SetAttributeValue( "Name", this.name );
			}
			if( !String.IsNullOrEmpty( this.Address ) )
			{
				st.SetAttributeValue( "Address", this.Address );
			}
			if( !String.IsNullOrEmpty( this.Company ) )
			{
				st.SetAttributeValue( "Company", this.Company );
			}
			if( !String.IsNullOrEmpty( this.Phone ) )
			{
				st.SetAttributeValue( "Phone", this.Phone );
			}
		}

		#endregion Methods

		#region Workaround Methods

		private string EncryptPassword()
		{
			string ret = string.Empty;
			ICryptoTransform cryptoTransform;
			// The key and IV are built from the UTF-8 bytes of fixed strings that must match
			// DecryptPassword exactly. If either side changes, previously stored passwords no
			// longer decrypt and load as empty.
			var c = new AesCryptoServiceProvider();
			var msEncrypt = new MemoryStream();
			// Replacing null here also changes the field itself, so after a save the user's
			// password reads as an empty string.
			if( this.password == null )
			{
				this.password = string.Empty;
			}
			c.Key = Encoding.UTF8.GetBytes( "PLACEHOLDER_ENCRYPTION_KEY_32BYT" );
			c.IV = Encoding.UTF8.GetBytes( "UserAndGroupEncr" );
			c.Padding = PaddingMode.PKCS7;
			cryptoTransform = c.CreateEncryptor( c.Key, c.IV );
			var csEncrypt = new CryptoStream( msEncrypt, cryptoTransform, CryptoStreamMode.Write );
			byte[] passwordBytes = Encoding.UTF8.GetBytes( this.password );
			csEncrypt.Write( passwordBytes, 0, passwordBytes.Length );
			// FlushFinalBlock writes the last padded block before the bytes are taken. For
			// example, a 5-byte password gives one 16-byte block and 32 hex characters, and an
			// empty password still gives 16 bytes of padding.
			csEncrypt.FlushFinalBlock();
			ret = this.CreateHexStringFromByteArray( msEncrypt.ToArray() );
			csEncrypt.Dispose();
			cryptoTransform.Dispose();
			c.Clear();
			return ret;
		}

		private string DecryptPassword( string encryptedPassword )
		{
			ICryptoTransform cryptoTransform = null;
			var c = new AesCryptoServiceProvider();
			MemoryStream msEncrypt;
			CryptoStream csDecrypt;
			StreamReader srDecrypt;
			byte[] encryptedBytes;
			string decryptedPassword = string.Empty;
			try
			{
				// The hex conversion is inside the try block, so malformed or odd-length text is
				// handled like a failed decryption.
				encryptedBytes = this.CreateByteArrayFromHexString( encryptedPassword );
				c.Key = Encoding.UTF8.GetBytes( "PLACEHOLDER_ENCRYPTION_KEY_32BYT" );
				c.IV = Encoding.UTF8.GetBytes( "UserAndGroupEncr" );
				c.Padding = PaddingMode.PKCS7;
				cryptoTransform = c.CreateDecryptor( c.Key, c.IV );
				msEncrypt = new MemoryStream( encryptedBytes );
				csDecrypt = new CryptoStream( msEncrypt, cryptoTransform, CryptoStreamMode.Read );
				// StreamReader decodes as UTF-8 by default, matching the Encoding.UTF8.GetBytes
				// used when encrypting.
				srDecrypt = new StreamReader( csDecrypt );
				decryptedPassword = srDecrypt.ReadToEnd();
				srDecrypt.Dispose();
			}
			catch( Exception )
			{
				// Any failure, such as bad hex, a wrong key or bad padding, returns the empty
				// string. The finally block still releases the transform and clears the provider.
				return decryptedPassword;
			}
			finally
			{
				if( cryptoTransform != null )
				{
					cryptoTransform.Dispose();
				}
				c.Clear();
			}
			return decryptedPassword;
		}

		// Sample parameter: "5fe5808a3bfef366be7af805d7136b73"
		private byte[] CreateByteArrayFromHexString( string hexString )
		{
			if( string.IsNullOrEmpty( hexString ) )
			{
				return new byte[0];
			}
			// Integer division drops an odd trailing character, so the loop's last Substring runs
			// past the end and throws. For example, "5fe5" gives 2 bytes, 0x5f and 0xe5.
			byte[] ret = new byte[hexString.Length / 2];
			for( int i = 0; i < hexString.Length; i += 2 ) // 2 is the length of one HEX char
			{
				// Convert.ToByte with base 16 accepts upper- and lowercase digits, so both cases
				// read back correctly.
				ret[i / 2] = Convert.ToByte( hexString.Substring( i, 2 ), 16 ); // 2 is the chars count to be converted, 16 is the base number, meaning hex
			}
			return ret;
		}

		// Sample return value: "5fe5808a3bfef366be7af805d7136b73"
		private string CreateHexStringFromByteArray( byte[] bytes )
		{
			var sb = new StringBuilder();
			for( int i = 0; i < bytes.Length; i++ )
			{
				// x2 pads each byte to two lowercase digits, so byte 10 becomes "0a", and the
				// output length is always twice the byte count.
				sb.Append( bytes[i].ToString( "x2" ) ); // x is for hex notation, 2 is the char count
			}
			return sb.ToString();
		}

		#endregion Workaround Methods

	}
}
