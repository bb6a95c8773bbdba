/*
 * Three states of a selection checkbox, with Unchecked as zero.
 */
using System.Windows;

namespace Tvsukernel.FlowScreens
{
    public enum CheckState
    {
        Unchecked = 0,
        Checked,
        Indeterminate,
    }
}
