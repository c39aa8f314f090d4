using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace SparkleClient.Tests
{
    /// <summary>Answers the modal dialogs a job opens, as a person at the till would.</summary>
    static class Dialogs
    {
        /// <summary>Runs job; whenever a form whose text is title opens, answer(form) is called on its thread.</summary>
        public static T Answer<T>(string title, Action<Form> answer, Func<T> job)
        {
            bool done = false;
            var watcher = new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(200);
                    if (Volatile.Read(ref done)) return;
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        if (form.Visible && form.Text == title)
                            try
                            {
                                form.Invoke(new Action(() =>
                                {
                                    try { answer(form); } finally { if (form.Visible) form.Close(); }
                                }));
                            }
                            catch (Exception) { } // closed meanwhile
                    }
                }
            }) { IsBackground = true };
            watcher.Start();
            try { return job(); } finally { Volatile.Write(ref done, true); watcher.Join(5000); }
        }

        /// <summary>The text of a message box (Mono's message box draws it, so it is no control).</summary>
        public static string Message(Form box) =>
            (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);

        public static void Answer(string title, Action<Form> answer, Action job) =>
            Answer<object>(title, answer, () => { job(); return null; });
    }
}
