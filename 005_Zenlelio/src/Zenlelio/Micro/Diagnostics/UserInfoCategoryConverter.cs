using System;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    ///     The <see cref="UserInfoCategoryConverter"/> class.
    /// </summary>
	public class UserInfoCategoryConverter
	{
        /// <summary>
        ///     Converts the specified error to the related <see cref="UserInfoCategory"/>.
        /// </summary>
        /// <param name="localEventType">The local event type.</param>
        /// <returns>The <see cref="UserInfoCategory"/>.</returns>
		public static UserInfoCategory ToUserInfoCategory(LocalEventType localEventType)
		{
			// Only Warning and Error have their own category; every other event type, including
			// values added to the enum later, is reported as Info.
			switch (localEventType)
			{
				case LocalEventType.Warning:
					return UserInfoCategory.Warning;
				case LocalEventType.Error:
					return UserInfoCategory.Error;
				default:
					return UserInfoCategory.Info;
			}
		}
	}

    /// <summary>
    ///     The <see cref="UserInfoEventArgs"/> class.
    /// </summary>
	public class UserInfoEventArgs : EventArgs
	{
        /// <summary>
        ///     Initializes a new instance of the <see cref="UserInfoEventArgs"/> class.
        /// </summary>
        /// <param name="category">The <see cref="UserInfoCategory"/>.</param>
        /// <param name="text">The text.</param>
		public UserInfoEventArgs(UserInfoCategory category, string text)
		{
			// Both values are fixed at construction; the text is stored as given, so null stays
			// null.
			Category = category;
			Text = text;
		}

        /// <summary>
        ///     Gets the category.
        /// </summary>
        /// <value>The category.</value>
		public UserInfoCategory Category{ get;}

        /// <summary>
        ///     Gets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text{get;}
	}
}
