/*
 * Extension helpers that read each ParameterCollection in a group by its Id.Id and by its
 * parameters. They list the ids, collect them as a set, build a filtered subset group, log the
 * contents, and map each id to its parameter names. Every helper throws NullReferenceException on
 * a null group instead of returning a default. None of them changes the group passed in.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Hardware
{
    /// <summary>Collection of extension methods for ParameterCollectionGroup.</summary>
    public static class ParameterCollectionGroupExtensions
    {
        #region fields

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ParameterCollectionGroupExtensions));

        #endregion

        #region public methods

        /// <param name="group">Extended class.</param>
        /// <returns>List of contained Components.</returns>
        public static List<string> GetKeys(this ParameterCollectionGroup group)
        {
            if (null == group)
            {
                throw new System.NullReferenceException();
            }

            // Keeps the group's order, and an id appears once for each collection that carries it.
            List<string> returnValue = new List<string>();
            foreach (ParameterCollection pc in group)
            {
                returnValue.Add(pc.Id.Id);
            }
            return returnValue;
        }

        /// <param name="group">Extended class.</param>
        /// <returns>List of Parameter Id's for given Group.</returns>
        public static HashSet<string> GetComponentIds(this ParameterCollectionGroup group)
        {
            if (null == group)
            {
                throw new System.NullReferenceException();
            }

            // Gives the same ids as GetKeys but without duplicates or order, which suits
            // membership tests such as FilterByComponentIds.
            HashSet<string> returnValue = new HashSet<string>();
            foreach (ParameterCollection pc in group)
            {
                returnValue.Add(pc.Id.Id);
            }
            return returnValue;
        }

        /// <summary>Filter the ParameterCollection Group via definition in IDSet.</summary>
        /// <param name="group">Extended class.</param>
        /// <param name="componentIds">HashSet of Component Ids to be filtered from the original group. May lead to an empty Parameter Collection if the IDSet is out of scope.</param>
        /// <returns>New parameter collection group with filtered content.</returns>
        public static ParameterCollectionGroup FilterByComponentIds(this ParameterCollectionGroup group, HashSet<string> componentIds)
        {
            if (null == group || null == componentIds)
            {
                throw new System.NullReferenceException();
            }

            // The result keeps the source name and holds only the collections whose id is in the
            // set. An empty or non-matching set gives an empty group with that name.
            ParameterCollectionGroup returnValue = new ParameterCollectionGroup();
            returnValue.Name = group.Name;

            foreach (ParameterCollection pc in group)
            {
                // Membership uses the comparer of the given set, so a case-insensitive set matches
                // ids regardless of case.
                if (componentIds.Contains(pc.Id.Id))
                {
                    returnValue.Add(pc);
                }
            }
            return returnValue;
        }

        /// <summary>Simple debug output to trace parameter collection groups.</summary>
        /// <param name="group">Extended class.</param>
        /// <param name="comment">Text output to explain trace.</param>
        /// <param name="indent">Amout of indentations in output.</param>
        public static void Debug(this ParameterCollectionGroup group, string comment, int indent = 0)
        {
            if (null == group)
            {
                throw new System.NullReferenceException();
            }

            // The indent is a number of spaces, and each parameter line gets two more. With indent
            // 2, a line reads "    Id.Name = Value".
            string indentStr = new string(' ', indent);
            Log.DebugFormat("{0}{1}", indentStr, comment);

            // An empty group logs a single "<empty>" line under the comment.
            if (group.Count == 0)
            {
                Log.DebugFormat("{0}<empty>", indentStr);
                return;
            }

            foreach (ParameterCollection pc in group)
            {
                foreach (Parameter pp in pc)
                {
                    // The collection's Id object itself is formatted here, not Id.Id.
                    Log.DebugFormat("{0}  {1}.{2} = {3}", indentStr, pc.Id, pp.Name, pp.Value);
                }
            }
        }

        /// <summary>Extraxt the Id and Parameter contained in an ParameterCollectionGroup needed to commuunicate with plugin repository runtime.</summary>
        public static Dictionary<string, HashSet<string>> GetComponentsAndParameter(this ParameterCollectionGroup group)
        {
            if (null == group)
            {
                throw new System.NullReferenceException();
            }

            var returnValue = new Dictionary<string, HashSet<string>>();

            foreach (ParameterCollection component in group)
            {
                // Collections that share an id are merged into one set of parameter names, and a
                // repeated name is kept only once.
                if (!returnValue.ContainsKey(component.Id.Id))
                {
                    returnValue.Add(component.Id.Id, new HashSet<string>());
                }

                foreach (Parameter parameter in component)
                {
                    returnValue[component.Id.Id].Add(parameter.Name);
                }
            }

            return returnValue;
        }

        #endregion
    }
}
