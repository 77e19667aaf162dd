/*
 * Named HSI presets held as static fields. The saturated entries all pass 1 as the second and
 * third arguments and differ only in the first, which runs from 0 for Red to 300 for Magenta; the
 * whites use a lowered second argument.
 */
namespace Weltezo.General.Utilities.Colour {
    public struct Colours {
        public static HSI White = new HSI(0, 0, 1);
        public static HSI Black = new HSI(0, 0, 0);
        public static HSI ColdWhite = new HSI(27, 0.1924, 1);
        public static HSI WarmWhite = new HSI(27.83, 0.5690, 1);

        public static HSI Red = new HSI(0, 1, 1);
        public static HSI Amber = new HSI(45, 1, 1);
        public static HSI Yellow = new HSI(60, 1, 1);
        public static HSI Green = new HSI(120, 1, 1);
        public static HSI Cyan = new HSI(180, 1, 1);
        public static HSI Blue = new HSI(240, 1, 1);
        public static HSI Magenta = new HSI(300, 1, 1);
        public static HSI UV = new HSI(275, 1, 1);
        public static HSI Lime = new HSI(67, 1,1);
    }
}
