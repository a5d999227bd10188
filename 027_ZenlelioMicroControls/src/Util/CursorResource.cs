/*
 * Lazily creates one shared cache that maps a name to a cursor loaded from a .cur resource in the
 * Zenlelio.Micro.Controls assembly. Each name is loaded on its first lookup through the indexer
 * and kept afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Zenlelio.Micro.Controls.Util
{
    public class CursorResource
    {
        private Dictionary<string, Cursor> cursors;
        private static CursorResource staticInstance;

        private CursorResource()
        {
            cursors = new Dictionary<string, Cursor>();
        }

        public static CursorResource Instance
        {
            get
            {
                if (staticInstance == null)
                {
                    staticInstance = new CursorResource();
                }
                return staticInstance;
            }
        }

        /// <summary>
        /// A miss loads and stores the cursor. Load never returns null, so a failed load caches the
        /// arrow cursor and that name is not retried.
        /// </summary>
        public Cursor this[string key]
        {
            get
            {
                Cursor cursor = null;
                cursors.TryGetValue(key, out cursor);

                if (cursor == null)
                    cursors[key] = cursor = Load(key);

                return cursor;
            }
        }

        private Cursor Load(string key)
        {
            try
            {
                // A key such as "hand" resolves to the resource path
                // Zenlelio.Micro.Controls;component/hand.cur.
                Uri uri = new Uri("Zenlelio.Micro.Controls;component/" + key + ".cur", UriKind.RelativeOrAbsolute);
                using (Stream stream = System.Windows.Application.GetResourceStream(uri).Stream)
                {
                    return new Cursor(stream);
                }
            }
            catch
            {
            }

            // Any failure, such as a missing resource, falls back to the standard arrow cursor.
            return Cursors.Arrow;
        }

    }
}
