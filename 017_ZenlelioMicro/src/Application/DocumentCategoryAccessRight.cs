/*
 * The access right of one document category: the ids of the user groups that have no access to it.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Application
{
    public sealed class DocumentCategoryAccessRight
    {
        private readonly List<long> noAccess = new List<long>();

        public DocumentCategoryAccessRight(string category)
        {
            Category = category;
        }

        public string Category { get; private set; }

        /// <summary>
        /// The ids of the user groups that may not use the category.
        /// </summary>
        public List<long> NoAccess
        {
            get { return noAccess; }
        }
    }
}
