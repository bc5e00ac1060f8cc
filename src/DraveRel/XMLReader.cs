using System;

namespace DraveRel
{
    /// <summary>
    /// Reads a .dcf file into an AccessControl. Skeleton: filled by issue 7.
    /// </summary>
    public static class XMLReader
    {
        internal static void Parse(AccessControl accessControl)
        {
            throw new NotImplementedException("issue 7");
        }
    }
}
