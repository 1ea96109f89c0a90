// Stand-in for DevExpress MVVM (behaviors and Interaction.Behaviors): written from this project's callers.
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace DevExpress.Mvvm.UI.Interactivity
{
    /// <summary>
    /// A Freezable, so that bindings on its properties find the element's DataContext and names.
    /// </summary>
    public abstract class Behavior : Freezable
    {
        protected DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject element)
        {
            AssociatedObject = element;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>
    /// Behaviors and services of one element, attached to it as they are added.
    /// </summary>
    public class BehaviorCollection : Collection<object>
    {
        private readonly DependencyObject owner;
        private readonly FreezableCollection<Behavior> behaviors = new FreezableCollection<Behavior>();

        internal BehaviorCollection(DependencyObject owner)
        {
            this.owner = owner;
            // Held as a property value of the element, which gives the behaviors their binding context.
            owner.SetValue(Interaction.BehaviorsContextProperty, behaviors);
        }

        protected override void InsertItem(int index, object item)
        {
            base.InsertItem(index, item);
            if (item is Behavior behavior)
            {
                behaviors.Add(behavior);
                behavior.Attach(owner);
            }
            else
            {
                ((ServiceBase)item).Attach(owner);
            }
        }

        /// <summary>
        /// Only Remove and RemoveAt detach here; Clear and assigning by index skip these overrides,
        /// so they neither detach nor attach, unlike DevExpress, whose collection detaches each
        /// behavior it drops and attaches each it gains.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            if (this[index] is Behavior behavior)
            {
                behavior.Detach();
                behaviors.Remove(behavior);
            }
            else
            {
                ((ServiceBase)this[index]).Detach();
            }
            base.RemoveItem(index);
        }
    }

    public static class Interaction
    {
        internal static readonly DependencyProperty BehaviorsContextProperty = DependencyProperty.RegisterAttached("BehaviorsContext", typeof(FreezableCollection<Behavior>), typeof(Interaction));
        private static readonly DependencyProperty BehaviorsInternalProperty = DependencyProperty.RegisterAttached("BehaviorsInternal", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject element)
        {
            var behaviors = (BehaviorCollection)element.GetValue(BehaviorsInternalProperty);
            if (behaviors == null)
                element.SetValue(BehaviorsInternalProperty, behaviors = new BehaviorCollection(element));
            return behaviors;
        }
    }
}
