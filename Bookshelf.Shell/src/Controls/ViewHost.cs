using System;
using System.Windows;
using System.Windows.Controls;
using Bookshelf.Shell.ViewModels;
using Bookshelf.Shell.Views;
using Caliburn.Micro;

namespace Bookshelf.Shell.Controls
{
    /// <summary>
    /// Shows a view model in a ContentControl through the view the window manager locates for it
    /// (controls:ViewHost.Model="{Binding ActiveViewModel}"), and adds the shell's view-location rules.
    /// </summary>
    public static class ViewHost
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(ViewHost), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d)
        {
            return d.GetValue(ModelProperty);
        }

        public static void SetModel(DependencyObject d, object value)
        {
            d.SetValue(ModelProperty, value);
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContentControl host = d as ContentControl;
            if (host != null)
            {
                host.Content = e.NewValue == null ? null : WindowManager.CreateView(e.NewValue, null);
            }
        }

        /// <summary>
        /// Puts the shell's rules in front of the window manager's: WebViewModel is shown by LandingView, and a view model
        /// without a view of its own is shown by the view of its nearest base view model that has one.
        /// </summary>
        public static void AddViewRules()
        {
            Func<Type, Type> locate = WindowManager.LocateViewType;
            WindowManager.LocateViewType = modelType =>
            {
                if (modelType == typeof(WebViewModel))
                {
                    return typeof(LandingView);
                }
                Type viewType = null;
                for (Type type = modelType; viewType == null && type != null && type.Name.EndsWith("ViewModel"); type = type.BaseType)
                {
                    viewType = locate(type);
                }
                return viewType;
            };
        }
    }
}
