/*
 * Three deferral states; RESTRICTED is an alias for CANNOTDEFFER, value zero.
 */
using System.Windows;

namespace Tvsukernel.CustomControls
{
    public enum DeferStatus
    {
        CANNOTDEFFER = 0,
        CHECKED,
        UNCHECKED,
        RESTRICTED = CANNOTDEFFER,
    }
}
