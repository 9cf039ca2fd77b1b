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
    /// A Windows Forms thread with its message loop, for driving the program's forms from a
    /// test. Message boxes that open on it are answered by Answer (OK where it returns None) and
    /// their texts kept in Messages.
    /// </summary>
    internal sealed class UiThread : IDisposable
    {
        private readonly Thread m_Thread;
        private readonly System.Threading.Timer m_Timer;
        private Control m_Invoker;

        public List<string> Messages { get; } = new List<string>();
        public Func<string, DialogResult> Answer { get; set; } = text => DialogResult.None;

        public UiThread()
        {
            var ready = new ManualResetEventSlim();
            m_Thread = new Thread(() =>
            {
                m_Invoker = new Control();
                m_Invoker.CreateControl();
                // Mono's WindowsFormsSynchronizationContext posts every await continuation to a
                // static control made on the first UI thread of the process: give it this one.
                RuntimeHelpers.RunClassConstructor(typeof(WindowsFormsSynchronizationContext).TypeHandle);
                typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, m_Invoker);
                ready.Set();
                Application.Run();
            });
            m_Thread.SetApartmentState(ApartmentState.STA);
            m_Thread.IsBackground = true;
            m_Thread.Start();
            ready.Wait();
            m_Timer = new System.Threading.Timer(_ => AnswerMessageBoxes(), null, 200, 200);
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
            try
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
            catch (InvalidOperationException)
            {
                // The thread is ending.
            }
        }

        public void Dispose()
        {
            m_Timer.Dispose();
            Invoke(() => Application.ExitThread());
            m_Thread.Join(5000);
        }
    }
}
