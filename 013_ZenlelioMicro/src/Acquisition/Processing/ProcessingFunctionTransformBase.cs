/*
 * Base for transforms that run one image function on a batch of processing items. Process builds
 * an input document using the channel names supplied by the subclass. Run then gets the function
 * from the subclass, applies the stored parameters, starts it asynchronously and blocks in
 * WaitForCompletion until the function finishes or the token is cancelled. The output document's
 * sub-blocks are turned into new processing items before the document is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Zenlelio.Micro.Diagnostics;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Processing
{
    internal abstract class ProcessingFunctionTransformBase : IProcessingFunctionTransform
    {
        private static readonly ImageDocumentFactory ImageDocumentFactory = new ImageDocumentFactory();
        static readonly ILog2 defaultLogger = Log4NetWrapper.GetLogger(typeof(ProcessingFunctionTransformBase));

        private readonly IXStorage functionParameters;
        [NotNull] private readonly ILog2 logger;

        protected abstract FunctionBase CreateCoreFunction(ImageDocument input, ImageDocument output);
        protected abstract string[] GetChannelNames();

        protected ProcessingFunctionTransformBase(ILog2 logger, IXStorage functionParameters)
        {
            this.functionParameters = functionParameters;
            // A null logger falls back to a shared logger for this type, so logging calls never
            // need a null check.
            this.logger = logger ?? defaultLogger;
        }

        #region IProcessingFunctionTransform Members

        public virtual IProcessingItem[] Process(IProcessingItem[] items, CancellationToken token)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            if (logger.IsDebugEnabled)
                logger.DebugFormat("{0}: Processing {1} items:\n{2}", this, items.Length, string.Join(",\n", (IEnumerable<IProcessingItem>)items));

            // Cancellation is checked before the input document is built, so a cancelled batch
            // costs no image work.
            token.ThrowIfCancellationRequested();

            IProcessingItem[] output;
            using (var input = ImageDocumentFactory.CreateImageDocument(items, GetChannelNames()))
                output = Run(input, token);

            if (logger.IsDebugEnabled)
                logger.Debug(string.Format("{0}: Finished processing of {1} input items:\n{2}, ...\nand created {3} output item(s):\n{4}", this, items.Length, items.FirstOrDefault(), output.Length, string.Join(",\n", (IEnumerable<IProcessingItem>)output)));
            return output;
        }

        #endregion

        internal static void WaitForCompletion(FunctionBase function, CancellationToken token)
        {
            /*
             * This is a clone of Zenlelio.Micro.Config.Server.Manager.ManagementFunctionBase.WaitForCompletionMain
             * but with a WaitApc of token.WaitHandle instead of _CancelMonitor.
             * (_cancelMonitor doesn't contain a mechanism to detect cancellation, we have to use token.WaitHandle now)
             */

            var jobHandles = function as IGetJobHandles;
            // The completion handle is signalled when the function finishes, whether it succeeds,
            // fails or is cancelled.
            var completeHandle = jobHandles.GetIsCompleteHandle();

            WaitHandle[] waitAnyHandles = { completeHandle, token.WaitHandle };
            // Wait until either job is complete or we should cancel
            WaitHandle.WaitAny(waitAnyHandles);

            // After a cancel request, the function is told to stop, and the method waits until it
            // has really finished. Only then does it throw, so no function is left running on the
            // documents.
            if (token.IsCancellationRequested)
            {
                // Cancel the functions execution due to cancellation request
                function.Cancel();
                // Wait for function to signal that it is done processing
                completeHandle.WaitOne();
            }

            token.ThrowIfCancellationRequested();

            // An error stored by the function is rethrown wrapped in an AggregateException.
            // Cancellation takes priority, because it was checked first.
            if (function.LastError != null)
                throw new AggregateException(function.LastError);
        }

        private FunctionBase CreateFunction(ImageDocument input, ImageDocument output)
        {
            var function = CreateCoreFunction(input, output);
            function.IsJobmanagerVisible = false; // Don't send messages about progress

            if (functionParameters != null)
            {
                // Parameters are loaded only into functions that can read XML; other functions run
                // with their defaults.
                var persistable = function as IXPersistable;
                if (persistable != null)
                    persistable.LoadFromXml(functionParameters);
            }

            return function;
        }

        private IProcessingItem[] Run(ImageDocument input, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            // The output document is disposed when this block ends, and the items are created from
            // its sub-blocks before that happens.
            using (var output = new ImageDocument())
            {
                var function = CreateFunction(input, output);
                function.ExecuteAsync();
                WaitForCompletion(function, token);

                return ProcessingItemFactory.CreateProcessingItems(output.SubBlocks);
            }
        }
    }
}
