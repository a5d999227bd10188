/*
 * Finds hardware parameters shared by several setting groups so they can be applied once. Common
 * picks the parameters whose values agree across the groups of one list. FactorOut compares two
 * lists that way and moves the agreed parameters out. The private Remove strips them from every
 * group and drops groups that end up empty. FactorOut changes both lists in place and returns the
 * factored-out parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// A list of ParameterCollectionGroups.
    /// </summary>
    internal class ParameterCollectionGroupList : List<ParameterCollectionGroup>
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ParameterCollectionGroupPool));

        /// <summary>
        /// Factor out everything that is common and return it separately. 
        /// </summary>
        public ParameterCollectionGroup FactorOut(ParameterCollectionGroupList other, List<string> excludedComponentIds)
        {
            // self is strict on this list: a parameter must agree in every group that holds it,
            // and outside the first group it must be held by all groups. friend is lenient on
            // other: missing entries are ignored and only differing values count.
            var self = Common(false, excludedComponentIds);
            var friend = other.Common(true, excludedComponentIds);

            // Move all parameter that are present in 1..n groups but equally only move the equal ones!
            var parametersToBeMoved = new List<Tuple<string, string>>();
            // First pass: a self parameter that friend lacks, or holds with another value, is
            // dropped from both sets if any group of other contains it; one found in no group of
            // other stays in self.
            foreach (var collection in self)
            {
                foreach (var parameter in collection)
                {
                    var foundParameter = friend.Find(collection.Id, parameter.Name);
                    // True only when friend holds the parameter with an == equal value.
                    var foundParameterValue = foundParameter != null ? foundParameter.Value == parameter.Value : false;
                    if (foundParameterValue == false)
                    {
                        // Move both, i.e. remove from both, only if these are present in any other group... 
                        foreach (var group in other)
                        {
                            if (group.Find(collection.Id, parameter.Name) != null)
                            {
                                parametersToBeMoved.Add(new Tuple<string, string>(collection.Id.Id, parameter.Name));
                                break;
                            }
                        }
                    }
                }
            }

            foreach (var parameterToMove in parametersToBeMoved)
            {
                self.Remove(ComponentId.FromString(parameterToMove.Item1), parameterToMove.Item2);
                friend.Remove(ComponentId.FromString(parameterToMove.Item1), parameterToMove.Item2);
            }

            // Move all these parameters that were not moved in the previous step...
            parametersToBeMoved.Clear();
            // Second pass: after the first pass, any parameter left in both sets has equal values;
            // friend parameters missing from self are dropped, leaving friend a subset of self.
            foreach (var collection in friend)
            {
                foreach (var parameter in collection)
                {
                    if (self.Find(collection.Id, parameter.Name) == null)
                    {
                        parametersToBeMoved.Add(new Tuple<string, string>(collection.Id.Id, parameter.Name));
                    }
                }
            }

            foreach (var parameterToMove in parametersToBeMoved)
            {
                friend.Remove(ComponentId.FromString(parameterToMove.Item1), parameterToMove.Item2);
            }

            // self is stripped from this list and friend from other. Example: this = [{A=10, B=5},
            // {A=10, B=5}] and other = [{A=10}, {A=20, B=5}]. friend is {B=5}, and A is dropped in
            // the first pass because other holds it. {B=5} is returned and removed from the three
            // groups that held it.
            Remove(self);
            other.Remove(friend);
            return self;
        }

        /// <summary>
        /// Logs the label, then each group labelled with its position and indented two more spaces,
        /// or &lt;empty&gt; for an empty list.
        /// </summary>
        public void Debug(string comment, int indent = 0)
        {
            string indentSpaces = new string(' ', indent);
            log.DebugFormat("{0}{1}", indentSpaces, comment);
            if (Count == 0)
            {
                log.DebugFormat("{0}<empty>", indentSpaces);
            }
            else
            {
                int index = 0;
                foreach (var i in this)
                {
                    i.Debug(string.Format("{0}. group", index++), indent + 2);
                }
            }
        }

        /// <summary>
        /// Returns a collection of true common device parameters.
        /// </summary>
        /// <param name="ignoreMissing">If true, this function ignores missing but present
        /// parameters in groups. Should be true if the sought parameters are not present 
        /// in all groups.</param>
        /// <param name="excludedComponentIds">Do not investigate these component ids.</param>
        /// <returns></returns>
        private ParameterCollectionGroup Common(bool ignoreMissing, List<string> excludedComponentIds)
        {
            // Note: this is an ad-hoc implementation supporting two algorithms
            // regarding missing parameters:
            //  Ignore missing only existant values (in self FactorOut())
            //  Throw away missing existant values (in friend FactorOut())            

            bool isFirst = true;
            // isFirst stays true only while the first group of the list is scanned.
            bool common = true;
            ParameterCollectionGroup groups = new ParameterCollectionGroup();

            foreach (var group in this)
            {
                foreach (var collection in group)
                {
                    // Collections of excluded component ids are skipped entirely and never become
                    // common.
                    if (excludedComponentIds.Contains(collection.Id.Id) == false)
                    {
                        // Check all parameters of the neighbouring collection groups.
                        foreach (var parameter in collection)
                        {
                            common = true;
                            foreach (var other in this)
                            {
                                // Do not compare against self.
                                if (group != other)
                                {
                                    var found = other.Find(collection.Id, parameter.Name);
                                    if (ignoreMissing)
                                    {
                                        if (found != null && parameter.Value != found.Value)
                                        {
                                            common = false;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // In strict mode the first group's parameters still ignore
                                        // missing entries, but for later groups a missing entry
                                        // rejects. Example: with groups {A=10} and {A=10, B=2},
                                        // strict mode returns {A=10}, since B from the second
                                        // group is missing in the first, and lenient mode returns
                                        // {A=10, B=2}. A parameter held only by the first group
                                        // counts as common in both modes.
                                        if (isFirst)
                                        {
                                            if (found != null && parameter.Value != found.Value)
                                            {
                                                common = false;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (found == null || parameter.Value != found.Value)
                                            {
                                                common = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            if (common == true)
                            {
                                groups.Merge(new ParameterCollectionGroup(new ParameterCollection(collection.Id, parameter.Clone())), false);
                            }
                        }
                    }
                }

                isFirst = false;
            }

            return groups;
        }

        /// <summary>
        /// Inside this class a call with a group binds to this method, which hides List.Remove, so
        /// it strips the group's parameters from every entry instead of removing one entry.
        /// </summary>
        private void Remove(ParameterCollectionGroup group)
        {
            foreach (var collection in group)
            {
                foreach (var parameter in collection)
                {
                    var indicesToBeRemoved = new List<int>();
                    for (int i = 0; i < Count; ++i)
                    {
                        var g = this[i];
                        if (g.Find(collection.Id, parameter.Name) != null)
                        {
                            g.Remove(collection.Id, parameter.Name);
                        }

                        // Any entry left with no collections is dropped, including one that was
                        // already empty; indices are removed from the highest down so that earlier
                        // RemoveAt calls do not shift the ones still pending.
                        if (g.Count == 0)
                        {
                            indicesToBeRemoved.Add(i);
                        }
                    }

                    indicesToBeRemoved.Reverse();
                    foreach (int i in indicesToBeRemoved)
                    {
                        this.RemoveAt(i);
                    }
                }
            }
        }
    }
}
