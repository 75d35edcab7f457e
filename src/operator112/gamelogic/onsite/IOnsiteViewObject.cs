/*
 * An on-site object that returns a tooltip trigger when it displays its info.
 */
using com.drarezo.operator112.UI.common;

namespace com.drarezo.operator112.gamelogic.onsite {
            public interface IOnsiteViewObject {
        TooltipTrigger DisplayInfo();
    }
}
