/*
 * Manages an experiment's formula list with a current selection, and imports or exports single
 * formulas as files. Import shows an open-file dialog and settles on a MIME type from the chosen
 * filter, the extension, the registry or a user prompt. It then reads the file as text, XML or
 * binary according to the type's guessed representation and inserts the formula after the current
 * one. Export writes whichever content the current formula holds. Selection is tracked by
 * reference, and CanEdit and CanDelete are re-announced only when they may have flipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Win32;
using Purl.Net.Exeml;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.ViewModels {
   public class ExemlFormulaeViewModel : DyeEditorViewModelBase, IItemsViewModel {
      #region Contants
      /// <summary>
      /// This is 1 MiB, that is 1,048,576 bytes; larger files are rejected before any content is
      /// read.
      /// </summary>
      private const int MaxFormulaSize = 1 * 1024 * 1024;
      #endregion

      #region Private Fields
      /// <summary>
      /// Built once at type initialization from the MIME types registered with the formula manager
      /// at that moment.
      /// </summary>
      private static readonly ReadOnlyCollection<MimeType> textMimeTypes = GetTextMimeTypes();
      private IList<Formula> formulae;
      private Formula currentFormula;
      #endregion

      #region Constructors
      public ExemlFormulaeViewModel(IList<Formula> formulae) {
         this.formulae = formulae;
      }

      public ExemlFormulaeViewModel() :
         this(null) {
      }
      #endregion

      #region Properties
      public static ReadOnlyCollection<MimeType> TextMimeTypes {
         get { return textMimeTypes; }
      }

      public IList<Formula> Formulae {
         get { return this.formulae; }
         set {
            IList<Formula> oldValue = this.formulae;
            IList<Formula> newValue = value;
            if (oldValue != newValue) {
               this.formulae = newValue;
               IsEditing = false;
               // A new list selects its first formula, or nothing when the list is null or empty.
               CurrentFormula = newValue == null || newValue.Count == 0 ? null : newValue[0];
               OnFormulaeChanged(oldValue, newValue);
               OnPropertyChanged("Formulae");
               // Items exposes the same list through IItemsViewModel, so both names are notified.
               OnPropertyChanged("Items");
            }
         }
      }

      IList IItemsViewModel.Items {
         // The getter returns null when the list does not also implement the non-generic IList.
         // Assigning anything that is not an IList<Formula> clears Formulae.
         get { return this.formulae as IList; }
         set { this.Formulae = value as IList<Formula>; }
      }

      public Formula CurrentFormula {
         get { return this.currentFormula; }
         set {
            if (this.currentFormula != value) {
               IsEditing = false;
               // CanEdit is sampled before the change so its notification fires only on a real
               // flip, for example when moving from a short text formula to a binary one.
               bool ce = CanEdit;
               Formula oldValue = this.currentFormula;
               this.currentFormula = value;
               OnCurrentFormulaChanged(oldValue, value);
               if (ce ^ CanEdit) {
                  OnCanEditChanged();
               }
            }
         }
      }

      public bool CanDelete {
         get { return GetCurrentIndex() != -1; }
      }

      public bool CanSaveAs {
         get { return this.CurrentFormula != null; }
      }

      public bool CanEdit {
         get {
            return this.CurrentFormula != null &&
               ExemlFormulaMimeTypeManager.Instance.GetFormat(this.CurrentFormula) == DataRepresentation.Text &&
               this.CurrentFormula.TextContent.Length < 200;
         }
      }
      #endregion

      #region Methods
      public void Delete() {
         if (CanDelete) {
            int i = GetCurrentIndex();
            // The neighbour is selected before removal. In [A, B, C], deleting B selects C and
            // deleting C selects B.
            if (this.formulae.Count > i + 1) {
               CurrentFormula = Formulae[i + 1];
            } else if (i > 0) {
               CurrentFormula = Formulae[i - 1];
            } else {
               CurrentFormula = null;
            }
            this.formulae.RemoveAt(i);
            // CanDelete is re-announced only when the list has just become empty.
            if (Formulae.Count == 0) {
               OnPropertyChanged("CanDelete");
            }
         }
      }

      public void New(string type) {
         if (type != "Formula") {
            throw new ArgumentException("Don't know how to create a " + type, "type");
         } else {
            // The placeholder goes right after the current formula and becomes the current one.
            InsertFormula(new Formula("New formula\nClick to edit."));
         }
      }

      public void Open() {
         Window owner = GetCurrentWindow();
         try {
            MimeType type;
            string path;
            GetFormulaFile(owner, out type, out path);
            if (string.IsNullOrEmpty(path)) {
               return;
            }
            FileInfo info = new FileInfo(path);
            // The size is taken from the file on disk. The exception thrown here lands in the
            // catch below and is shown like any other load error.
            if (info.Length > MaxFormulaSize) {
               string message = string.Format(CultureInfo.InvariantCulture,
                  "The file size ({0} bytes) is larger than the maximum allowed formula size ({1} bytes).",
                  info.Length, MaxFormulaSize);
               throw new InvalidOperationException(message);
            }
            // When no MIME type was settled on, for instance when the user leaves the prompt
            // empty, nothing is inserted and no message is shown.
            if (type != null && !string.IsNullOrEmpty(path)) {
               Formula f = new Formula();
               f.ContentType = type.ContentType;
               // The representation depends on the content type alone; a null guess falls back to
               // the enum's default value.
               DataRepresentation rep = ExemlFormulaMimeTypeManager.Instance.GuessFormat(type.ContentType).GetValueOrDefault();
               switch (rep) {
               case DataRepresentation.Text:
                  f.TextContent = System.IO.File.ReadAllText(path);
                  break;
               case DataRepresentation.Xml:
                  // XElement.Load takes a URI string, so the path is turned into a file URI first.
                  f.XmlContent = XElement.Load(new Uri(path).ToString());
                  break;
               case DataRepresentation.Binary:
                  f.SetBinaryContent(System.IO.File.ReadAllBytes(path));
                  break;
               }
               InsertFormula(f);
            }
         } catch (Exception ex) {
            ExtendedMessageBox.Show(owner, ex.Message, "Error loading formula file.", MessageBoxButton.OK, MessageBoxImage.Hand);
         }
      }

      public void SaveAs() {
         if (!CanSaveAs) {
            return;
         }
         // This is null when the formula's content type is not registered, and the dialog then
         // offers all files.
         MimeType type = ExemlFormulaMimeTypeManager.Instance[CurrentFormula.ContentType];
         SaveFileDialog sfd = new SaveFileDialog {
            InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserImages),
            Title = "Save Formula",
            Filter = (type == null) ? "Formula file|*.*" : type.ToFileFilterString(),
            CheckFileExists = false,
            CheckPathExists = false
         };
         if (sfd.ShowDialog(GetCurrentWindow()) == true) {
            var path = sfd.FileName;
            if (!string.IsNullOrEmpty(path)) {
               try {
                  SaveTo(path);
               } catch (Exception ex) {
                  ExtendedMessageBox.Show(GetCurrentWindow(), ex.Message, "Error saving formula to " + path + ".", MessageBoxButton.OK, MessageBoxImage.Hand);
               }
            }
         }
      }

      public void SaveTo(string path) {
         if (path == null) {
            // A null path falls back to the dialog, which calls back here with the chosen path.
            SaveAs();
         } else if (CanSaveAs) {
            Formula f = this.CurrentFormula;
            // Binary content wins over text, and text over XML, so exactly one form is written;
            // binary content is decoded before it is written.
            if (f.Base64BinaryContent != null) {
               System.IO.File.WriteAllBytes(path, f.Decode());
            } else if (f.TextContent != null) {
               System.IO.File.WriteAllText(path, f.TextContent);
            } else {
               XElement xml = f.XmlContent;
               xml.Save(path);
            }
         }
      }

      protected virtual void OnFormulaeChanged(IList<Formula> oldValue, IList<Formula> newValue) {
      }

      protected virtual void OnCurrentFormulaChanged(Formula oldValue, Formula newValue) {
         OnPropertyChanged("CurrentFormula");
      }

      protected virtual void OnCanEditChanged() {
         OnPropertyChanged("CanEdit");
      }

      private static void GetFormulaFile(Window owner, out MimeType type, out string path) {
         type = null;
         path = null;
         OpenFileDialog ofd = new OpenFileDialog {
            InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserImages),
            Title = "Import Formula file",
            Multiselect = false,
            Filter = ExemlFormulaMimeTypeManager.Instance.ToFileFilterString(),
            CheckFileExists = true,
            CheckPathExists = true
         };
         if (ofd.ShowDialog(owner) == true) {
            var file = ofd.FileName;
            if (!string.IsNullOrEmpty(file) && System.IO.File.Exists(file)) {
               MimeTypeManager mgr = ExemlFormulaMimeTypeManager.Instance;
               path = Path.GetFullPath(file);
               string extension = Path.GetExtension(file);
               // FilterIndex is one-based. Entry 1 maps to no type, and entry k from 2 on selects
               // the manager's type at k minus 2, so the third entry gives index 1.
               int i = ofd.FilterIndex - 2;
               if (i >= 0) {
                  type = mgr.ToArray()[i];
               }
               // Without a type from the filter, the type is resolved from the extension, possibly
               // by prompting the user.
               if (type == null) {
                  type = GetMimeType(owner, extension);
               }
            }
         }
      }

      private static MimeType GetMimeType(Window owner, string extension) {
         MimeType type = null;
         // Path.GetExtension keeps the leading dot, as in ".txt", which is also how registry class
         // keys are named.
         MimeType[] types = ExemlFormulaMimeTypeManager.Instance.GetMimeTypes(extension);
         switch (types.Length) {
         case 0:
            string contentType = null;
            Microsoft.Win32.RegistryKey key;
            // Any registry error is swallowed and treated as no content type found.
            try {
               key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(extension.ToLowerInvariant());
               using (key) {
                  // Windows stores a file type's MIME type in the "Content Type" value under the
                  // extension key in HKEY_CLASSES_ROOT.
                  if (key != null && key.GetValue("Content Type") != null) {
                     contentType = key.GetValue("Content Type").ToString();
                  }
               }
            } catch (Exception) {
            }
            if (string.IsNullOrEmpty(contentType)) {
               contentType = Dialogs.ShowStringPrompt(owner, "Select mime type", "No MIME type found for extension " + extension + "\nPlease enter one.");
            }
            if (!string.IsNullOrEmpty(contentType)) {
               // A registered type with this content type is reused; otherwise a new type is made
               // for this extension.
               type = ExemlFormulaMimeTypeManager.Instance[contentType] ?? new MimeType(contentType, extension);
            }
            break;
         case 1:
            type = types[0];
            break;
         default:
            string[] typeStrings = types
               .Cast<MimeType>()
               .Select(mimetype => mimetype.ContentType)
               .ToArray();
            // Several registered types share the extension, so the user picks one, with the first
            // offered as the default. The chosen string is mapped back to its type by position,
            // and an empty answer yields no type.
            string selectedType = Dialogs.ShowStringPrompt(owner, "Select mime type", "Several MIME types found for extension " + extension + "\nPlease select one.", typeStrings[0], typeStrings);
            type = string.IsNullOrEmpty(selectedType) ? null : types[Array.IndexOf(typeStrings, selectedType)];
            break;
         }
         return type;
      }

      private static ReadOnlyCollection<MimeType> GetTextMimeTypes() {
         MimeType[] mimeTypes = ExemlFormulaMimeTypeManager.Instance.ToArray();
         List<MimeType> result = new List<MimeType>();
         foreach (var mimeType in mimeTypes) {
            // GuessFormat yields a nullable value, so types whose representation cannot be guessed
            // are left out.
            if (ExemlFormulaMimeTypeManager.Instance.GuessFormat(mimeType.ContentType) == DataRepresentation.Text) {
               result.Add(mimeType);
            }
         }
         return new ReadOnlyCollection<MimeType>(result.ToArray());
      }

      private void InsertFormula(Formula formula) {
         // With no selection, GetCurrentIndex is -1 and the formula goes to the front; otherwise
         // it goes right after the current one.
         int i = GetCurrentIndex() + 1;
         Formulae.Insert(i, formula);
         CurrentFormula = formula;
         // CanDelete can only have turned true here when the list went from empty to one item.
         if (Formulae.Count == 1) {
            OnPropertyChanged("CanDelete");
         }
      }

      private int GetCurrentIndex() {
         int icur = -1;
         if (this.CurrentFormula != null && Formulae != null) {
            int n = Formulae.Count;
            for (int i = 0; i < n; i++) {
               // Reference equality is used, so two distinct formulae that compare equal are still
               // told apart.
               if (object.ReferenceEquals(this.CurrentFormula, Formulae[i])) {
                  icur = i;
                  break;
               }
            }
         }
         return icur;
      }
      #endregion
   }
}
