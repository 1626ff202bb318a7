/*
 * A Freezable carrying one object in its Data dependency property. Declared as a resource, it
 * gives bindings in elements outside the visual tree a way to reach a DataContext through it.
 */
using System.Windows;

namespace Brireria.Base.Utils.Models
{
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// 绑定类，在Treeview中获取QUnitModel中的BoxID
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        /// <summary>
        /// Freezable needs this override to build new instances when it is cloned.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }
    }
}
