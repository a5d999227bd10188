/*
 * Keeps one view's registration state for a TransformableItems container. The view holds exactly
 * one transformation source at a time (parameters, landmarks, points, registration info or a
 * mosaic overlap) in transformationObject, and modality records which kind it is. Each Set method
 * replaces that source and calls Synchronize, which rebuilds matrix from it; for landmarks and
 * points it compares against another view fetched from the container through GetMatrix. In
 * accumulative containers GetAccumulativeTransform chains each view onto the previous view's
 * result, so views must be synchronized in ascending index order.
 */
using System;
using System.Linq;

using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Represents an view of a transformable items
    /// </summary>
    public sealed class View : IXPersistable
    {
        #region Fields

        /// <summary>
        /// Position of the view in its container; points and accumulation use the view just before
        /// it as reference.
        /// </summary>
        private int index;
        /// <summary>
        /// Identifier that only mosaic views write to XML; the index-based constructors set it from
        /// the index, the key-based ones take it as given.
        /// </summary>
        private string key;
        private int numberOfDimensions;
        /// <summary>
        /// Held weakly so the view does not keep its container alive; Container yields null once
        /// the target is collected.
        /// </summary>
        private WeakReference container;
        /// <summary>
        /// Tells which kind of object transformationObject holds and drives both Synchronize and
        /// SaveToXml; stays None until a Set method or LoadFromXml assigns it.
        /// </summary>
        private Modality modality;
        /// <summary>
        /// Matrix computed by Synchronize or loaded from XML; stays null when the reference view is
        /// unusable.
        /// </summary>
        private Matrix matrix;
        /// <summary>
        /// Product of this view's matrix with the previous view's accumulated one, set only for
        /// accumulative containers; when present it overrides matrix in the Matrix property.
        /// </summary>
        private Matrix accumulativeMatrix;
        /// <summary>
        /// The single active transformation source; each typed property below casts it and returns
        /// null for the other kinds.
        /// </summary>
        private Object transformationObject;
        /// <summary>
        /// True when the last Synchronize left a non-null matrix.
        /// </summary>
        private bool transformValid;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="index"></param>
        /// <param name="numberOfDimensions"></param>
        public View(Object container, int index, int numberOfDimensions)
        {
            this.container = new WeakReference(container);
            this.index = index;
            this.numberOfDimensions = numberOfDimensions;

            // The key is the decimal text of the index, e.g. index 3 gives key "3".
            key = index.ToString();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="index"></param>
        /// <param name="numberOfDimensions"></param>
        /// <param name="matrix">Matrix used for transformation.</param>
        public View(Object container, int index, int numberOfDimensions, Matrix matrix)
        {
            this.container = new WeakReference(container);
            this.index = index;
            this.numberOfDimensions = numberOfDimensions;
            this.matrix = matrix;

            key = index.ToString();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="key"></param>
        /// <param name="numberOfDimensions"></param>
        public View(Object container, String key, int numberOfDimensions)
        {
            this.container = new WeakReference(container);
            this.key = key;
            this.numberOfDimensions = numberOfDimensions;

            // With no index given, the view takes the container's current Count, the slot it would
            // occupy if appended next; for any other container object the index stays 0.
            if (container is TransformableItems)
            {
                index = (container as TransformableItems).Count;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="key"></param>
        /// <param name="numberOfDimensions"></param>
        /// <param name="matrix">Matrix used for transformation.</param>
        public View(Object container, String key, int numberOfDimensions, Matrix matrix)
        {
            this.container = new WeakReference(container);
            this.key = key;
            this.numberOfDimensions = numberOfDimensions;
            this.matrix = matrix;

            if (container is TransformableItems)
            {
                index = (container as TransformableItems).Count;
            }
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets the key of the view.
        /// </summary>
        public String Key
        {
            get { return key; }
        }

        /// <summary>
        /// Gets or sets the index of the view.
        /// </summary>
        public Int32 Index
        {
            get { return index; }
        }

        /// <summary>
        /// Gets or sets the modality of the view.
        /// </summary>
        public Modality Modality
        {
            get { return modality; }
        }

        /// <summary>
        /// Gets the matrix of the view.
        /// </summary>
        public Matrix Matrix
        {
            get 
            {
                // An accumulated matrix wins over the view's own, so callers see the chained
                // result from GetAccumulativeTransform.
                if (accumulativeMatrix != null)
                {
                    return accumulativeMatrix;
                }

                // Lazily creates a default 3-by-4 matrix, so this property never returns null and
                // leaves the field non-null afterwards, which also makes SaveToXml write a Matrix
                // element.
                if(matrix == null)
                {
                    matrix = new Matrix(3, 4, true);
                }

                return matrix; 
            }
        }

        /// <summary>
        /// Gets or sets whether transform is valid.
        /// </summary>
        public bool TransformValid
        {
            get { return transformValid; }
        }

        /// <summary>
        /// Gets the container of this view.
        /// </summary>
        public TransformableItems Container
        {
            get 
            {
                if (container == null)
                {
                    return null;
                }

                // Null when the target was collected or is not a TransformableItems.
                return container.Target as TransformableItems; 
            }
        }

        /// <summary>
        /// Gets or sets this view by points.
        /// </summary>
        public Points Points
        {
            get { return transformationObject as Points; }
        }

        /// <summary>
        /// Gets or sets this view by landmarks.
        /// </summary>
        public Landmarks Landmarks
        {
            get { return transformationObject as Landmarks; }
        }

        /// <summary>
        /// Gets or sets this view by parameters.
        /// </summary>
        public Parameters Parameters
        {
            get { return transformationObject as Parameters; }
        }

        /// <summary>
        /// Gets or sets this view by registration info.
        /// </summary>
        public RegistrationInfo RegistrationInfo
        {
            get { return transformationObject as RegistrationInfo; }
        }

        /// <summary>
        /// Gets or sets this view by resolution.
        /// </summary>
        public Resolution Resolution
        {
            get
            {
                // Unlike Container, this reads the weak reference's target directly; it returns
                // null when that target is not a TransformableItems.
                if (container.Target is TransformableItems)
                {
                    return (container.Target as TransformableItems).Resolution;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets the mosaic of the view.
        /// </summary>
        public Mosaic Mosaic
        {
            get { return transformationObject as Mosaic; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets parameters of the view.
        /// </summary>
        /// <param name="translation">Translation parameters.</param>
        /// <param name="rotation">Rotation parameters.</param>
        /// <param name="scaling">Scaling parameters.</param>
        /// <param name="isInverse">Whether is inverse.</param>
        public void SetParameters(Vector translation, Vector rotation, Vector scaling, bool isInverse)
        {
            // Replaces any earlier source of another kind; Synchronize then rebuilds matrix from
            // the new parameters and clears any accumulated matrix.
            Parameters parameters = new Parameters(translation, rotation, scaling, isInverse);
            transformationObject = parameters;
            modality = Modality.Parameters;

            Synchronize();
        }

        /// <summary>
        /// Gets parameters in the view.
        /// </summary>
        /// <param name="translation">Translation parameters.</param>
        /// <param name="rotation">Rotation parameters.</param>
        /// <param name="scaling">Scaling parameters.</param>
        /// <param name="isInverse">Whether is inverse.</param>
        public void GetParameters(out Vector translation, out Vector rotation, out Vector scaling, out bool isInverse)
        {
            Parameters parameters;

            // Outputs are cleared first, so a view holding another kind of source yields nulls and
            // false.
            translation = rotation = scaling = null;
            isInverse = false;

            parameters = Parameters;
            if (parameters != null)
            {
                translation = parameters.Translation;
                rotation = parameters.Rotation;
                scaling = parameters.Scaling;
                isInverse = parameters.IsInverse;
            }
        }

        /// <summary>
        /// Sets landmarks in the view.
        /// </summary>
        /// <param name="referenceView">Reference view.</param>
        /// <param name="points">The landmarks.</param>
        public void SetLandmarks(Int32 referenceView, params Vector[] points)
        {
            // referenceView is one-based: Synchronize compares against container slot
            // referenceView - 1, so 1 means the first view.
            Landmarks landmarks = new Landmarks(container.Target, referenceView, points);
            transformationObject = landmarks;
            modality = Modality.Landmarks;

            Synchronize();
        }

        /// <summary>
        /// Gets landmarks in the view.
        /// </summary>
        /// <param name="points">The landmarks.</param>
        public void GetLandmarks(out int referenceView, out Vector[] points)
        {
            points = null;
            // Without landmarks the reference defaults to 1, the first view, and points stays
            // null.
            referenceView = 1;

            Landmarks landmarks = Landmarks;
            if (landmarks != null)
            {
                referenceView = landmarks.ReferenceView;
                points = landmarks.Points;
            }
        }

        /// <summary>
        /// Sets registration information of the view.
        /// </summary>
        /// <param name="translation">Translation parameters.</param>
        /// <param name="rotation">Rotation parameters.</param>
        /// <param name="scaling">Scaling parameters.</param>
        /// <param name="rmse">Rmse of the distortion.</param>
        public void SetInfo(Vector translation, Vector rotation, Vector scaling, double rmse)
        {
            // Registration info has no branch in Synchronize, so matrix keeps its previous value
            // and only TransformValid is refreshed.
            RegistrationInfo info = new RegistrationInfo(translation, rotation, scaling, rmse);
            transformationObject = info;
            modality = Modality.Registrations;

            Synchronize();
        }

        /// <summary>
        /// Gets registration information of the view.
        /// </summary>
        /// <param name="translation">Translation parameters.</param>
        /// <param name="rotation">Rotation parameters.</param>
        /// <param name="scaling">Scaling parameters.</param>
        /// <param name="rmse">Rmse of the distortion.</param>
        public void GetInfo(out Vector translation, out Vector rotation, out Vector scaling, out double rmse)
        {
            RegistrationInfo info;

            translation = rotation = scaling = null;
            rmse = 0.0;

            info = RegistrationInfo;
            if (info != null)
            {
                translation = info.Translation;
                rotation = info.Rotation;
                scaling = info.Scaling;
                rmse = info.Rmse;
            }
        }

        /// <summary>
        /// Return scaled retained matrix
        /// </summary>
        /// <param name="inputScale">If not accumulative, the scale of the new item, otherwise, the scale of the transformable items</param>
        /// <returns></returns>
        public Matrix GetScaledMatrix(Vector inputScale, bool writeBack = false)
        {
            // Returns null without a container and the unscaled Matrix when the container has no
            // resolution.
            TransformableItems container = Container;

            if (container == null)
            {
                return null;
            }

            Resolution res = container.Resolution;

            if (res == null)
            {
                return Matrix;
            }

            Vector destScale = res.OutputScale;
            double isoScale = res.IsoScale;

            // With writeBack, the container's current output scale and iso scale are passed to
            // SetResolution together with inputScale before the scale matrices are built.
            if(writeBack)
            {
                container.SetResolution(destScale, inputScale, isoScale);
            }

            //Alter res scaling matrix
            Matrix resMatrix = new Matrix(4, 4); //A
            resMatrix.Diagonalize(destScale);

            Matrix fixMatrix = new Matrix(4, 4);
            fixMatrix.Diagonalize(inputScale); //B

            // Only the first numberOfDimensions diagonal entries become ratios: the output side
            // divides by the iso scale, and the input side divides the iso scale by the input
            // scale. Example: destScale (0.5, 0.5, 2), isoScale 0.5 and inputScale (1, 1, 1) give
            // resMatrix diagonal 1, 1, 4 and fixMatrix diagonal 0.5, 0.5, 0.5.
            for (int i = 0; i < numberOfDimensions; i++)
            {
                resMatrix[i, i] = destScale[i] / isoScale;
                fixMatrix[i, i] = isoScale / inputScale[i];
            }

            // Reads the fields directly, so unlike the Matrix property no default is created; if
            // both fields are null, null is handed to GetZisAffineSquareMatrix.
            Matrix retainedMatrix=accumulativeMatrix ?? matrix; //C

            // Converted to square form with dimension 3 so it can sit between the two 4-by-4 scale
            // matrices in the product; GetZisAffineMatrix(3) converts the result back.
            Matrix retainedXyzMatrix = Matrix.GetZisAffineSquareMatrix(retainedMatrix, 3);

            return (fixMatrix * retainedXyzMatrix * resMatrix).GetZisAffineMatrix(3); //D = B * C * A
        }

        /// <summary>
        /// Synchronizes this view with its transformable item.
        /// </summary>
        public void Synchronize()
        {
            // Only Parameters, Landmarks and Points produce a matrix; Registrations, Mosaic and
            // None leave matrix and accumulativeMatrix as they are.
            switch (modality)
            {
                case Modality.Parameters:
                    // Clearing the accumulated matrix first keeps the Matrix property from
                    // returning a chained result from an earlier source.
                    accumulativeMatrix = null;

                    Parameters parameters = Parameters;
                    if (parameters != null)
                    {
                        matrix = parameters.GetMatrix();
                    }
                    break;
                case Modality.Landmarks:
                    accumulativeMatrix = null;

                    Landmarks landmarks = Landmarks;
                    if (landmarks != null)
                    {
                        // ReferenceView is one-based, so reference 1 compares with slot 0; a
                        // missing or mismatched slot leaves matrix null.
                        matrix = GetMatrix(landmarks.ReferenceView - 1);

                        // Accumulation runs only after matrix is set, because
                        // GetAccumulativeTransform builds on it.
                        if (Container != null && Container.IsAccumulative)
                        {
                            GetAccumulativeTransform();
                        }
                    }
                    break;
                case Modality.Points:
                    accumulativeMatrix = null;
                    // Points always use the previous view as reference. Example: index 4 compares
                    // with slot 3, while view 0 compares with itself (Math.Max turns -1 into 0),
                    // for which GetMatrix returns a default matrix.
                    matrix = GetMatrix(Math.Max(0, index - 1));

                    if (Container != null && Container.IsAccumulative)
                    {
                        GetAccumulativeTransform();
                    }
                    break;
                default:
                    break;
            }

            // False whenever the comparison found no usable reference view or source.
            transformValid = matrix != null;
        }

        /// <summary>
        /// Sets the points((x, y) or (x, y, z)) in the view.
        /// </summary>
        /// <param name="pointArray">The point array.</param>
        public void SetPoints(params Vector[] pointArray)
        {
            // The container target is handed to Points, and Synchronize immediately matches these
            // points against the previous view's points.
            Points points = new Points(container.Target, pointArray);
            transformationObject = points;
            modality = Modality.Points;

            Synchronize();
        }

        /// <summary>
        /// Gets the points((x, y) or (x, y, z)) in the view.
        /// </summary>
        /// <param name="pointArray">The point array.</param>
        public void GetPoints(out Vector[] pointArray)
        {
            pointArray = null;

            if (Points != null)
            {
                pointArray = Points.Values;
            }
        }
        

        /// <summary>
        /// Gets the transformation matrix in the view.
        /// </summary>
        /// <param name="referenceViewIndex">The reference view index.</param>
        /// <returns>The transform matrix.</returns>
        public Matrix GetMatrix(int referenceViewIndex)
        {
            // A reference is usable only when its slot is in range and the view stored there
            // reports the same index. Asking for the view's own index yields a default 3-by-4
            // matrix whatever the source.
            TransformableItems container = Container;

            if (container != null && referenceViewIndex < container.Count && referenceViewIndex >= 0 &&
                container[referenceViewIndex].index == referenceViewIndex)
            {
                /////////////////////////////////////////////////////////
                if (referenceViewIndex != index)
                {
                    /////////////////////////////////////////////////////////
                    if (Points != null)
                    {
                        // Sources are tried in the order points, landmarks, parameters. Once this
                        // view has points, a reference without points gives null rather than
                        // falling through to the other kinds.
                        Points referencePoints = container[referenceViewIndex].Points;

                        if (referencePoints != null)
                        {
                            return Points.GetMatrix(referencePoints);
                        }
                    }
                    /////////////////////////////////////////////////////////
                    else if (Landmarks != null)
                    {
                        Landmarks referencePoints = container[referenceViewIndex].Landmarks;

                        if (referencePoints != null)
                        {
                            return Landmarks.GetMatrix(numberOfDimensions, referencePoints);
                        }
                    }
                    /////////////////////////////////////////////////////////
                    else if (Parameters != null)
                    {
                        // Parameters ignore the reference view entirely.
                        return Parameters.GetMatrix();
                    }
                    /////////////////////////////////////////////////////////
                }
                else
                {
                    return new Matrix(3, 4, true);
                }
                /////////////////////////////////////////////////////////
            }

            // Reached for an unusable reference, a reference lacking the matching source, or a
            // view without points, landmarks or parameters.
            return null;
        }

        /// <summary>
        /// Sets the mosaic in the view.
        /// </summary>
        /// <param name="overlap">The overlap region.</param>
        public void SetMosaic(Overlap overlap)
        {
            // Mosaic has no branch in Synchronize, so the call only refreshes TransformValid from
            // the existing matrix.
            Mosaic mosaic = new Mosaic(overlap);
            transformationObject = mosaic;
            modality = Modality.Mosaic;

            Synchronize();
        }

        /// <summary>
        /// Gets the mosaic in the view.
        /// </summary>
        /// <param name="overlap">The overlap region.</param>
        public void GetMosaic(out Overlap overlapRegion)
        {
            overlapRegion = null;

            Mosaic mosaic = Mosaic;
            if (mosaic != null)
            {
                overlapRegion = mosaic.Overlap;
            }
        }

        /// <summary>
        /// Gets the mosaic in the view.
        /// </summary>
        /// <returns></returns>
        public Mosaic GetMosaic()
        {
            return Mosaic;
        }

        /// <summary>
        /// Loads from the specified Xml Storage.
        /// </summary>
        /// <param name="st">The Xml storage.</param>
        public void LoadFromXml(IXStorage st)
        {
            // Set when a bare Matrix element is the first thing to give the view a modality; after
            // the loop it undoes that choice if no source object followed.
            Boolean shouldNormalize = false;

            foreach (IXStorage element in st.GetElements(null))
            {
                switch (element.Name)
                {
                    // Reference is skipped here and read on demand when Landmarks appears, so its
                    // position relative to Landmarks does not matter.
                    case "Reference":
                        continue;
                    case "Parameters":
                        Parameters parameters = new Parameters();
                        parameters.LoadFromXml(element);
                        transformationObject = parameters;
                        modality = Modality.Parameters;

                        // Only parameters are synchronized while loading; landmarks and points
                        // keep whatever a Matrix element supplies until Synchronize is next
                        // called.
                        Synchronize();
                        continue;
                    case "Landmarks":
                        // Without a Reference element the landmarks get -1 as reference view.
                        Int32 refView = -1;

                        IXStorage reference = st.GetElement("Reference");

                        if (reference != null)
                        {
                            refView = ObjectToConverters.ObjectToInt(reference.Value);
                        }

                        Landmarks landmarks = new Landmarks(container.Target, refView);
                        landmarks.LoadFromXml(element);
                        transformationObject = landmarks;
                        modality = Modality.Landmarks;

                        continue;
                    case "Points":
                        Points points = new Points(container.Target);
                        points.LoadFromXml(element);
                        transformationObject = points;
                        modality = Modality.Points;
                        continue;
                    case "Info":
                        RegistrationInfo info = new RegistrationInfo();
                        info.LoadFromXml(element);
                        transformationObject = info;
                        modality = Modality.Registrations;
                        continue;
                    case "Matrix":
                        Matrix transMatrix = new Matrix();
                        transMatrix.LoadFromXml(element);
                        matrix = transMatrix;

                        // A modality already set by a source element keeps priority; a Matrix
                        // before any source element marks the view as a registration for now.
                        if (modality != Modality.None)
                        {
                            continue;
                        }

                        modality = Modality.Registrations;
                        shouldNormalize = true;
                        continue;
                    // Both names are accepted; SaveToXml writes Tile.
                    case "Tile":
                    case "Mosaic":
                        Mosaic mosaic = new Mosaic();
                        mosaic.LoadFromXml(element);
                        transformationObject = mosaic;
                        modality = Modality.Mosaic;
                        continue;
                    case "Key":
                        key = ObjectToConverters.ObjectToString(element.Value);
                        continue;
                    default:
                        // Any other element name stops loading with an exception, leaving the
                        // fields set so far in place.
                        throw new ArgumentException("Incompatible version");
                }
            }

            // Example: storage holding only a Matrix element ends with that matrix and modality
            // None; a Matrix followed by Info keeps Registrations.
            if (shouldNormalize && transformationObject == null)
            {
                modality = Modality.None;
            }
        }

        /// <summary>
        /// Saves into the specified Xml Storage.
        /// </summary>
        /// <param name="st">The Xml storage.</param>
        public void SaveToXml(IXStorage st)
        {
            // Writes at most one source element, chosen by modality, then the matrix; landmarks
            // also write their one-based reference view in a separate Reference element that
            // LoadFromXml reads back.
            switch (modality)
            {
                case Modality.Parameters:
                    Parameters.SaveToXml(st.OpenElement("Parameters"));
                    break;
                case Modality.Landmarks:
                    st.OpenElement("Reference").SetValue(Landmarks.ReferenceView.ToString());
                    Landmarks.SaveToXml(st.OpenElement("Landmarks"));
                    break;
                case Modality.Registrations:
                    // A Registrations modality can come from a bare Matrix in LoadFromXml with no
                    // info object, so the type is checked before writing.
                    if (transformationObject is RegistrationInfo)
                    {
                        RegistrationInfo.SaveToXml(st.OpenElement("Info"));
                    }
                    break;
                case Modality.Points:
                    Points.SaveToXml(st.OpenElement("Points"));
                    break;
                case Modality.Mosaic:
                    // Only mosaic views persist their key.
                    st.OpenElement("Key").SetValue(key);
                    (transformationObject as Mosaic).SaveToXml(st.OpenElement("Tile"));
                    break;
            }

            if (matrix != null)
            {
                // Writes the Matrix property, so for accumulative views the accumulated matrix is
                // stored rather than the field.
                Matrix.SaveToXml(st.OpenElement("Matrix"));
            }
        }

        /// <summary>
        /// Gets the accumulative transformation matrix.
        /// </summary>
        private void GetAccumulativeTransform()
        {
            // Chains onto the previous view's accumulated matrix, so that view must already have
            // been synchronized.
            if (matrix != null)
            {
                int referenceViewIndex = Math.Max(0, index - 1);

                // Views 0 and 1 both reference slot 0 and start the chain: their accumulated
                // matrix is a clone of their own matrix.
                if (referenceViewIndex == 0)
                {
                    accumulativeMatrix = matrix.Clone();
                    return;
                }

                TransformableItems container = Container;

                // The check covers this view's own slot, not the reference slot, before the
                // reference's accumulated matrix is read.
                if (container != null && index < container.Count && index >= 0 &&
                    container[index].index == index)
                {
                    Matrix rM = container[referenceViewIndex].accumulativeMatrix;

                    // If the previous view has no accumulated matrix, accumulativeMatrix stays
                    // null and Matrix falls back to matrix. Example: view 3 multiplies its own
                    // square matrix by view 2's accumulated one, which already contains view 1's.
                    if (rM != null)
                    {
                        Matrix xyzM = Matrix.GetZisAffineSquareMatrix(matrix, numberOfDimensions);
                        Matrix rXyzM = Matrix.GetZisAffineSquareMatrix(rM, numberOfDimensions);
                        accumulativeMatrix = (xyzM * rXyzM).GetZisAffineMatrix(numberOfDimensions);
                    }
                }
            }
        }

        #endregion
    }
}
