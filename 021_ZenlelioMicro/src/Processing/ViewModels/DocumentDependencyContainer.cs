/*
 * Holds the document linked to one processing-function property as a WPF dependency property, so
 * view models can bind to it in either direction. A change of Document goes from the static
 * property callback to an overridable instance handler. That handler finds the open container
 * showing the document, takes its 2D image viewer as Viewer (the previous viewer stays reachable,
 * weakly held, as OldViewer) and then raises DocumentChanged with the old and new values.
 * Visibility is bound in the constructor to Metadata.Visibility, so it follows whatever metadata
 * is assigned later. AcceptedDocumentCategory decides both the kind of default document created
 * and the document-type filter offered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public class DocumentDependencyContainer : DependencyObject
    {
        public DocumentDependencyContainer()
        {
            // The binding uses this object as its own source, so setting Visibility writes back
            // into Metadata.Visibility. While Metadata is null the path does not resolve and
            // Visibility keeps its registered default, Visible.
            Binding b = new Binding("Metadata.Visibility") { Mode = BindingMode.TwoWay, Source = this };
            BindingOperations.SetBinding(this, VisibilityProperty, b);
        }
        
        /// <summary>
        /// The property is registered with a change callback, so every change of Document runs
        /// OnDocumentChanged, whether it was set directly or arrived through a binding.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(DocumentBase), typeof(DocumentDependencyContainer), new PropertyMetadata(null, OnDocumentChanged));

        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(DocumentDependencyContainer),
                                        new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty MetadataProperty =
            DependencyProperty.Register("Metadata", typeof(FunctionPropertyMetadata), typeof(DocumentDependencyContainer),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        public FunctionPropertyMetadata Metadata
        {
            get { return (FunctionPropertyMetadata)GetValue(MetadataProperty); }
            set { SetValue(MetadataProperty, value); }
        }

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }


        /// <summary>
        /// Each assignment first records the current viewer as OldViewer, so OldViewer is the
        /// viewer from before the latest set. Assigning the same viewer twice therefore makes
        /// OldViewer equal to Viewer.
        /// </summary>
        public ImageViewModel Viewer { get { return m_viewer; } set { OldViewer = m_viewer; m_viewer = value; } }
        private ImageViewModel m_viewer;

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
         
        public DocumentBase Document
        {
            get { return (DocumentBase) GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        /// <summary>
        /// Returns a new empty ImageDocument for the image categories and a TableDocument for the
        /// data-table categories. Any other value gets null, including combined flags, because the
        /// switch matches exact values only. An empty proposedString makes the document build a
        /// default name from "Function", functionName and originalName; any other string is used as
        /// the name verbatim. A null proposedString throws.
        /// </summary>
        [CanBeNull]
        public DocumentBase CreateNamedDefaultDocument(string proposedString, string functionName, string originalName)
        {
            if (proposedString == null)
                throw new ArgumentNullException("proposedString");

            switch (AcceptedDocumentCategory)
            {
                case FunctionPropertyCategories.InputImage:
                case FunctionPropertyCategories.OptionalInputImage:
                case FunctionPropertyCategories.MandatoryInputImage:
                case FunctionPropertyCategories.MandatoryProcessedInputImage:
                    {
                        var document = new ImageDocument();
                        if (proposedString == string.Empty)
                        {
                            document.SetDefaultNameForCategory("Function", functionName, originalName);
                        }
                        else
                        {
                            document.Name = proposedString;
                        }

                        return document;
                    }
                case FunctionPropertyCategories.InputTable:
                case FunctionPropertyCategories.OptionalInputDataTable:
                case FunctionPropertyCategories.MandatoryInputDataTable:
                case FunctionPropertyCategories.MandatoryProcessedInputDataTable:
                    {
                        var document = new TableDocument();
                        if (proposedString == String.Empty)
                        {
                            document.SetDefaultNameForCategory("Function", functionName, originalName);
                        }
                        else
                        {
                            document.Name = proposedString;
                        }

                        return document;
                    }
            }
            return null;
        }

        /// <summary>
        /// Maps the accepted category to the document type names a picker may offer. Image
        /// categories give only "Image" and data-table categories only "DataTable"; any other
        /// value, such as an unset or combined category, allows both.
        /// </summary>
        public IEnumerable<string> GetAcceptedDocTypeFilter()
        {
            switch (AcceptedDocumentCategory)
            {
                case FunctionPropertyCategories.InputImage:
                case FunctionPropertyCategories.OptionalInputImage:
                case FunctionPropertyCategories.MandatoryInputImage:
                case FunctionPropertyCategories.MandatoryProcessedInputImage:
                    return new[] {@"Image"};
                case FunctionPropertyCategories.InputTable:
                case FunctionPropertyCategories.OptionalInputDataTable:
                case FunctionPropertyCategories.MandatoryInputDataTable:
                case FunctionPropertyCategories.MandatoryProcessedInputDataTable:
                    return new[] {@"DataTable"};
            }

            return new[] {@"Image", @"DataTable"};
        }

        public FunctionPropertyCategories AcceptedDocumentCategory { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Held through a WeakReference, so a replaced viewer is not kept alive by this container.
        /// The getter returns null when nothing was recorded or the viewer has been collected.
        /// </summary>
        public ImageViewModel OldViewer
        {
            get
            {
                return m_oldViewer != null ?
                    (ImageViewModel)m_oldViewer.Target :
                    null;
            }
            private set
            {
               // A new WeakReference is allocated only when the target actually differs, and that
               // includes a change to null.
               if (m_oldViewer == null || value != m_oldViewer.Target)
               {
                   m_oldViewer = new WeakReference(value);
               }
            }
        }

        /// <summary>
        /// Runs after the property system has stored the new value, so Document already holds it. A
        /// viewer is taken only when an application context exists, the document sits in an open
        /// container and that container has an Image2dViewModel view. In every other case Viewer is
        /// reset to null, which still moves the previous viewer into OldViewer.
        /// </summary>
        protected virtual void OnDocumentChanged(DependencyPropertyChangedEventArgs arg)
        {
            // update Viewer depending on the Document
            bool hasDocument = false;
            if (Document != null && ApplicationContext.Current!=null)
            {
                DocumentContainer c = DocumentContainerArea.Instance.ContainerFromDocument(Document);
                if (c != null)
                {
                    ViewInfo vi = c.ViewInfos[typeof(Image2dViewModel)];
                    if (vi != null)
                    {
                        Viewer = vi.Viewer as ImageViewModel;
                        hasDocument = true;
                    }
                }
            }

            if (!hasDocument)
            {
                Viewer = null;
            }

            // Notify when Document changed
            EventHandler<DocumentChangedEventArgs> tmp = DocumentChanged;
            if (tmp != null)
            {
                // Old and new values come from the change arguments rather than from the property,
                // so listeners see exactly the transition that was applied.
                var e = new DocumentChangedEventArgs(arg.OldValue as DocumentBase, arg.NewValue as DocumentBase);
                tmp(this, e);
            }
        }

        

        /// <summary>
        /// The static callback required by PropertyMetadata only casts and forwards, so subclasses
        /// such as BlockSelector extend the behaviour by overriding the instance method.
        /// </summary>
        private static void OnDocumentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs arg)
        {
            var self = (DocumentDependencyContainer) obj;
            self.OnDocumentChanged(arg);
            
        }

        private WeakReference m_oldViewer;

    }
}
