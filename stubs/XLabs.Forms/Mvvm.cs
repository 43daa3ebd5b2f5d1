// Stand-in for the XLabs.Forms.Mvvm package: view models, views bound to them, and the factory that pairs them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using XLabs.Ioc;

namespace XLabs.Forms.Mvvm
{
    /// <summary>
    /// ViewFactory pairs view-model types with view types; CreatePage makes the view, takes its
    /// view model from Resolver when that yields one or else constructs it, runs the initialiser,
    /// binds it and passes it the page's Navigation; BaseView forwards appearing and disappearing
    /// to that view model.
    /// </summary>
    public interface IViewModel : INotifyPropertyChanged
    {
        INavigation Navigation { get; set; }
        void OnViewAppearing();
        void OnViewDisappearing();
    }

    public abstract class ViewModel : IViewModel
    {
        bool _isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        public INavigation Navigation { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public virtual void OnViewAppearing() { }

        public virtual void OnViewDisappearing() { }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>A page that tells its view model when it appears and disappears.</summary>
    public class BaseView : ContentPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as IViewModel)?.OnViewAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (BindingContext as IViewModel)?.OnViewDisappearing();
        }
    }

    public static class ViewFactory
    {
        static readonly Dictionary<Type, Type> Views = new Dictionary<Type, Type>();

        public static void Register<TView, TViewModel>() where TView : Element where TViewModel : class, IViewModel
        {
            Views[typeof(TViewModel)] = typeof(TView);
        }

        public static object CreatePage(Type viewModelType, Action<object, object> initialiser = null)
        {
            if (!Views.TryGetValue(viewModelType, out var viewType))
                throw new InvalidOperationException("No view registered for " + viewModelType.Name);
            var view = (Element)Activator.CreateInstance(viewType);
            var viewModel = (Resolver.IsSet ? Resolver.Resolve(viewModelType) : null) ?? Activator.CreateInstance(viewModelType);
            initialiser?.Invoke(viewModel, view);
            view.BindingContext = viewModel;
            if (viewModel is IViewModel model && view is VisualElement visual)
                model.Navigation = visual.Navigation;
            return view;
        }
    }
}
