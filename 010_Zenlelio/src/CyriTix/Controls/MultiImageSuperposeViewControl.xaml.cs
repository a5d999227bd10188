/*
 * Shows every document in the viewer's arranged-document collection as a full-size layer stacked
 * at the top-left of one canvas, and each image's effect mixes in by its overlay's ShaderOpacity.
 * The view listens to the viewer's property changes and to its ArrangedDocuments.Items collection
 * only while it is active. Update swaps the watched collection and rebuilds the canvas. RefillGrid
 * re-adds the layers with the active one last, and UpdateSuperposedDocumentControls moves the
 * adorner and raises the active layer's z-index. Layer controls are cached per document and reused
 * on every refill, focusing a layer makes its document the active one, and dropped documents or
 * files are handed to the viewer's AddDocument.
 */
using Zenlelio.Micro;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Zenlelio.Micro.GUI.Controls;
using System.IO;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;
using CyriTix.ViewModels;
using RecentFile = Zenlelio.Micro.App.RecentFile;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for MultiImageSuperposeViewControl.xaml
    /// </summary>
    [ViewControl("MultiImageSuperposeView", typeof(MultiImageSuperposeView))]
    public partial class MultiImageSuperposeViewControl : ViewControl, IPropertyChangedHandler, ICollectionChangedHandler
    {
        #region  Fieds

        /// <summary>
        /// Cache of every layer control ever built, one per document. It is searched before a new
        /// control is built and is not pruned when a layer leaves the canvas, so a document that
        /// comes back gets its old control again.
        /// </summary>
        Collection<SuperposedDocumentControl> superposedDocumentControls = new Collection<SuperposedDocumentControl>();
        /// <summary>
        /// The collection currently watched for changes; it stays null until Update runs with a
        /// viewer that has ArrangedDocuments.
        /// </summary>
        ObservableCollection<ArrangedDocument> arrangedDocuments;

        /// <summary>
        /// Both listeners are created lazily on first use and then reused for each source they are
        /// told to watch.
        /// </summary>
        WeakPropertyChangedEventListener propertyChangedListener;
        WeakCollectionChangedEventListener collectionChangedListener;

        #endregion

        #region  Constructors 

        public MultiImageSuperposeViewControl()
            : this(null) { }


        public MultiImageSuperposeViewControl(MultiImageSuperposeView viewer)
            : base(viewer)
        {
            InitializeComponent();

            // Layers are sized explicitly rather than stretched by the Canvas, so every resize has
            // to be pushed to them.
            this.SizeChanged += new SizeChangedEventHandler(MultiImageSuperposeViewControl_SizeChanged);
               
        }

        #endregion

        #region  Properties 

        MultiImageSuperposeView InternalViewer
        {
            get
            {
                return Viewer as MultiImageSuperposeView;
            }
        }

        #endregion

        #region  IPropertyChangedHandler 

        /// <summary>
        /// Only notifications from the current viewer are forwarded, so a replaced viewer is
        /// ignored even if it still raises events.
        /// </summary>
        void IPropertyChangedHandler.OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == null) return;

            if (sender == InternalViewer)
            {
                OnSuperposeViewPropertyChanged(e.PropertyName);
            }

        }

        #endregion

        #region  ICollectionChangedHandler 

        /// <summary>
        /// Events from any collection other than the one now stored in arrangedDocuments are
        /// dropped, which covers a collection that Update has swapped out.
        /// </summary>
        void ICollectionChangedHandler.OnObservedObjectCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender == null) return;
            if (sender == arrangedDocuments)
            {
                OnArrangedDocumentsCollectionChanged(e);
            }

        }

        #endregion


        #region  overridden virtual methods 

        /// <summary>
        /// Listening to the old viewer stops first, so it can no longer trigger a rebuild.
        /// Activation follows visibility, and Update then picks up the new viewer's collection and
        /// rebuilds the layers. A null viewer leaves the canvas as it was.
        /// </summary>
        protected override void OnViewerChanged(ViewerBase oldViewer, ViewerBase newViewer)
        {
            base.OnViewerChanged(oldViewer, newViewer);

            StopPropertyListening(oldViewer);

            if (newViewer != null)
            {
                if (this.IsVisible)
                {
                    Activate();
                }
                else
                {
                    Deactivate();
                }

                Update();
            }
        }


        /// <summary>
        /// Listening starts before the rebuild so that later changes are seen. arrangedDocuments
        /// may still be null here, and then collection listening and RefillGrid do nothing.
        /// </summary>
        protected override void InternalActivateView()
        {
            StartPropertyListening(InternalViewer);
            StartCollectionListening(arrangedDocuments);

            RefillGrid();
            UpdateSuperposedDocumentControls();

            // Every canvas child is cast to SuperposedDocumentControl; this holds because this
            // class only ever adds children of that type.
            foreach (SuperposedDocumentControl superposedNode in this.mainCanvas.Children)
            { superposedNode.Width = this.ActualWidth; superposedNode.Height = this.ActualHeight; }
        }



        protected override void InternalDeactivateView()
        {
            StopPropertyListening(InternalViewer);
            StopCollectionListening(arrangedDocuments);
        }


        #endregion

        #region  methods 

        /// <summary>
        /// The order matters: the collection must be swapped first because RefillGrid reads
        /// arrangedDocuments, and the adorner pass needs the refilled children.
        /// </summary>
        void Update()
        {
            if (InternalViewer != null && InternalViewer.ArrangedDocuments != null)
            {
                UpdateArrangedDocumentsCollection(InternalViewer.ArrangedDocuments.Items);
                RefillGrid();
                UpdateSuperposedDocumentControls();
            }
        }


        /// <summary>
        /// Two passes put the active document's control last among the children, so at equal
        /// z-index it draws over the rest. Example: A, B (active), C ends up as A, C, B. An empty
        /// collection leaves the canvas empty.
        /// </summary>
        void RefillGrid()
        {
            if (InternalViewer == null || arrangedDocuments == null)
            {
                return;
            }

            RemoveControlsFromGrid();

            foreach (ArrangedDocument item in arrangedDocuments)
            {
                if (item != InternalViewer.ActiveArrangedDocument)
                {
                    AddSuperposedDocumentControl(item);
                }
            }

            foreach (ArrangedDocument item in arrangedDocuments)
            {
                if (item == InternalViewer.ActiveArrangedDocument)
                {
                    AddSuperposedDocumentControl(item);
                }
            }
        }


        void RemoveControlsFromGrid()
        {
            mainCanvas.Children.Clear();
        }



        /// <summary>
        /// Removes only the first control bound to the given document. Returning straight after
        /// Remove ends the loop before the enumerator moves over the changed collection. The
        /// control stays in the cache.
        /// </summary>
        void RemoveControlFromGrid(ArrangedDocument image)
        {
            foreach (UIElement element in this.mainCanvas.Children)
            {
                SuperposedDocumentControl superposedDocumentControl = element as SuperposedDocumentControl;
                if (superposedDocumentControl != null && superposedDocumentControl.ArrangedDocument == image)
                {
                    this.mainCanvas.Children.Remove(superposedDocumentControl);
                    return;
                }
            }
        }



        /// <summary>
        /// Null documents are skipped. If a cached control exists for the document, its IsActive is
        /// set, it is put back on the canvas and its effect is rebuilt. Otherwise a new control is
        /// created, cached and wired for focus.
        /// </summary>
        void AddSuperposedDocumentControl(ArrangedDocument arrangedDocument)
        {
            if (arrangedDocument == null)
            {
                return;
            }



            foreach (SuperposedDocumentControl superposedNode in superposedDocumentControls)
            {
                if (superposedNode.ArrangedDocument == arrangedDocument)
                {
                    // IsActive on the document mirrors whether it is the viewer's active one at
                    // the moment it is placed.
                    if(superposedNode.ArrangedDocument==this.InternalViewer.ActiveArrangedDocument)
                        (superposedNode.ArrangedDocument as ArrangedDocument).IsActive = true;
                else
                        (superposedNode.ArrangedDocument as ArrangedDocument).IsActive = false;

                    this.mainCanvas.Children.Add(superposedNode);
                    superposedNode.ArrangedDocument = arrangedDocument;


                    // A fresh effect is built on every placement, and its mix-in amount is bound
                    // to the overlay's ShaderOpacity so later opacity changes reach the effect
                    // without a rebuild. Documents whose viewer is not an Image2dViewModel get no
                    // effect.
                    var existingEffect = new Zenlelio.Micro.CoreControls.Effects.SimpleMultiInputEffect();

                    var existingMixInAmountBinding = new Binding();
                    var existingViewer = (superposedNode.ArrangedDocument as ArrangedDocument).Viewer as CyriTix.ViewModels.Image2dViewModel;
                    if (existingViewer != null)
                    {
                        existingMixInAmountBinding.Source = existingViewer.Overlay;
                        existingMixInAmountBinding.Path = new PropertyPath("ShaderOpacity");
                        BindingOperations.SetBinding(existingEffect, Zenlelio.Micro.CoreControls.Effects.SimpleMultiInputEffect.MixInAmountProperty, existingMixInAmountBinding);
                        existingViewer.Effect = existingEffect;
                    }

                    return;
                }
            }

            SuperposedDocumentControl newSuperposedNode = new SuperposedDocumentControl();
            // The Uid embeds the document's name, so two documents with the same name get the same
            // Uid.
            newSuperposedNode.Uid = "MultiImage_" + arrangedDocument.Document.Name + "SuperposedDocUid";
            // Each layer fills the whole control and sits at the canvas origin, so all images
            // overlap exactly.
            newSuperposedNode.Height = this.ActualHeight;
            newSuperposedNode.Width = this.ActualWidth;
            Canvas.SetLeft(newSuperposedNode, 0);
            Canvas.SetTop(newSuperposedNode, 0);

            if (arrangedDocument != InternalViewer.ActiveArrangedDocument)
                 arrangedDocument.IsActive = false;
            else
                 arrangedDocument.IsActive = true;
             
            this.mainCanvas.Children.Add(newSuperposedNode);
            superposedDocumentControls.Add(newSuperposedNode);
            newSuperposedNode.ArrangedDocument = arrangedDocument;


            var effect = new Zenlelio.Micro.CoreControls.Effects.SimpleMultiInputEffect();

            var mixInAmountBinding = new Binding();
            var viewer = (newSuperposedNode.ArrangedDocument as ArrangedDocument).Viewer as CyriTix.ViewModels.Image2dViewModel;
            if (viewer != null)
            {
                mixInAmountBinding.Source = viewer.Overlay;
                mixInAmountBinding.Path = new PropertyPath("ShaderOpacity");
                BindingOperations.SetBinding(effect, Zenlelio.Micro.CoreControls.Effects.SimpleMultiInputEffect.MixInAmountProperty, mixInAmountBinding);
                viewer.Effect = effect;
            }


            // Handlers are subscribed only here, once per control, so reusing a cached control
            // does not stack duplicate handlers.
            newSuperposedNode.GotFocus += new RoutedEventHandler(SuperposedDocumentControl_GotFocus);
            newSuperposedNode.LostFocus += new RoutedEventHandler(SuperposedDocumentControl_LostFocus);
         }


        /// <summary>
        /// The previous collection stops being watched before it is replaced, so only one
        /// collection feeds OnArrangedDocumentsCollectionChanged at a time; a null new collection
        /// leaves nothing watched.
        /// </summary>
        void UpdateArrangedDocumentsCollection(ObservableCollection<ArrangedDocument> newCollection)
        {
            StopCollectionListening(arrangedDocuments);

            arrangedDocuments = newCollection;

            StartCollectionListening(arrangedDocuments);
        }


        /// <summary>
        /// The active layer gets the adorner and its z-index raised by one from its current value,
        /// while all other layers lose the adorner and go back to zero. Example: a layer that stays
        /// active through two calls goes from 0 to 1 to 2, still above the zeros.
        /// </summary>
        void UpdateSuperposedDocumentControls()
        {
            foreach (UIElement element in mainCanvas.Children)
            {
                SuperposedDocumentControl superposedDocumentControl = element as SuperposedDocumentControl;
                if (superposedDocumentControl != null)
                {
                    if ((superposedDocumentControl.ArrangedDocument as ArrangedDocument) == InternalViewer.ActiveArrangedDocument)
                    {
                        superposedDocumentControl.AddAdorner();

                        int zndex = Canvas.GetZIndex(superposedDocumentControl);
                        Canvas.SetZIndex(superposedDocumentControl, zndex + 1);
                    }
                    else
                    {
                        int zndex = Canvas.GetZIndex(superposedDocumentControl);
                        superposedDocumentControl.RemoveAdorner();
                        Canvas.SetZIndex(superposedDocumentControl, 0);
                    }
                }
            }
        }

        /// ELEMENT CHANGE

        void OnArrangedDocumentsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // An addition, a replacement or a Reset rebuilds the whole canvas, which keeps the
            // active layer last. A removal of exactly one item only drops that item's control. Any
            // other action, such as Move or a multi-item removal, leaves the canvas unchanged.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace || e.Action == NotifyCollectionChangedAction.Reset)
            {
                RefillGrid();
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null && e.OldItems.Count == 1)
            {
                ArrangedDocument arrangedDocument = e.OldItems[0] as ArrangedDocument;

                if (arrangedDocument != null)
                {
                    RemoveControlFromGrid(arrangedDocument);
                }
            }
        }

        #endregion

        #region  Helpers 

        /// <summary>
        /// Drops are accepted only when the source allows Move. A dragged document container is
        /// unwrapped to its ImageDocument and handed to the viewer, and a file drop opens each path
        /// and hands over every resulting ImageDocument. Neither branch builds a layer itself;
        /// layers are only built from arrangedDocuments.
        /// </summary>
        void OnDrop(object sender, DragEventArgs e)
        {
             
            if ((e.AllowedEffects & DragDropEffects.Move) != DragDropEffects.Move)
            {
                return;
            }

            if (e.Data.GetDataPresent(DocumentControl.DataFormat.Name))
            {
                Object data = e.Data.GetData(DocumentControl.DataFormat.Name);
                if (data == null)
                {
                    return;
                }

                DocumentContainer documentContext = data as DocumentContainer;
                if (documentContext == null)
                {
                    return;
                }

                ImageDocument document = documentContext.Document as ImageDocument;
                if (document == null)
                {
                    return;
                }

                if (InternalViewer != null)
                {
                    InternalViewer.AddDocument(document);
                     
                }

                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            { 
                 Object data = e.Data.GetData(DataFormats.FileDrop); 

                string[] fileNames = data as string[]; 
                
                if (fileNames != null)
                {
                    bool isFirstAdd = true;

                    foreach (string item in fileNames)
                    {
                        // Files are opened only when an application context exists; otherwise the
                        // paths are skipped, but the drop is still marked handled.
                        if (ApplicationContext.Current != null)
                        {
                            DocumentContainer documentContext = DocumentContainerArea.Instance.Open(item, -1, true);

                            // Every dropped path is recorded as a recent file, whether or not it
                            // opened as a document container.
                            ConfigurationManager.Instance.RecentFiles.Add(new RecentFile(item));

                            if (documentContext != null)
                            {
                                ImageDocument document = documentContext.Document as ImageDocument;
                                if (document != null && InternalViewer != null)
                                {
                                    if (isFirstAdd)
                                    {
                                        InternalViewer.AddDocument(document);
                                        isFirstAdd = false;
                                    }
                                    else
                                    {
                                        InternalViewer.AddDocument(document);
                                    }
                                }
                            }
                        }
                    }

                    e.Effects = DragDropEffects.Move;
                    e.Handled = true; 
                    return;
                } 
            }
            else
            {
                // Any other data format refuses the drop and leaves it unhandled.
                e.Effects = DragDropEffects.None;
            }
           
        }


        /// <summary>
        /// Only two names cause work: ArrangedDocuments triggers a full Update, while
        /// ActiveDocument only moves the adorner and z-index without reordering the children.
        /// IsActive, ActiveImageViewer, Data and any other name are ignored.
        /// </summary>
        void OnSuperposeViewPropertyChanged(string propertyName)
        {
            if (propertyName.Equals("IsActive"))
            {
                return;
            }
            if (propertyName.Equals("ArrangedDocuments"))
            {
                Update();
            }
            else if (propertyName.Equals("ActiveDocument"))
            {
                //'Hide adorner of old active document and show it at new active document control   
                UpdateSuperposedDocumentControls(); 
            }
            else if (propertyName.Equals("ActiveImageViewer"))
            {
                return; 
            }
            else if (propertyName.Equals("Data"))
            {
                 return;
            }
        }


        /// <summary>
        /// A null source is ignored, and StopPropertyListening does nothing if listening never
        /// started.
        /// </summary>
        void StartPropertyListening(INotifyPropertyChanged source)
        {
            if (source != null)
            {
                if (propertyChangedListener == null)
                {
                    propertyChangedListener = new WeakPropertyChangedEventListener(this);
                }
                propertyChangedListener.StartListening(source);
            }
        }


        void StopPropertyListening(INotifyPropertyChanged source)
        {
            if (source != null && propertyChangedListener != null)
            {
                propertyChangedListener.StopListening(source);
            }
        }


        void StartCollectionListening(INotifyCollectionChanged source)
        {
            if (source != null)
            {
                if (collectionChangedListener == null)
                {
                    collectionChangedListener = new WeakCollectionChangedEventListener(this);
                }
                collectionChangedListener.StartListening(source);
            }
        }


        void StopCollectionListening(INotifyCollectionChanged source)
        {
            if (source != null && collectionChangedListener != null)
            {
                collectionChangedListener.StopListening(source);
            }
        }

        /// MANAGE ADORNER

        void SuperposedDocumentControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing a layer shows its adorner at once and makes its document the active one in
            // the viewer's collection.
            SuperposedDocumentControl node = sender as SuperposedDocumentControl;
            node.AddAdorner();

            ArrangedDocument activedDocument = node.ArrangedDocument as ArrangedDocument;
            InternalViewer.ArrangedDocuments.ActiveArrangedDocument = activedDocument;
        }


        void SuperposedDocumentControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus only hides the adorner; the document stays active.
            SuperposedDocumentControl node = sender as SuperposedDocumentControl;
            node.RemoveAdorner();
        }

        #endregion

        /// <summary>
        /// Every layer is kept at the control's full new size so the stacked images stay aligned.
        /// </summary>
        void MultiImageSuperposeViewControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            foreach (SuperposedDocumentControl superposedNode in this.mainCanvas.Children)
            { superposedNode.Width = e.NewSize.Width;superposedNode.Height = e.NewSize.Height; }
        }
    }
}
