/*
 * Turns exceptions from processing functions into entries in LocalEventLog and the application
 * log. A top-level OperationCanceledException becomes an information entry that names the
 * function. Any other exception may get the name of the affected input or output image stored in
 * its Data under "image". AggregateExceptions are unwrapped recursively, and each leaf exception
 * gets a title and a message. The message chains up to five inner exceptions and, when known, the
 * image name. ImageProcessingExceptions are logged as warnings and all others as errors.
 */
using System;
using Zenlelio.Micro.Diagnostics;
using CyriTix;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// Handling of exceptions which occured in GUI and / or background operations
    /// of image processing functions.
    /// </summary>
    internal static class ProcessingExceptionHandler
    {
        private static readonly ILog2 Logger = Log4NetWrapper.GetLogger(typeof(ProcessingExceptionHandler));

        public static void HandleException(Exception exception, FunctionBase function = null)
        {
            // Only the top-level exception is checked. A cancellation wrapped inside an
            // AggregateException is reported as an error.
            if (exception is OperationCanceledException)
            {
                HandleCanceled(function);
            }
            else
            {
                // When "image" is already present, AddImageName is skipped, so Data.Add is never
                // called with a key that already exists.
                var hasImageName = exception.Data.Contains("image") || AddImageName(exception, function);
                HandleException(exception, 0, hasImageName);
            }
        }

        private static bool AddImageName(Exception exception, FunctionBase function)
        {
            // The output case is tried first. The as-casts give null for other exception types,
            // which makes the matching helper return false.
            return function != null &&
                   (AddOutputImageName(exception as ImageProcessingOutputException, function) ||
                    AddInputImageName(exception as ImageProcessingInputException, function));
        }

        private static bool AddInputImageName(ImageProcessingInputException imageProcessingInputException,
            FunctionBase function)
        {
            // The result depends only on the exception type. An index out of range or an image
            // that is not an ImageDocument adds nothing, but the method still returns true. For
            // that reason HandleException checks Data again before using it.
            bool result = imageProcessingInputException != null;
            if (result && function != null)
            {
                var inputIndex = imageProcessingInputException.InputIndex;
                var inputImages = function.GetInputImages();
                // For example, an InputIndex of 2 with two input images is out of range and is
                // skipped.
                if (inputIndex >= 0 && inputIndex < inputImages.Count)
                {
                    var imageDocument = inputImages[inputIndex] as ImageDocument;
                    if (imageDocument != null)
                    {
                        imageProcessingInputException.Data.Add("image", imageDocument.Name);
                    }
                }
            }
            return result;
        }

        private static bool AddOutputImageName(ImageProcessingOutputException imageProcessingOutputException,
            FunctionBase function)
        {
            bool result = imageProcessingOutputException != null;
            if (result && function != null)
            {
                var outputIndex = imageProcessingOutputException.OutputIndex;
                var outputImages = function.GetOutputImages();
                if (outputIndex >= 0 && outputIndex < outputImages.Count)
                {
                    var imageDocument = outputImages[outputIndex] as ImageDocument;
                    if (imageDocument != null)
                    {
                        imageProcessingOutputException.Data.Add("image", imageDocument.Name);
                    }
                }
            }
            return result;
        }

        private static void GetTitleAndMessage(Exception exception, out string title, out string message, int level = 0)
        {
            var ipe = exception as ImageProcessingException;
            // The title is ImageProcessingException.Title, or otherwise the type name, such as
            // "InvalidOperationException".
            title = ipe != null ? ipe.Title : exception.GetType().Name;
            message = exception.Message;

            // Recursion stops at level 5, so a message covers the outer exception and at most five
            // inner ones. For example, the result can be "Outer\nCaused by IOException:\n    inner
            // text".
            if (exception.InnerException != null && level < 5)
            {
                string innerTitle;
                string innerMessage;
                GetTitleAndMessage(exception.InnerException, out innerTitle, out innerMessage, level + 1);
                message = Localizer.Instance.GetStringFormat("ImageProcessingException_ConcatInnerException",
                    "{0}\nCaused by {1}:\n    {2}", message, innerTitle, innerMessage);
            }
        }

        /// <summary>
        /// The function name is empty when no function was passed.
        /// </summary>
        private static void HandleCanceled(FunctionBase function)
        {
            var userInformation = new UserInformation();
            userInformation.MessageType = UserInformationType.Info;
            userInformation.Message =
                Localizer.Instance.GetStringFormat("ImageProcessingException_Canceled_MessageFormat",
                    "Processing function {0} has been canceled.", 
                        function == null ? string.Empty : function.Name);
            userInformation.Title = Localizer.Instance.GetString(
                "ImageProcessingException_Canceled_Title", "Function Canceled");
            LocalEventLog.Instance.Add(userInformation);
        }

        private static void HandleException(Exception exception, int level = 0, bool hasImageName = false)
        {
            var aggregateException = exception as AggregateException;
            // An exception is treated as a single leaf when it is not an AggregateException or
            // when nesting is deeper than level 5.
            if (aggregateException == null || level > 5)
            {
                var userInformation = new UserInformation
                {
                    MessageType = UserInformationType.Error
                };

                string exceptionMessage;
                string exceptionTitle;
                GetTitleAndMessage(exception, out exceptionTitle, out exceptionMessage);
                userInformation.Title = exceptionTitle;

                if (hasImageName)
                {
                    // hasImageName is only a hint. Data is checked again, and an empty or
                    // non-string value adds no image line.
                    var imageName = exception.Data.Contains("image") ? exception.Data["image"] as string : null;
                    if (!string.IsNullOrWhiteSpace(imageName))
                    {
                        exceptionMessage = string.Format(Localizer.CurrentUICulture,
                            Localizer.Instance.GetString("ImageProcessingException_AtImage",
                                "{0}\nImage: {1}"),
                            exceptionMessage, imageName);
                    }
                }

                userInformation.Message = exceptionMessage;
                LocalEventLog.Instance.Add(userInformation);
                LogException(exception, exceptionMessage);
            }
            else
            {
                // This calls the AggregateException overload, which adds one more level for each
                // inner exception, so every aggregate layer increases the level by two. The inner
                // exceptions are reported without the image-name suffix.
                HandleException(aggregateException, level + 1);
            }
        }

        private static void HandleException(AggregateException exception, int level = 0)
        {
            if (exception != null)
            {
                foreach (var innerException in exception.InnerExceptions)
                {
                    // Each inner exception produces its own event-log entry and its own log line.
                    HandleException(innerException, level + 1);
                }
            }
        }

        private static void LogException(Exception exception, string message)
        {
            // ImageProcessingExceptions are logged as warnings with the composed message. All
            // other exceptions are logged as errors with the exception itself.
            var imageProcessingException = exception as ImageProcessingException;
            if (imageProcessingException == null)
            {
                Logger.Error(exception);
            }
            else
            {
                Logger.Warn(message);
            }
        }
    }
}
