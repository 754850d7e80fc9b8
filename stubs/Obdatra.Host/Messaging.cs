// Stand-in for Obdatra's command queue, model server, alarm management, event mediator and its events,
// and the entertainment video library.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Torrimex.Obdatra.Applications.Common;
using Torrimex.Obdatra.CommandQueue;
using Torrimex.Obdatra.EventMediatorInterface;
using Torrimex.Obdatra.Logging;

namespace Torrimex.Obdatra.CommandQueue
{
    /// <summary>A command the model server runs.</summary>
    public interface ICommand
    {
        /// <summary>Runs the command.</summary>
        void Execute();
    }
}

namespace Torrimex.Obdatra.ModelServer
{
    /// <summary>The model server.</summary>
    public static class ModelServerFacade
    {
        /// <summary>Runs the command.</summary>
        public static void ExecuteCommand(ICommand cmd, bool wait)
        {
            cmd.Execute();
        }
    }
}

namespace Torrimex.Obdatra.AlarmManagement
{
    /// <summary>Raises an alarm.</summary>
    public class RaiseAlarmCmd : ICommand
    {
        /// <summary>The alarms raised so far (lock it).</summary>
        public static readonly List<RaiseAlarmCmd> RaisedAlarms = new List<RaiseAlarmCmd>();

        /// <summary>Makes the command.</summary>
        public RaiseAlarmCmd(string alarmName, string[] parameters)
        {
            AlarmName = alarmName;
            Parameters = parameters;
        }

        /// <summary>The alarm's name.</summary>
        public string AlarmName { get; private set; }

        /// <summary>The alarm's parameters.</summary>
        public string[] Parameters { get; private set; }

        /// <summary>Keeps the alarm in RaisedAlarms and traces it.</summary>
        public void Execute()
        {
            lock (RaisedAlarms)
            {
                RaisedAlarms.Add(this);
            }
            TraceLogFilter.Default.WriteLine(TraceLevel.Warning, string.Format("Alarm {0}: {1}", AlarmName, string.Join(", ", Parameters)));
        }
    }
}

namespace Torrimex.Obdatra.EventMediatorInterface
{
    /// <summary>An event the mediator publishes.</summary>
    public abstract class PublishableEventArgs : EventArgs
    {
        /// <summary>The values the event carries, in the handler's parameter order.</summary>
        public abstract object[] GetValues();
    }
}

namespace Torrimex.Obdatra.EventMediatorPublishableEvents
{
    /// <summary>The media server changed.</summary>
    public class MediaServerChangedEventArgs : PublishableEventArgs
    {
        private readonly string _NewLocation;

        /// <summary>Makes the event.</summary>
        public MediaServerChangedEventArgs(string newLocation)
        {
            _NewLocation = newLocation;
        }

        /// <summary>The new location.</summary>
        public override object[] GetValues()
        {
            return new object[] { _NewLocation };
        }
    }

    /// <summary>The nodes up changed.</summary>
    public class AvailableNodesChangedEventArgs : PublishableEventArgs
    {
        private readonly List<string> _AvailableNodes;
        private readonly List<string> _PreviousAvailableNodes;

        /// <summary>Makes the event.</summary>
        public AvailableNodesChangedEventArgs(List<string> availableNodes, List<string> previousAvailableNodes)
        {
            _AvailableNodes = availableNodes;
            _PreviousAvailableNodes = previousAvailableNodes;
        }

        /// <summary>The nodes up now and before.</summary>
        public override object[] GetValues()
        {
            return new object[] { _AvailableNodes, _PreviousAvailableNodes };
        }
    }

    /// <summary>The video library location changed.</summary>
    public class VideoLibraryChangedEventArgs : PublishableEventArgs
    {
        private readonly string _NewVideoLocation;

        /// <summary>Makes the event.</summary>
        public VideoLibraryChangedEventArgs(string newVideoLocation)
        {
            _NewVideoLocation = newVideoLocation;
        }

        /// <summary>The new video location.</summary>
        public override object[] GetValues()
        {
            return new object[] { _NewVideoLocation };
        }
    }
}

namespace Torrimex.Obdatra.EventMediator
{
    /// <summary>Marks a method that handles events of a type.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class EventHandlerAttribute : Attribute
    {
        /// <summary>Marks the method for that event type.</summary>
        public EventHandlerAttribute(Type eventType)
        {
            EventType = eventType;
        }

        /// <summary>The event type handled.</summary>
        public Type EventType { get; private set; }
    }

    /// <summary>Passes published events to subscribers' marked methods.</summary>
    public static class EventMediatorFacade
    {
        private static readonly List<object> _Subscribers = new List<object>();

        /// <summary>Subscribes an object (x: unused here).</summary>
        public static void Subscribe(object subscriber, bool x)
        {
            lock (_Subscribers)
            {
                _Subscribers.Add(subscriber);
            }
        }

        /// <summary>Unsubscribes an object.</summary>
        public static void Unsubscribe(object subscriber)
        {
            lock (_Subscribers)
            {
                _Subscribers.Remove(subscriber);
            }
        }

        /// <summary>Calls each subscriber's methods marked for e's type with e's values, on this thread.</summary>
        public static void Publish(PublishableEventArgs e)
        {
            object[] subscribers;
            lock (_Subscribers)
            {
                subscribers = _Subscribers.ToArray();
            }
            foreach (object subscriber in subscribers)
            {
                foreach (MethodInfo method in subscriber.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    foreach (EventHandlerAttribute attribute in method.GetCustomAttributes(typeof(EventHandlerAttribute), true))
                    {
                        if (attribute.EventType == e.GetType())
                        {
                            method.Invoke(subscriber, e.GetValues());
                        }
                    }
                }
            }
        }
    }
}

namespace Torrimex.Obdatra.Applications.Entertainment
{
    /// <summary>Edits the video library.</summary>
    public class EditLibraryController
    {
        /// <summary>The video library: title, path (lock it).</summary>
        public static readonly List<KeyValuePair<string, string>> Library = new List<KeyValuePair<string, string>>();

        /// <summary>Makes the controller for a pane.</summary>
        public EditLibraryController(PaneBaseControl pane)
        {
        }

        /// <summary>Adds the video to the library and traces it.</summary>
        public void AddNewVideoToLibrary(string title, string path)
        {
            lock (Library)
            {
                Library.Add(new KeyValuePair<string, string>(title, path));
            }
            TraceLogFilter.Default.WriteLine(TraceLevel.Info, string.Format("Video library: added {0} ({1})", title, path));
        }
    }
}
