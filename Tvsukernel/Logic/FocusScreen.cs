/*
 * The contract for a screen that can take focus and accept an array of event handlers.
 */
using System.Windows;

namespace Tvsukernel.Logic
{
    internal interface FocusScreen
    {
        void SetFocusScreen();
        void SetActions(RoutedEventHandler[] eh);
    }
}
