/*
 * Builds four 16×16 pixel-art textures from character grids, each made on first access and cached
 * in a static field. Make reads each string as a row from top to bottom, flips it to Unity's
 * bottom-up texture rows, and maps every character through ColorFor.
 */
using UnityEngine;

namespace AutoBuild
{
    /// <summary>
    /// Tiny pixel-art icons (16×16) for the panel buttons.
    /// </summary>
    internal static class Icons
    {
        private static Texture2D _sword, _shield, _balance, _gear;

        /// <summary>
        /// Unity's overloaded null check also treats a destroyed texture as null, so a destroyed
        /// icon is rebuilt on the next access.
        /// </summary>
        public static Texture2D Sword   => _sword   != null ? _sword   : (_sword   = Make(SwordPixels));
        public static Texture2D Shield  => _shield  != null ? _shield  : (_shield  = Make(ShieldPixels));
        public static Texture2D Balance => _balance != null ? _balance : (_balance = Make(BalancePixels));
        public static Texture2D Gear    => _gear    != null ? _gear    : (_gear    = Make(GearPixels));

        private static Texture2D Make(string[] pixels)
        {
            // No mipmaps; point filtering keeps pixels sharp when the icon is scaled. Clamp stops
            // edge texels wrapping, and HideAndDontSave keeps the texture out of the hierarchy and
            // from being unloaded with scenes.
            var texture = new Texture2D(16, 16, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.HideAndDontSave,
            };
            // Each grid must have 16 rows of at least 16 characters; a shorter row throws an index
            // error.
            for (int row = 0; row < 16; row++)
                for (int col = 0; col < 16; col++)
                    texture.SetPixel(col, 15 - row, ColorFor(pixels[row][col]));
            // Uploads the pixels; without this, the SetPixel changes never reach the rendered
            // texture.
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Five letters map to opaque colours; any other character, including '.', gives a fully
        /// transparent pixel.
        /// </summary>
        private static Color ColorFor(char ch)
        {
            switch (ch)
            {
                case 'D': return new Color(0.08f, 0.08f, 0.10f, 1f);
                case 'S': return new Color(0.80f, 0.82f, 0.86f, 1f);
                case 'H': return new Color(0.85f, 0.70f, 0.38f, 1f);
                case 'B': return new Color(0.59f, 0.37f, 0.20f, 1f);
                case 'L': return new Color(0.73f, 0.24f, 0.20f, 1f);
                default:  return new Color(0f, 0f, 0f, 0f);
            }
        }

        /// <summary>
        /// Rows are listed top to bottom as they appear on screen; letters use the ColorFor key.
        /// </summary>
        private static readonly string[] SwordPixels =
        {
            "...............D",
            "............DSSD",
            "...........DSSD.",
            "..........DSSD..",
            ".........DSSD...",
            "........DSSD....",
            ".......DSSD.....",
            "......DSSD......",
            "....HDSSD.......",
            "....DHSD........",
            "......H.........",
            ".....B.H........",
            "....B...H.......",
            "...B............",
            ".HH.............",
            ".HH............."
        };

        /// <summary>
        /// Same row order and letter key as the sword grid; every row is exactly 16 characters.
        /// </summary>
        private static readonly string[] ShieldPixels =
        {
            "................",
            ".DDDDDDDDDDDDDD.",
            ".DBBBBBHHLLLLLD.",
            ".DBBBBBHHLLLLLD.",
            ".DBBBBBHHLLLLLD.",
            ".DHHHHHHHHHHHHD.",
            ".DBBBBBHHLLLLLD.",
            ".DBBBBBHHLLLLLD.",
            ".DBBBBBHHLLLLLD.",
            "..DBBBBHHLLLLD..",
            "...DBBBHHLLLD...",
            "....DBBHHLLD....",
            ".....DBHHLD.....",
            "......DBLD......",
            ".......DD.......",
            "................"
        };

        /// <summary>
        /// Same row order and letter key; the '.' cells stay transparent around the scale shape.
        /// </summary>
        private static readonly string[] BalancePixels =
        {
            "................",
            ".......HH.......",
            ".......HH.......",
            ".HHHHHHHHHHHHHH.",
            "..D....HH....D..",
            "..D....HH....D..",
            ".D.D...HH...D.D.",
            "SSSSS..HH..SSSSS",
            ".SSS...HH...SSS.",
            ".......HH.......",
            ".......HH.......",
            ".......HH.......",
            ".......HH.......",
            ".....HHHHHH.....",
            "....DDDDDDDD....",
            "................"
        };

        /// <summary>
        /// Same row order and letter key; the trailing comma after the last row is legal and adds
        /// no row.
        /// </summary>
        private static readonly string[] GearPixels =
        {
            "......DDDD......",
            "......DHHD......",
            "..DD..DHHD..DD..",
            ".DHHDDDHHDDDHHD.",
            ".DHHHHHHHHHHHHD.",
            "..DHHHDDDDHHHD..",
            "..DHHD....DHHD..",
            "DDDHHD....DHHDDD",
            "DHHHHD....DHHHHD",
            "DDDHHD....DHHDDD",
            "..DHHD....DHHD..",
            "..DHHHDDDDHHHD..",
            ".DHHHHHHHHHHHHD.",
            ".DHHDDDHHDDDHHD.",
            "..DD..DHHD..DD..",
            "......DDDD......",
        };
    }
}
