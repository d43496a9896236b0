/*
 * Supplies the shared 16×16 icon list for components, where an icon's position in the list is its
 * ComponentType value. The constructor adds one resource image per enum member, so each Add call's
 * position becomes that member's index. For example, ComponentType.RoundGauge is 9, and the tenth
 * Add is Resources.Gauge. The static Singleton keeps only the ImageList of one instance, and
 * callers share that list. Adding, removing or reordering an Add call, or an enum member, shifts
 * the icon of every later member unless both are changed together.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Obtanix.ToolKit.Tool;

using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Provides images for the components. The ImageIndex of the component comes
    /// from the ComponentImageList.ComponentType enumeration.
    /// </summary>
    public class ComponentImageList
    {
        /// <summary>
        /// Built here and filled by the constructor; the Images property hands out this same
        /// instance.
        /// </summary>
        private ImageList _imageList = new ImageList();

        /// <summary>
        /// The one list the components share, made on first use.
        /// </summary>
        public static ImageList Singleton { get; } = new ComponentImageList().Images;

        /// <summary>
        /// Returns the live list, not a copy, so changes made through it are seen by every holder
        /// of this list.
        /// </summary>
        public ImageList Images
        {
            get { return _imageList; }
        }

        // Keep these values in sync with the enum!
        public ComponentImageList()
        {
            // ImageList scales each added image to ImageSize, and 32-bit depth keeps the images'
            // alpha channel.
            _imageList.ColorDepth = ColorDepth.Depth32Bit;
            _imageList.ImageSize = new Size(16, 16);
            // Resources.Pointer lands at index 0, matching ComponentType.Pointer = 0; every later
            // Add takes the next index.
            _imageList.Images.Add(Resources.Pointer);
            _imageList.Images.Add(Resources.OrientableLabel);
            _imageList.Images.Add(Resources.NavigationButton);
            _imageList.Images.Add(Resources.Image);
            _imageList.Images.Add(Resources.Text);
            _imageList.Images.Add(Resources.Label);
            _imageList.Images.Add(Resources.SpinEdit);
            _imageList.Images.Add(Resources.ReadWriteString);
            _imageList.Images.Add(Resources.ReadOnlyString);
            _imageList.Images.Add(Resources.Gauge);
            _imageList.Images.Add(Resources.Images);
            _imageList.Images.Add(Resources.Panels);
            _imageList.Images.Add(Resources.Enumeration);
            // Resources.Label is added a second time here at index 13, so ReadOnlyEnum shows the
            // same icon as ReadOnlyText at index 5.
            _imageList.Images.Add(Resources.Label);
            _imageList.Images.Add(Resources.CheckBox);
            _imageList.Images.Add(Resources.ToggleButton);
            _imageList.Images.Add(Resources.LED);
            _imageList.Images.Add(Resources.Trend);
            _imageList.Images.Add(Resources.Bar);
            _imageList.Images.Add(Resources.Table2D);
            _imageList.Images.Add(Resources.Table3D);
            _imageList.Images.Add(Resources.Bell);
            _imageList.Images.Add(Resources.LogicMgr);
            _imageList.Images.Add(Resources.Array1D);
            _imageList.Images.Add(Resources.OfflineEditorButton);
            _imageList.Images.Add(Resources.RunButton);
            _imageList.Images.Add(Resources.XYChart);
            _imageList.Images.Add(Resources.Structure);
            _imageList.Images.Add(Resources.BufferedEditingPanel);
            _imageList.Images.Add(Resources.ReadWriteDateTime);
            _imageList.Images.Add(Resources.ReadOnlyDateTime);
            _imageList.Images.Add(Resources.TimeSpan);

            
        }

        /// <summary>
        /// Members after Pointer number upward from 0 in declaration order, 32 in all, matching the
        /// 32 images the constructor adds.
        /// </summary>
        public enum ComponentType
        {
            Pointer = 0,
            OrientableLabel,
            NavigationButton,
            StaticImage,
            Text,
            ReadOnlyText,
            TextWithUpDown,
            String,
            ReadOnlyString,
            RoundGauge,
            Image,
            SwitchablePanel,
            DropDownList,
            ReadOnlyEnum,
            CheckBox,
            ToggleButton,
            LED,
            TrendChart,
            BarChart,
            LookupTable2d,
            LookupTable3d,
            EventStatus,
            LogicManager,
            Array1D,
            OfflineEditorButton,
            RunButton,
            XYChart,
            Structure,
            BufferedEditingPanel,
            DateTime,
            ReadOnlyDateTime,
            ReadOnlyTimeSpan,
        };
    }
}
