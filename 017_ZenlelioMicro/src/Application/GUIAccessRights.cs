/*
 * The access rights of the user interface: for each document category that has rights set, the
 * user groups that may not use its documents and functions. A category without an entry is open to all.
 */
using System;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Application
{
    public sealed class GUIAccessRights
    {
        private static readonly Lazy<GUIAccessRights> LazyInstance = new Lazy<GUIAccessRights>(() => new GUIAccessRights());

        private readonly DocumentCategoryAccessRightCollection documentCategories = new DocumentCategoryAccessRightCollection();

        private GUIAccessRights()
        {
        }

        public static GUIAccessRights Instance
        {
            get { return LazyInstance.Value; }
        }

        /// <summary>
        /// The rights of the document categories, by category name.
        /// </summary>
        public DocumentCategoryAccessRightCollection DocumentCategories
        {
            get { return documentCategories; }
        }

        public sealed class DocumentCategoryAccessRightCollection : KeyedCollection<string, DocumentCategoryAccessRight>
        {
            protected override string GetKeyForItem(DocumentCategoryAccessRight item)
            {
                return item.Category;
            }
        }
    }
}
