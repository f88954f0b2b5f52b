/*
 * Holds one watermark's settings as plain settable properties, with nested enums for text or image
 * content, predefined or custom position, grid placement and resize side; there is no logic, so no
 * value is checked against the chosen type or any range.
 */
using System;
using System.Windows.Media;

namespace uMark_PDF
{
    public class Watermark
    {
        public string WatermarkText { get; set; }
        public string WatermarkImage { get; set; }
        public WatermarkType Type { get; set; }
        public string FontName { get; set; }
        public int FontSize { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        /// <summary>
        /// Color is a struct, so an unset TextColor or ShadowColor has all four channels at zero.
        /// </summary>
        public Color TextColor { get; set; }
        public bool Shadow { get; set; }
        public Color ShadowColor { get; set; }
        public WatermarkPosition Position { get; set; }
        public PredefinedPosition Placement { get; set; }
        public int CustomTop { get; set; }
        public int CustomLeft { get; set; }
        public int Transparency { get; set; }
        public int Rotation { get; set; }
        public bool ResizeImage { get; set; }
        public int ImageSize { get; set; }
        public ResizeDimension ResizeSide { get; set; }

        /// <summary>
        /// An unset Type is zero, which is Text.
        /// </summary>
        public enum WatermarkType
        {
            Text,
            Image
        }

        public enum WatermarkPosition
        {
            Predefined,
            Custom
        }

        /// <summary>
        /// The nine values read as a three by three grid in rows from top to bottom; an unset
        /// Placement is TopLeft.
        /// </summary>
        public enum PredefinedPosition
        {
            TopLeft,
            TopCenter,
            TopRight,
            CenterLeft,
            Center,
            CenterRight,
            BottomLeft,
            BottomCenter,
            BottomRight
        }

        /// <summary>
        /// An unset ResizeSide is Width.
        /// </summary>
        public enum ResizeDimension
        {
            Width,
            Height
        }
    }
}
