/*
 * A delegate type that takes a single integer progress value.
 */
using System.Windows;

namespace Tvsukernel.FlowScreens
{
    public delegate void delegate_updateProgress(int i);
}
