/*
 * Shake curves: constant, or easing in, out, or both.
 */
namespace com.drarezo.utilities.visual {
            public enum ScreenShakeMode {
        CONSTANT,
        EASE_OUT,
        EASE_IN,
        EASE_IN_OUT
    }
}
