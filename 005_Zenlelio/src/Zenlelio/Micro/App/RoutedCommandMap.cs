/*
 * Two dictionaries map string ids to RoutedCommand objects and behave identically. Each offers a
 * reverse lookup by linear scan and an indexer that never overwrites an entry and never throws on
 * a missing key. Reading an unknown key stores a null entry for it, so a later assignment to that
 * key is ignored and the value stays null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Zenlelio.Micro.App {
    /// <summary>
    /// Maps a string id into a command
    /// </summary>
    public class RoutedCommandMap : Dictionary<String, RoutedCommand> {

        /// <summary>
        /// Returns the key of the first pair whose command is the same object as rc, or null when
        /// no pair matches.
        /// </summary>
        public string GetString(RoutedCommand rc) {
            foreach (KeyValuePair<string, RoutedCommand> pair in this) {
                if (pair.Value == rc) {
                    return pair.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// The setter only adds: a key that is already present keeps its first value.
        /// </summary>
        new public RoutedCommand this[string key] {
            set {
                if (!ContainsKey(key))
                    Add(key, value);
            }
            get {
                if (!ContainsKey(key))
                    Add(key, null);
                return base[key];
            }
        }
    }

    /// <summary>
    /// Maps a command id into a command
    /// </summary>
    public class RoutedCommandBindingMap : Dictionary<String, RoutedCommand> {

        public string GetString(RoutedCommand rc) {
            foreach (KeyValuePair<string, RoutedCommand> pair in this) {
                if (pair.Value == rc) {
                    return pair.Key;
                }
            }
            return null;
        }

        new public RoutedCommand this[string key] {
            set {
                if (!ContainsKey(key))
                    Add(key, value);
            }
            get {
                if (!ContainsKey(key))
                    Add(key, null);
                return base[key];
            }
        }
    }
}
