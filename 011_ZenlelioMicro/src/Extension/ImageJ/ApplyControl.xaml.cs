/*
 * Sends the active image document to the external image tool and brings the tool's current image
 * back as a new document. Sending either asks the tool to import the file itself or wraps the
 * document in a send-only function that runs as a background job. Retrieving runs a receive-only
 * function into a fresh document. Once that completes, up to seven channels of a multi-dimensional
 * result are recoloured and the document is added to the workspace. Both directions share one
 * function class whose routine does no processing, so only the transfer flags differ.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Extensions.ImageJ;
using Zenlelio.Micro.ImageJPlugin;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Extension.ImageJ {
   /// <summary>
   ///   Interaction logic for ApplyControl.xaml
   /// </summary>
   public partial class ApplyControl: ExtendedUserControl {
      public ApplyControl() {
         InitializeComponent();
      }

      private void SendToImageJButtonClick(object sender, RoutedEventArgs e) {
         SendActiveImageToImageJ();
      }


      private static void SendActiveImageToImageJ() {
         DocumentContainerArea container = DocumentContainerArea.Instance;
         // When there is no document, or it is not an image document, the button does nothing.
         var activeImage = container.CurrentDocument as ImageDocument;
         if (activeImage == null) {
            return;
         }

         if (!activeImage.IsNotLoaded && LociSupports(Path.GetExtension(activeImage.FileName))) {
            var viewMode = "Hyperstack";
            // Square brackets keep a path containing spaces together; e.g. cells.tif gives
            // "open=[cells.tif] autoscale color_mode=Composite view=Hyperstack stack_order=XYCZT".
            string imageJArgs = String.Format("open=[{0}] autoscale color_mode=Composite view={1} stack_order={2}", activeImage.FileName, viewMode, "XYCZT");
            // The tool reads the file from disk itself, so nothing is transferred from memory and
            // no job is started.
            ImageJCaller.Run("Bio-Formats Importer", imageJArgs);
            return;
         }

         var sendAndReceive = SendReceiveFunction.GetSendFunction(activeImage);
         new GeneralizedFunctionBuilder(sendAndReceive).WithDefaultErrorHandler().WithShowInJobManager().GetFunction().ExecuteAsync();
      }

      private static bool LociSupports(string extension) {
         var supports = new List<string>();
         return supports.Contains(extension);
      }

      private void ReceiveFromImageJButtonClick(object sender, RoutedEventArgs e) {
         RetrieveActiveImageFromImageJ();
      }

      private void RetrieveActiveImageFromImageJ() {
         // Starts empty; the receive function fills it, and the completion handler decides whether
         // it is shown.
         var outputImage = new ImageDocument();
         SendReceiveFunction sendAndReceive = SendReceiveFunction.GetReceiveFunction(outputImage);
         // Each click creates a new function instance, so the handler is attached once per
         // retrieval.
         sendAndReceive.Completed += func_Completed;
         new GeneralizedFunctionBuilder(sendAndReceive).WithDefaultErrorHandler().WithShowInJobManager().GetFunction().ExecuteAsync();
      }

      private void func_Completed(object sender, FunctionCompletedEventArgs e) {
         var functionBase = (SendReceiveFunction) e.Function;
         if (functionBase.Output == null) {
            throw new InvalidDataException("no active Image on ImageJ");
         }

         // Only images with more than two dimensions get channel colours; plain 2D images keep
         // their settings.
         if (functionBase.Output.Bounds.Dimensionality > 2) {
            DisplaySetting displaySetting = functionBase.Output.Metadata.DisplaySetting;
            int channelCount = displaySetting.Channels.Count;
            var colorArray = new[] {Colors.Red, Colors.Lime, Colors.Blue, Colors.Gray, Colors.Cyan, Colors.Magenta, Colors.Yellow};
            // Caps the loop at the seven colours; e.g. three channels become red, lime and blue,
            // while with nine channels the last two keep their settings.
            int iChannelCount = Math.Min(channelCount, colorArray.Length);
            for (int i = 0; i < iChannelCount; i++) {
               ChannelSetting channel = displaySetting.Channels[i];
               // Channels with any other colour mode are skipped and keep their colour.
               if (channel.ColorMode == ChannelColorModes.Default
                   || channel.ColorMode == ChannelColorModes.Grayscale
                   || channel.ColorMode == ChannelColorModes.UserColor) {
                  channel.ColorMode = ChannelColorModes.UserColor;
                  channel.Color = colorArray[i];
               }
            }

            functionBase.Output.Metadata.DisplaySetting = displaySetting;
         }

         // An output with no sub-blocks received no image data, so it is discarded instead of
         // opened.
         if (functionBase.Output.SubBlocks.Count > 0) {
            functionBase.Output.SetModified();
            DocumentContainerArea.Instance.Add(functionBase.Output);
         }
      }

      /// <summary>
      /// A no-op routine with no processing or validation, so the function only moves images;
      /// ToString yields Name for display.
      /// </summary>
      private sealed class EmptyRoutine: ImageJRoutineBase {
         public string Name { get; set; }

         protected override void ProcessImageInImageJ() {}

         public override void Validate() {}

         public override string ToString() {
            return Name;
         }
      }

      private sealed class SendReceiveFunction: ImageJFunction<EmptyRoutine> {
         /// <summary>
         /// Private, so instances come only from the two factory methods, which always set the
         /// transfer flags as a matching pair.
         /// </summary>
         private SendReceiveFunction() {}

         public static SendReceiveFunction GetReceiveFunction(ImageDocument output) {
            string name = Localizer.Instance.GetString("ReceiveImageFromImageJButton", "Retrieve Image from IJ"); 
            // Receive mode sends nothing; the tool's active image is read into the given document.
            var f = new SendReceiveFunction {
               Name = name,
               CoreRoutine = new EmptyRoutine {Name = name},
               SendInput = false,
               RetrieveOutput = true,
               Output = output
            };
            return f;
         }

         public static SendReceiveFunction GetSendFunction(ImageDocument input) {
            string name = Localizer.Instance.GetString("SendImageToImageJButton", "Send Image to IJ");
            // Send mode only sends the input; nothing is read back.
            var f = new SendReceiveFunction {
               Name = name,
               CoreRoutine = new EmptyRoutine {Name = name},
               SendInput = true,
               RetrieveOutput = false,
               Input = input
            };
            return f;
         }
      }
   }
}
