// Stand-in for Caliburn.Micro 1.x: the members this product calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    /// <summary>
    /// Shows a view model in a window: the view Xxx.Views.FooView of Xxx.ViewModels.FooViewModel (a UserControl is wrapped
    /// in a Window), bound to the model, its title bound to DisplayName, the screen activated and closed with it.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        /// <summary>Maps a view model's type to its view's type; a bootstrapper may add rules in front of it.</summary>
        public static Func<Type, Type> LocateViewType = modelType =>
        {
            string name = modelType.FullName.Replace(".ViewModels.", ".Views.");
            if (name.EndsWith("ViewModel"))
                name = name.Substring(0, name.Length - "Model".Length);
            return modelType.Assembly.GetType(name);
        };

        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            return CreateWindow(rootModel, true, context).ShowDialog();
        }

        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, false, context).Show();
        }

        /// <summary>Creates the view of a model and binds it to the model.</summary>
        public static FrameworkElement CreateView(object rootModel, object context)
        {
            Type viewType = LocateViewType(rootModel.GetType());
            if (viewType == null)
                throw new InvalidOperationException("No view found for " + rootModel.GetType().FullName + ".");
            FrameworkElement view = (FrameworkElement)Activator.CreateInstance(viewType);
            view.DataContext = rootModel;
            Screen screen = rootModel as Screen;
            if (screen != null)
            {
                screen.AttachView(view, context);
                RoutedEventHandler loaded = null;
                loaded = (sender, e) =>
                {
                    view.Loaded -= loaded;
                    screen.ViewLoaded(view);
                };
                view.Loaded += loaded;
            }
            return view;
        }

        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context)
        {
            FrameworkElement view = CreateView(rootModel, context);
            Window window = view as Window;
            if (window == null)
            {
                window = new Window
                {
                    Content = view,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ResizeMode = ResizeMode.NoResize
                };
            }
            if (isDialog)
            {
                Window owner = Application.Current == null ? null
                    : Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w != window);
                if (owner != null)
                {
                    window.Owner = owner;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }
            Screen screen = rootModel as Screen;
            if (screen != null)
            {
                if (!BindingOperations.IsDataBound(window, Window.TitleProperty))
                    window.SetBinding(Window.TitleProperty, new Binding("DisplayName") { Source = screen, Mode = BindingMode.OneWay });
                screen.fCloseView = dialogResult =>
                {
                    if (isDialog && dialogResult.HasValue)
                        window.DialogResult = dialogResult;
                    else
                        window.Close();
                };
                screen.Activate();
                window.Closed += (sender, e) => screen.Deactivate(true);
            }
            return window;
        }
    }
}
