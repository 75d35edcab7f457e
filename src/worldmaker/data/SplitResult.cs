/*
 * Pairs a backbone list of connections with a list of connection groups named division, keeping
 * both lists by reference without copying.
 */
using System.Collections.Generic;

namespace com.drarezo.worldmaker.data 
{
    public class SplitResult
    {
        public readonly List<NavConnection> backbone;
        public readonly List<List<NavConnection>> division;
        public SplitResult(List<NavConnection> backbone, List<List<NavConnection>> division)
        {
            this.backbone = backbone;
            this.division = division;
        }
    }
}
