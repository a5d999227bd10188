/*
 * Keeps an ordered list of child protocol steps and simplifies it in place. Compress makes one
 * pass over the list and compresses each child first. It then lifts the entries of a nested list
 * of the same kind up into this list, replaces a list that has one entry with that entry, and
 * drops empty lists and null entries. It also merges neighbouring parameter applications that
 * target the same component. Entries to drop are only collected during the pass, and entries
 * lifted up are inserted just after their old parent, so the pass still reaches them.
 */
using System.Collections.Generic;
using Zenlelio.Micro.AcquisitionEngine;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public abstract partial class HighLevelProtocolList : HighLevelProtocolBase
    {
        /// <summary>
        /// Entries exposes this list directly, so subclasses and callers add children to it without
        /// any checks.
        /// </summary>
        readonly List<HighLevelProtocolBase> entries = new List<HighLevelProtocolBase>();

        protected HighLevelProtocolList(ExperimentContext context)
            : base(context)
        {
        }


        public List<HighLevelProtocolBase> Entries
        {
            get { return entries; }
        }


        public override void Compress()
        {
            // Entries are removed only after the loop, so removing one never shifts an index the
            // loop has not reached yet.
            var removal = new List<HighLevelProtocolBase>();
            // Count is read again on every pass, so entries inserted at i + 1 below are visited
            // and compressed in the same loop.
            for (int i = 0; i < Entries.Count; i++)
            {
                if (Entries[i] == null)
                {
                    // deal with empty acquisition protocol generation case
                    removal.Add(Entries[i]);
                }
                else
                {
                    Entries[i].Compress();
                }

                // A Serial inside a Serial, or a Parallel inside a Parallel, that has more than
                // one entry has its entries spliced in after it. For example, [A, Serial[B, C], D]
                // becomes [A, Serial[B, C], B, C, D], and the nested Serial is removed at the end,
                // which leaves [A, B, C, D].
                if ((Entries[i] is HighLevelProtocolParallel && this is HighLevelProtocolParallel) ||
                    (Entries[i] is HighLevelProtocolSerial && this is HighLevelProtocolSerial))
                {
                    if ((Entries[i] as HighLevelProtocolList).Entries.Count > 1)
                    {
                        Entries.InsertRange(i + 1, (Entries[i] as HighLevelProtocolList).Entries);
                        removal.Add(Entries[i]);
                    }
                }

                // A list of any kind that has exactly one entry is replaced by that entry, which
                // is inserted right after it and visited next.
                if (Entries[i] is HighLevelProtocolList && (Entries[i] as HighLevelProtocolList).Entries.Count == 1)
                {
                    Entries.Insert(i + 1, (Entries[i] as HighLevelProtocolList).Entries[0]);
                    removal.Add(Entries[i]);
                }

                if (Entries[i] is HighLevelProtocolList && (Entries[i] as HighLevelProtocolList).Entries.Count == 0)
                {
                    removal.Add(Entries[i]);
                }


                // Only direct neighbours are compared, and entries already marked for removal are
                // still in the list at this point.
                if (i < Entries.Count - 1 && Entries[i] != null && Entries[i + 1] != null)
                {
                    var typeCurrent = Entries[i].GetType();
                    var typeNext = Entries[i + 1].GetType();

                    // The types must be equal, not just compatible, so subclasses such as
                    // HighLevelProtocolRunAutofocus are never merged.
                    if (typeCurrent == typeNext && typeCurrent == typeof(HighLevelProtocolApplyParameters))
                    {
                        //Issue #15463 while optimizing apply parameter actions, take dontMerge into account
                        var currentCommand = Entries[i] as HighLevelProtocolApplyParameters;
                        var nextCommand = Entries[i + 1] as HighLevelProtocolApplyParameters;
                        if (currentCommand.Component.ComponentId == nextCommand.Component.ComponentId &&
                            (!currentCommand.DontMerge && !nextCommand.DontMerge))
                        {
                            // Merging happens only when the experiment block is
                            // AcquisitionBlockData; otherwise both commands are kept.
                            var acqData = Context.ExperimentBlock as AcquisitionBlockData;
                            if (acqData != null)
                            {
                                var protocol = acqData.ProtocolDescription();

                                var parametersCurrent = currentCommand.Parameters.Clone();
                                var parametersNext = nextCommand.Parameters.Clone();

                                // If either Clone call returns null, nothing is merged and both
                                // commands stay.
                                if (parametersCurrent != null && parametersNext != null)
                                {
                                    parametersCurrent.Merge(parametersNext);

                                    // The merged collection is registered with the protocol
                                    // description, the second command is pointed at the returned
                                    // id, and the first command is dropped.
                                    nextCommand.ParametersId = protocol.RegisterParameters(parametersCurrent);

                                    removal.Add(Entries[i]);
                                }
                            }
                        }
                    }
                }
            }

            foreach (var item in removal)
            {
                // List.Remove deletes the first match, so each null that was collected removes one
                // null entry.
                Entries.Remove(item);
            }
        }


        public override string ToString()
        {
            return "HighLevelProtocolList";
        }
    }
}
