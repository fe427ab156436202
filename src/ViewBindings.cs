using System.Windows;

namespace Zensaro.AnalysisApplication.ChASAnalysis
{
    /// <summary>
    /// Each view model sets itself as its view's DataContext first and then creates its commands
    /// and lists without change notices, so bindings read then stay empty. The view reads its
    /// bindings again once it is shown.
    /// </summary>
    internal static class ViewBindings
    {
        internal static void RebindWhenLoaded(FrameworkElement view)
        {
            RoutedEventHandler rebind = null;
            rebind = (sender, e) =>
            {
                view.Loaded -= rebind;
                object viewModel = view.DataContext;
                view.DataContext = null;
                view.DataContext = viewModel;
            };
            view.Loaded += rebind;
        }
    }
}
