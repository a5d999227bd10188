/*
 * Collects the graphics card's WPF rendering capabilities once, in the constructor, and exposes
 * them as read-only properties for the view to bind. The values are gathered before
 * InitializeComponent, so bindings see them when first evaluated. The properties raise no change
 * notification, so later changes would not reach the view.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for GeneralDiagnosticsControl.xaml
    /// </summary>
    public partial class GeneralDiagnosticsControl : UserControl
    {
        /// <summary>
        /// Each entry encodes major times ten plus minor; for example, 41 splits into 4 and 1 and
        /// is shown as "4.1".
        /// </summary>
        private readonly short[] PixelShaderVersions = new short[] { 10, 11, 12, 13, 14, 20, 30, 40, 41, 50 };
        private ObservableCollection<PixelShaderInfo> pixelShaderInfos = new ObservableCollection<PixelShaderInfo>();

        public GeneralDiagnosticsControl()
        {
            // The registered default of Timeline's DesiredFrameRate rather than a measured rate,
            // kept as the Object the metadata returns.
            DesiredFrameRate = Timeline.DesiredFrameRateProperty.GetMetadata(typeof(Timeline)).DefaultValue;
            // The tier sits in the upper 16 bits of RenderCapability.Tier, so shifting by 16 gives
            // 0, 1 or 2; for example, 0x00020000 becomes 2.
            RenderTier = RenderCapability.Tier >> 16;
            MaxHardwareTextureSize = RenderCapability.MaxHardwareTextureSize;

            foreach (short version in PixelShaderVersions)
            {
                short major = (short)(version / 10);
                short minor = (short)(version % 10);

                PixelShaderInfo pixelShaderInfo = new PixelShaderInfo( string.Format( "{0}.{1}", major, minor ),
                    RenderCapability.IsPixelShaderVersionSupported( major, minor ),
                    RenderCapability.MaxPixelShaderInstructionSlots( major, minor ),
                    RenderCapability.IsPixelShaderVersionSupportedInSoftware( major, minor ) );

                pixelShaderInfos.Add( pixelShaderInfo );
            }

            InitializeComponent();
        }

        public ObservableCollection<PixelShaderInfo> PixelShaderInfos { get { return pixelShaderInfos; } }

        public Object DesiredFrameRate { get; private set; }

        public int RenderTier { get; private set; }

        public System.Windows.Size MaxHardwareTextureSize { get; private set; }

        /// <summary>
        /// An immutable row for one pixel shader version, recording hardware support, the
        /// instruction slot limit and software support.
        /// </summary>
        public class PixelShaderInfo
        {
            public PixelShaderInfo( String version, bool isPixelShaderVersionSupported, int maxPixelShaderInstructionSlots, bool isPixelShaderVersionSupportedInSoftware )
            {
                Version = version;
                IsPixelShaderVersionSupported = isPixelShaderVersionSupported;
                MaxPixelShaderInstructionSlots = maxPixelShaderInstructionSlots;
                IsPixelShaderVersionSupportedInSoftware = isPixelShaderVersionSupportedInSoftware;
            }

            public String Version { get; private set; }
            public bool IsPixelShaderVersionSupported { get; private set; }
            public int MaxPixelShaderInstructionSlots { get; private set; }
            public bool IsPixelShaderVersionSupportedInSoftware { get; private set; }
        }
    }
}
