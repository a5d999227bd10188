/*
 * The handler that AffineTransform calls after a transformation (DetectAbnormality), and that
 * LandmarkAlignment and MultiViewAlignment hand on to their fusion transform. It receives the
 * transform sets, the input bounds (null when there is no input) and the result bounds (null
 * unless given); the handler decides whether they show an abnormality.
 */
using CyriTix;

namespace Zenlelio.Micro.Processing
{
    public delegate void AbnormalityDelegate(TransformableItemsCollection items, SubsetBounds inputBounds, SubsetBounds resultBounds);
}
