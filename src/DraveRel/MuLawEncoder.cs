using System;

namespace DraveRel
{
    /// <summary>
    /// G.711 mu-law tables. Skeleton: filled by issue 6.
    /// </summary>
    public static class MuLawEncoder
    {
        public static byte[] pcmToMuLawMap
        {
            get { throw new NotImplementedException("issue 6"); }
        }
    }
}
