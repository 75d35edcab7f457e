/*
 * Reports five boolean DLC flags and enumerates the DLC data entries.
 */
using System.Collections.Generic;

namespace com.drarezo.utilities.dlc.platforms {
    public interface IDLCs {
        bool masks {get;}
        bool facilities {get;}
        bool water {get;}
        bool pandemic { get; }
        bool zombie { get; }
        IEnumerable<DLCData> GetAllDlcs();
    }
}
