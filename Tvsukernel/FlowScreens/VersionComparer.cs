/*
 * Orders history rows by parsing each UpdateVersion as System.Version, so "1.10" sorts after
 * "1.9"; a malformed string makes Version throw.
 */
using System;
using System.Collections.Generic;

namespace Tvsukernel.FlowScreens
{
    public class VersionComparer : IComparer<MiniUpdate>
    {
        public int Compare(MiniUpdate x, MiniUpdate y)
        {
            Version xx = new Version(x.UpdateVersion);
            Version yy = new Version(y.UpdateVersion);
            return xx.CompareTo(yy);
        }
    }
}
