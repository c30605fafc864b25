/*
 * Fixed layout sizes for drawing the graph: block cells, labels, paths and lanes, plus one shared
 * transparent brush. Several sizes are derived from others, so the order of static initialization
 * matters. Within each nested class, fields read ones declared earlier, and PathSize reads
 * LaneSize. Block height and path width stay fixed up to a minimum count of links or lanes, then
 * grow with the count.
 */
using System.Windows.Media;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    static class Defaults
    {
        #region Block
        public static class CellSize
        {
            public static readonly double LinkSocketLengthCenter = 12.500;
            /// <summary>
            /// (int)(12.5 * 2) = 25. Height below is then 25 * 3 = 75.
            /// </summary>
            public static readonly int LinkSocketHeight = (int)(LinkSocketLengthCenter * 2);
            public static readonly int MinimumLinks = 3;

            /// <summary>
            /// Any count up to MinimumLinks, including zero or a negative count, gives the fixed
            /// Height of 75. Above that, height grows by 25 per link, so 5 links give 125.
            /// </summary>
            public static int DynamicBlockHeight(int numberOfLinks)
            {
                return (numberOfLinks <= MinimumLinks) ? Height : LinkSocketHeight * numberOfLinks;
            }

            public static readonly int Width = 100;
            public static readonly int Height = LinkSocketHeight * MinimumLinks;
            public static readonly int VerticalMarginTop = 15;
            public static readonly int VerticalMarginBottom = 15;
            public static readonly int PartialLinkLenght = 25;
            public static readonly int PartialLinkIconMaxWidth = 15;
            public static readonly int PartialLinkIconMaxHeight = 15;
            /// <summary>
            /// 25 + 15 + 25 = 65. The right margin uses the same sum.
            /// </summary>
            public static readonly int HorizontalMarginLeft = PartialLinkLenght + PartialLinkIconMaxWidth + 25;
            public static readonly int HorizontalMarginRight = PartialLinkLenght + PartialLinkIconMaxWidth + 25;
        }

        #endregion

        #region Label

        public static class LabelSize
        {
            public static readonly double FontSize = 9.333;
            public static readonly int Width = 75;
            public static readonly int Height = 14;
        }

        #endregion

        public static class PathSize
        {
            public static readonly int MinimumLanes = 5;
            /// <summary>
            /// 10 * 5 = 50. This reads LaneSize, which sets its own fields when first touched.
            /// </summary>
            public static readonly int Width = Defaults.LaneSize.BackgroundWidth * MinimumLanes;

            /// <summary>
            /// Up to five lanes gives the fixed 50. More lanes grow by 10 each, so 8 lanes give 80.
            /// </summary>
            public static int DynamicWidth(int numberOfLanes)
            {
                return (numberOfLanes <= MinimumLanes) ? Width : Defaults.LaneSize.BackgroundWidth * numberOfLanes;
            }
        }

        public static class LaneSize
        {
            public static readonly double Width = 1.5;
            public static readonly int HighlightWidth = 3;
            public static readonly int BackgroundWidthCenter = 5;
            public static readonly int BackgroundWidth = BackgroundWidthCenter * 2;
        }

        #region Palette

        public static class Palette
        {
            private static SolidColorBrush _transparentBrush;
            /// <summary>
            /// The brush is created on the first read and kept, so every later read returns the
            /// same instance.
            /// </summary>
            public static SolidColorBrush TransparentBrush
            {
                get
                {
                    if (_transparentBrush == null)
                    {
                        _transparentBrush = new SolidColorBrush(Colors.Transparent);
                    }
                    return _transparentBrush;
                }
            }
        }

        #endregion
    }
}
