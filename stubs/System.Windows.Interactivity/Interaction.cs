// Stand-in for System.Windows.Interactivity (Blend SDK), written from this project's calls: the
// Interaction.Triggers attached collection, EventTrigger, TriggerAction<T> and InvokeCommandAction.
// Triggers and actions are Freezables so that bindings on them reach the host's DataContext.
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    /// <summary>Holds the triggers attached to an element.</summary>
    public static class Interaction
    {
        public static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null, OnTriggersChanged));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection();
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }

        private static void OnTriggersChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((TriggerCollection)e.NewValue).Attach(obj);
        }
    }

    /// <summary>The triggers of one element; attaches each trigger added to it.</summary>
    public class TriggerCollection : FreezableCollection<TriggerBase>
    {
        private DependencyObject associatedObject;

        public TriggerCollection()
        {
            ((Collections.Specialized.INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                if (this.associatedObject != null && e.NewItems != null)
                {
                    foreach (TriggerBase trigger in e.NewItems)
                    {
                        trigger.Attach(this.associatedObject);
                    }
                }
            };
        }

        internal void Attach(DependencyObject obj)
        {
            this.associatedObject = obj;
            foreach (var trigger in this)
            {
                trigger.Attach(obj);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }
    }

    /// <summary>The actions of one trigger.</summary>
    public class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }

    /// <summary>A trigger: runs its actions when it fires.</summary>
    [Windows.Markup.ContentProperty("Actions")]
    public abstract class TriggerBase : Animatable
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));

        protected TriggerBase()
        {
            this.SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions
        {
            get { return (TriggerActionCollection)this.GetValue(ActionsPropertyKey.DependencyProperty); }
        }

        protected DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject obj)
        {
            this.AssociatedObject = obj;
            foreach (var action in this.Actions)
            {
                action.AttachTo(obj);
            }
            this.OnAttached();
        }

        protected virtual void OnAttached()
        {
        }

        protected void InvokeActions(object parameter)
        {
            foreach (var action in this.Actions)
            {
                action.AttachTo(this.AssociatedObject);
                action.CallInvoke(parameter);
            }
        }
    }

    /// <summary>Fires when the named event of the associated object (or of SourceObject) is raised.</summary>
    public class EventTrigger : TriggerBase
    {
        public EventTrigger()
        {
        }

        public EventTrigger(string eventName)
        {
            this.EventName = eventName;
        }

        public string EventName { get; set; }

        /// <summary>Object whose event is watched; the associated object when null.</summary>
        public object SourceObject { get; set; }

        protected override void OnAttached()
        {
            this.Subscribe(this.SourceObject ?? this.AssociatedObject);
        }

        protected void Subscribe(object source)
        {
            if (source == null || string.IsNullOrEmpty(this.EventName))
            {
                return;
            }
            var info = source.GetType().GetEvent(this.EventName);
            if (info == null)
            {
                throw new ArgumentException("Event not found: " + this.EventName);
            }
            var method = typeof(EventTrigger).GetMethod("OnEvent", Reflection.BindingFlags.NonPublic | Reflection.BindingFlags.Instance);
            info.AddEventHandler(source, Delegate.CreateDelegate(info.EventHandlerType, this, method));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            this.InvokeActions(e);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }
    }

    /// <summary>An action run by a trigger.</summary>
    public abstract class TriggerAction : Animatable
    {
        internal DependencyObject AssociatedObjectBase { get; private set; }

        internal void AttachTo(DependencyObject obj)
        {
            this.AssociatedObjectBase = obj;
        }

        internal void CallInvoke(object parameter)
        {
            this.Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(this.GetType());
        }
    }

    /// <summary>An action bound to an element of type T.</summary>
    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected T AssociatedObject
        {
            get { return this.AssociatedObjectBase as T; }
        }
    }

    /// <summary>Runs a command when its trigger fires.</summary>
    public sealed class InvokeCommandAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter", typeof(object), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public ICommand Command
        {
            get { return (ICommand)this.GetValue(CommandProperty); }
            set { this.SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return this.GetValue(CommandParameterProperty); }
            set { this.SetValue(CommandParameterProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            var command = this.Command;
            if (command != null && command.CanExecute(this.CommandParameter))
            {
                command.Execute(this.CommandParameter);
            }
        }
    }
}
