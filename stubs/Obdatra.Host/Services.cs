// Stand-in for Obdatra's and the Torrimex toolkit's services: the GUI thread context, translation,
// trace logging, thread and exception logging, disposal of marked fields, the settings panel and the clock.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Torrimex.Obdatra.Logging;

namespace Torrimex.Obdatra.Common
{
    /// <summary>Runs delegates on the GUI thread.</summary>
    public static class SingletonApplicationContext
    {
        private static Control _MarshallingControl;

        /// <summary>Makes the calling thread the GUI thread.</summary>
        public static void SetGuiThread()
        {
            Control control = new Control();
            IntPtr handle = control.Handle;
            _MarshallingControl = control;
        }

        /// <summary>Runs d on the GUI thread and waits.</summary>
        public static void Invoke(Delegate d)
        {
            Invoke(d, true, null);
        }

        /// <summary>Runs d on the GUI thread, waiting or not.</summary>
        public static void Invoke(Delegate d, bool wait)
        {
            Invoke(d, wait, null);
        }

        /// <summary>Runs d(args) on the GUI thread: directly when on it (or none is set), else Invoke / BeginInvoke.</summary>
        public static void Invoke(Delegate d, bool wait, object[] args)
        {
            Control control = _MarshallingControl;
            if (control == null || !control.InvokeRequired)
            {
                d.DynamicInvoke(args);
            }
            else if (wait)
            {
                control.Invoke(d, args);
            }
            else
            {
                control.BeginInvoke(d, args);
            }
        }
    }
}

namespace Torrimex.Obdatra.Common.DateTimeProvider
{
    /// <summary>The clock.</summary>
    public sealed class NSDateTime
    {
        /// <summary>The one clock.</summary>
        public static readonly NSDateTime Instance = new NSDateTime();

        /// <summary>Local time now.</summary>
        public DateTime Now
        {
            get { return DateTime.Now; }
        }
    }
}

namespace Torrimex.Toolkit.LanguageTranslation
{
    /// <summary>Translation: English only here.</summary>
    public static class LT
    {
        /// <summary>The text in the current language.</summary>
        public static string Get(string text)
        {
            return text;
        }
    }
}

namespace Torrimex.Obdatra.Logging
{
    /// <summary>Named trace output.</summary>
    public class TraceLogFilter
    {
        /// <summary>The default filter.</summary>
        public static readonly TraceLogFilter Default = new TraceLogFilter("Default");

        private readonly string _Name;

        /// <summary>Makes a filter of that name.</summary>
        public TraceLogFilter(string name)
        {
            _Name = name;
        }

        /// <summary>Writes "[name] level: text" to the trace.</summary>
        public void WriteLine(TraceLevel level, string text)
        {
            Trace.WriteLine(string.Format("[{0}] {1}: {2}", _Name, level, text));
        }

        /// <summary>Writes text at level Info.</summary>
        public void WriteLine(string text)
        {
            WriteLine(TraceLevel.Info, text);
        }
    }
}

namespace Torrimex.Obdatra.TraceLoggingFilters
{
    /// <summary>The filters of the applications.</summary>
    public static class TraceLogFilters
    {
        /// <summary>The USB camera's filter.</summary>
        public static TraceLogFilter USBVideoCapture = new TraceLogFilter("USBVideoCapture");
    }
}

namespace Torrimex.Obdatra.SharedLocalModules.SharedModuleManager
{
    /// <summary>Logs which thread does what.</summary>
    public static class ThreadMonitor
    {
        /// <summary>A trace line with the thread id.</summary>
        public static void LogThreadID(Thread thread, string text)
        {
            TraceLogFilter.Default.WriteLine(TraceLevel.Info, string.Format("{0} (thread {1})", text, thread.ManagedThreadId));
        }
    }
}

namespace Torrimex.Toolkit.ExceptionManagement
{
    /// <summary>Publishes exceptions.</summary>
    public static class ExceptionManager
    {
        /// <summary>A trace line with the exception.</summary>
        public static void Publish(Exception ex)
        {
            TraceLogFilter.Default.WriteLine(TraceLevel.Error, ex.ToString());
        }
    }
}

namespace Torrimex.Toolkit.DisposableBase
{
    /// <summary>Marks a field that Dispose disposes.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DisposableAttribute : Attribute
    {
    }

    /// <summary>Disposes its [Disposable] fields.</summary>
    public abstract class DisposableBase : IDisposable
    {
        /// <summary>Disposes the object.</summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>Disposes each [Disposable] field still set and sets it to null.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    IDisposable value = field.IsDefined(typeof(DisposableAttribute), false) ? field.GetValue(this) as IDisposable : null;
                    if (value != null)
                    {
                        value.Dispose();
                        field.SetValue(this, null);
                    }
                }
            }
        }
    }
}

namespace Torrimex.Toolkit.SettingsPanel
{
    /// <summary>Marks a property the settings panel shows.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SettingAttribute : Attribute
    {
    }

    /// <summary>The objects registered with the settings panel.</summary>
    public sealed class SettingsManager
    {
        /// <summary>The one manager.</summary>
        public static readonly SettingsManager Instance = new SettingsManager();

        private readonly List<object> _Registered = new List<object>();

        /// <summary>Registers an object.</summary>
        public void Register(object o)
        {
            lock (_Registered)
            {
                _Registered.Add(o);
            }
        }

        /// <summary>Unregisters an object.</summary>
        public void Unregister(object o)
        {
            lock (_Registered)
            {
                _Registered.Remove(o);
            }
        }
    }

    /// <summary>Lists the [Setting] properties of objects and their values.</summary>
    public class PropertiesForm : Form
    {
        /// <summary>Makes the list: one row per [Setting] property.</summary>
        public PropertiesForm(object[] objects)
        {
            ListView list = new ListView();
            list.View = View.Details;
            list.Dock = DockStyle.Fill;
            list.Columns.Add("Property", 220);
            list.Columns.Add("Value", 120);
            foreach (object o in objects)
            {
                foreach (PropertyInfo property in o.GetType().GetProperties())
                {
                    if (property.IsDefined(typeof(SettingAttribute), true))
                    {
                        ListViewItem item = new ListViewItem(property.Name);
                        item.SubItems.Add(property.GetValue(o, null).ToString());
                        list.Items.Add(item);
                    }
                }
            }
            Controls.Add(list);
            Text = "Settings";
        }
    }
}
