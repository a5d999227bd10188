/*
 * List editor for literature references that can also open a reference's target. A URI resolver
 * shared by all instances may map a reference URI to another one. Web addresses open with the
 * shell at once, existing local files after a yes/no prompt, and any other scheme after a warning
 * prompt.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;
using System.Windows;
using Microsoft.Win32;
using System.Linq;
using Purl.Net.Exeml;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.ViewModels {
   public class ExemlReferencesViewModel : ExemlListViewModel {
      public ExemlReferencesViewModel(IList list)
         : base(list) {
      }

      public ExemlReferencesViewModel()
         : this(null) {
      }

      public static UriResolver UriResolver {
         get { return ExemlReferencesViewModel.uriResolver; }
         set {
            // The resolver is static, so replacing it affects every instance.
            lock (ExemlReferencesViewModel.uriResolverLock) {
               ExemlReferencesViewModel.uriResolver = value;
            }
         }
      }

      public static bool IsUriSupported(Uri href) {
         // Null and relative URIs are never supported. Otherwise a URI is supported when the
         // resolver knows it or when it names an existing local file.
         if (href == null || !href.IsAbsoluteUri) {
            return false;
         }
         if (ExemlReferencesViewModel.uriResolver.Resolve(href) != null) {
            return true;
         }
         return href.Scheme == "file" && System.IO.File.Exists(href.LocalPath);
      }

      [SecurityPermission(SecurityAction.Demand)]
      public void Open(Uri href) {
         // Relative URIs are ignored without a message.
         if (href.IsAbsoluteUri) {
            Uri resolvedUri = UriResolver.Resolve(href);

            // The resolved URI decides the scheme when there is one; otherwise the original does.
            Uri uri = resolvedUri ?? href;
            switch (uri.Scheme) {
            case "http":
               // A ProcessStartInfo holding only a file name uses the shell on .NET Framework, so
               // the address opens in its default handler.
               Process.Start(new ProcessStartInfo(uri.AbsoluteUri));
               return;
            case "file":
               var path = uri.LocalPath;
               // A missing file is skipped without a message.
               if (System.IO.File.Exists(path)) {
                  string message = "Would you like to open the file\n" + path + "?";
                  MessageBoxResult result = ExtendedMessageBox.Show(GetCurrentWindow(), message, "Open File?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                  if (result == MessageBoxResult.Yes) {
                     Process.Start(new ProcessStartInfo(path));
                  }
               }
               return;
            }

            // Reached for every scheme other than http and file, such as https or mailto.
            string message1 = "Opening the URI\n" + href + "may present a security risk.\n\nProceed?";
            MessageBoxResult result1 = ExtendedMessageBox.Show(GetCurrentWindow(), message1, "Open URI?", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result1 == MessageBoxResult.Yes) {
               Process.Start(new ProcessStartInfo(href.AbsoluteUri));
            }
         }
      }

      protected override object NewItem() {
         Reference newref = new Reference("Reference");
         int i = GetCurrentIndex() + 2;
         // Tries "Reference" first, then titles numbered from the current index plus two, as the
         // other list editors do.
         while (Items.Contains(newref)) {
            newref = new Reference("Reference" + i);
            i++;
         }
         return newref;
      }

      #region Fields

      static readonly object uriResolverLock = new object();
      static UriResolver uriResolver = new UriResolver();
      #endregion
   }
}
