// Stand-in for MeshElement3D of HelixToolkit.Wpf (package not served): a visual whose one GeometryModel3D takes the mesh that the derived shape builds.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public abstract class MeshElement3D : ModelVisual3D
    {
        public static readonly DependencyProperty MaterialProperty = DependencyProperty.Register(
            "Material", typeof(Material), typeof(MeshElement3D), new UIPropertyMetadata(MaterialHelper.CreateMaterial(Brushes.Blue), MaterialChanged));

        public static readonly DependencyProperty BackMaterialProperty = DependencyProperty.Register(
            "BackMaterial", typeof(Material), typeof(MeshElement3D), new UIPropertyMetadata(null, MaterialChanged));

        private int editDepth;

        private bool geometryPending;

        protected MeshElement3D()
        {
            this.Content = new GeometryModel3D();
            this.UpdateModel();
        }

        public Material Material
        {
            get { return (Material)this.GetValue(MaterialProperty); }
            set { this.SetValue(MaterialProperty, value); }
        }

        public Material BackMaterial
        {
            get { return (Material)this.GetValue(BackMaterialProperty); }
            set { this.SetValue(BackMaterialProperty, value); }
        }

        /// <summary>Sets <see cref="Material"/> to a plain material of this brush.</summary>
        public Brush Fill
        {
            // Write-only in this stub, unlike HelixToolkit.Wpf, where Fill is a dependency
            // property that can also be read and bound.
            set { this.Material = value == null ? null : MaterialHelper.CreateMaterial(value); }
        }

        public GeometryModel3D Model
        {
            get { return (GeometryModel3D)this.Content; }
        }

        /// <summary>Defers rebuilding the mesh until the matching <see cref="EndEdit"/>.</summary>
        public void BeginEdit()
        {
            this.editDepth++;
        }

        public void EndEdit()
        {
            if (this.editDepth > 0 && --this.editDepth == 0 && this.geometryPending)
            {
                this.UpdateModel();
            }
        }

        protected abstract MeshGeometry3D Tessellate();

        protected static void GeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MeshElement3D)d).UpdateModel();
        }

        private static void MaterialChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (MeshElement3D)d;
            element.Model.Material = element.Material;
            element.Model.BackMaterial = element.BackMaterial;
        }

        private void UpdateModel()
        {
            if (this.editDepth > 0)
            {
                this.geometryPending = true;
                return;
            }

            this.geometryPending = false;
            this.Model.Geometry = this.Tessellate();
            this.Model.Material = this.Material;
            this.Model.BackMaterial = this.BackMaterial;
        }
    }
}
