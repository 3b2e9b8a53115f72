/*
 * Lets markup run a command when a named event fires on a view. On attach, the behavior finds the
 * event by name through reflection, builds a delegate of that event's handler type bound to its
 * private OnEvent method, and subscribes it; detaching removes the same delegate. Each time the
 * event fires, its arguments, converted when a converter is set, become the command parameter, and
 * the command runs only if CanExecute accepts that parameter.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace NordaVio.Mobile.Behaviors
{
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public static readonly BindableProperty EventArgsConverterProperty =
            BindableProperty.Create(nameof(EventArgsConverter), typeof(IValueConverter), typeof(EventToCommandBehavior));

        private Delegate handler;
        private EventInfo eventInfo;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public IValueConverter EventArgsConverter
        {
            get { return (IValueConverter)GetValue(EventArgsConverterProperty); }
            set { SetValue(EventArgsConverterProperty, value); }
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // EventName must be set before the behavior is attached. An unknown name throws,
            // naming both the event and the view type.
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"No event {EventName} on {bindable.GetType().Name}");
            // OnEvent takes (object, object), so it can be bound to any handler type whose
            // parameters are reference types, such as EventHandler<ItemTappedEventArgs>.
            handler = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent))
                .CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // The null-conditional covers a detach that had no successful attach.
            eventInfo?.RemoveEventHandler(bindable, handler);
            base.OnDetachingFrom(bindable);
        }

        private void OnEvent(object sender, object eventArgs)
        {
            // A converter that returns null falls back to the raw event arguments.
            var parameter = EventArgsConverter?.Convert(eventArgs, typeof(object), null, null) ?? eventArgs;
            if (Command != null && Command.CanExecute(parameter))
            {
                Command.Execute(parameter);
            }
        }
    }
}
