// Stand-in for Caliburn.Micro 1.x: the members this product calls.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Caliburn.Micro
{
    /// <summary>Raises PropertyChanged on the UI thread while IsNotifying is set.</summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public PropertyChangedBase()
        {
            IsNotifying = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsNotifying { get; set; }

        public virtual void NotifyOfPropertyChange(string propertyName)
        {
            if (IsNotifying)
                Execute.OnUIThread(() => OnPropertyChanged(new PropertyChangedEventArgs(propertyName)));
        }

        public virtual void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            Expression body = property.Body;
            if (body is UnaryExpression)
                body = ((UnaryExpression)body).Operand;
            NotifyOfPropertyChange(((MemberExpression)body).Member.Name);
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
