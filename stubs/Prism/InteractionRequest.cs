// Stand-in for Prism 4's interaction requests, written from this project's calls: a view model raises a
// request with a context object; the view's InteractionRequestTrigger runs its actions (dialogs), which
// fill the context and call back.
using System;
using System.Windows;
using System.Windows.Interactivity;

namespace Microsoft.Practices.Prism.Interactivity.InteractionRequest
{
    /// <summary>Context of a request: a title and a content.</summary>
    public class Notification
    {
        public string Title { get; set; }

        public object Content { get; set; }
    }

    /// <summary>Context of a request that the user confirms or cancels.</summary>
    public class Confirmation : Notification
    {
        public bool Confirmed { get; set; }
    }

    /// <summary>Arguments of the Raised event.</summary>
    public class InteractionRequestedEventArgs : EventArgs
    {
        public InteractionRequestedEventArgs(Notification context, Action callback)
        {
            this.Context = context;
            this.Callback = callback;
        }

        public Notification Context { get; private set; }

        public Action Callback { get; private set; }
    }

    /// <summary>A request the view can handle.</summary>
    public interface IInteractionRequest
    {
        event EventHandler<InteractionRequestedEventArgs> Raised;
    }

    /// <summary>A request whose context is of type T.</summary>
    public class InteractionRequest<T> : IInteractionRequest where T : Notification
    {
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        public void Raise(T context)
        {
            this.Raise(context, c => { });
        }

        public void Raise(T context, Action<T> callback)
        {
            var handler = this.Raised;
            if (handler != null)
            {
                handler(this, new InteractionRequestedEventArgs(context, () => callback(context)));
            }
        }
    }

    /// <summary>Trigger that fires when the request bound to SourceObject is raised.</summary>
    public class InteractionRequestTrigger : System.Windows.Interactivity.EventTrigger
    {
        public static readonly DependencyProperty SourceObjectProperty = DependencyProperty.Register(
            "SourceObject", typeof(IInteractionRequest), typeof(InteractionRequestTrigger),
            new PropertyMetadata(null, (d, e) => ((InteractionRequestTrigger)d).OnSourceChanged(e)));

        public InteractionRequestTrigger()
        {
            this.EventName = "Raised";
        }

        public new IInteractionRequest SourceObject
        {
            get { return (IInteractionRequest)this.GetValue(SourceObjectProperty); }
            set { this.SetValue(SourceObjectProperty, value); }
        }

        protected override void OnAttached()
        {
        }

        private void OnSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            {
                ((IInteractionRequest)e.OldValue).Raised -= this.OnRaised;
            }
            if (e.NewValue != null)
            {
                ((IInteractionRequest)e.NewValue).Raised += this.OnRaised;
            }
        }

        private void OnRaised(object sender, InteractionRequestedEventArgs e)
        {
            this.InvokeActions(e);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new InteractionRequestTrigger();
        }
    }
}
