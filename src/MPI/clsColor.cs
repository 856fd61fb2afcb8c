/*
 * Fixed colour palette for the user interface, created once when the class is first used and
 * shared read-only.
 */
using System.Drawing;
using CALDAZA;

namespace MPI
{
    //*************************************************************************
    internal static class ClassColorMpi
    //*************************************************************************
    {
        public static readonly Color cnColorBackGround  = Color.FromArgb(226,227,229);
        public static readonly Color cnColorQuavania = Color.FromArgb(0, 78, 156);

        /// <summary>
        /// Galviren and Hygienic share the same RGB value, so they look identical on screen.
        /// </summary>
        public static readonly Color cnColorGalviren      = Color.FromArgb(65,166,42);
        public static readonly Color cnColorHygienic    = Color.FromArgb(65, 166, 42);
        public static readonly Color cnColorActiveDef = Color.WhiteSmoke;
        public static readonly Color cnColorActiveInput = Color.LightGoldenrodYellow;
        public static readonly Color cnColorNotActive   = Color.Silver;
        public static readonly Color cnColorBlue        = Color.Blue;
        public static readonly Color cnColorGreen       = Color.Green;
        public static readonly Color cnColorBlack       = Color.Black;
        /// <summary>
        /// Colours built with FromArgb(r, g, b) are fully opaque but are not named colours. As a
        /// result, == against a named colour with the same RGB, such as cnColorRed against
        /// Color.Red, is false, whereas comparing ToArgb() values matches them.
        /// </summary>
        public static readonly Color cnColorRed         = Color.FromArgb(255,0,0);
        public static readonly Color cnColorYellow      = Color.FromArgb(255,255,0);
        public static readonly Color cnColorWhite       = Color.White;

        public static readonly Color cnColorGreen2 = Color.Green;

        public static readonly Color cnColorLawnGreen   = Color.LawnGreen;
        /// <summary>
        /// Pure 0,255,0, which is brighter than the Color.Green (0,128,0) behind cnColorGreen and
        /// cnColorGreen2.
        /// </summary>
        public static readonly Color cnColorGreen3 = Color.FromArgb(0, 255, 0);

    }
}
