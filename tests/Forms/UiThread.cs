using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace ToolServiceInterface.Tests.Forms
{
    /// <summary>
    /// The Windows Forms thread with its message loop, for driving the program's forms from a
    /// test. Message boxes that open on it are answered by Answer (OK where it returns None) and
    /// their texts kept in Messages. One thread serves the whole run: Mono's X11 driver does not
    /// stand a UI thread that ends while others go on, so Dispose only closes the test's forms.
    /// </summary>
    internal sealed class UiThread : IDisposable
    {
        private static readonly Lazy<Control> s_Invoker = new Lazy<Control>(StartThread);
        private readonly System.Threading.Timer m_Timer;
        private readonly Control m_Invoker = s_Invoker.Value;

        public List<string> Messages { get; } = new List<string>();
        public Func<string, DialogResult> Answer { get; set; } = text => DialogResult.None;

        public UiThread()
        {
            m_Timer = new System.Threading.Timer(_ => AnswerMessageBoxes(), null, 200, 200);
        }

        private static Control StartThread()
        {
            Control invoker = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                invoker = new Control();
                invoker.CreateControl();
                // Mono's WindowsFormsSynchronizationContext posts every await continuation to a
                // static control made on the first UI thread of the process: give it this one.
                RuntimeHelpers.RunClassConstructor(typeof(WindowsFormsSynchronizationContext).TypeHandle);
                typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, invoker);
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
            return invoker;
        }

        public T Invoke<T>(Func<T> function) => (T)m_Invoker.Invoke(function);

        public void Invoke(Action action) => m_Invoker.Invoke(action);

        /// <summary>
        /// Waits until the condition, evaluated on the UI thread, holds.
        /// </summary>
        public void WaitFor(Func<bool> condition, int timeoutSeconds = 60)
        {
            var end = DateTime.Now.AddSeconds(timeoutSeconds);
            while (!Invoke(condition))
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("Condition not reached. Messages: " + string.Join(" | ", Messages));
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Waits for the next open form of type T, for example a dialog shown by a handler.
        /// </summary>
        public T WaitForForm<T>(int timeoutSeconds = 60) where T : Form
        {
            T form = null;
            WaitFor(() => (form = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible)) != null, timeoutSeconds);
            return form;
        }

        private void AnswerMessageBoxes()
        {
            m_Invoker.BeginInvoke(new Action(() =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible && f.Tag == null).ToList())
                {
                    var text = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    form.Tag = text;
                    lock (Messages)
                    {
                        Messages.Add(text);
                    }
                    var answer = Answer(text);
                    form.DialogResult = answer == DialogResult.None ? DialogResult.OK : answer;
                }
            }));
        }

        /// <summary>
        /// Closes what the test left open: a modal dialog is cancelled, every other form disposed.
        /// </summary>
        public void Dispose()
        {
            m_Timer.Dispose();
            Invoke(() =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.Modal)
                        form.DialogResult = DialogResult.Cancel;
                    else
                        form.Dispose();
                }
            });
        }
    }
}
