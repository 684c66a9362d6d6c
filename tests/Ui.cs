/*
 * Drives SearchForm as a user would. Ui.Run builds the form on its own STA thread, runs the test
 * body there and rethrows any failure on the test thread. Find, Click and Add work on controls by
 * name, and Rows reads the grid's bound list. WaitFor pumps messages so the form keeps running
 * while a test waits. Answer uses a UI timer to handle modal dialogs that open later during a
 * click. Tests run one at a time because they share the DataManager instance, the default web
 * proxy and the files on disk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using niconicoSeigaGetter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace niconicoSeigaGetter.Tests
{
    // Drives SearchForm the way a user does: the form as Program creates it, on an STA thread,
    // controls found by name and clicked, modal dialogs answered from a timer.
    public static class Ui
    {
        public static void Run(Action<SearchForm> body)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                SearchForm form = new SearchForm();
                form.Show();
                try
                {
                    body(form);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                // The form is closed even after a failure, so the thread can end and Join returns.
                form.Close();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                // Rethrows with the original stack trace, so the assertion failure reported is the
                // one from the body.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls; Single throws unless exactly one control has the name,
            // and the cast throws if it is of another type.
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static void Click(Control parent, string name)
        {
            Find<Button>(parent, name).PerformClick();
        }

        public static List<SearchWordInfo> Rows(SearchForm form)
        {
            // Returns a copy of the list, so later adds and deletes are not seen, but the
            // SearchWordInfo objects are the same ones and their state changes are.
            return ((BindingList<SearchWordInfo>)Find<DataGridView>(form, "dataGridView1").DataSource).ToList();
        }

        public static void Add(SearchForm form, string word, SearchType type)
        {
            bool illustrator = type == SearchType.IllustratorList;
            // Only Tag checks the tag radio button; Keyword and IllustratorList both check the
            // keyword one.
            Find<RadioButton>(form, type == SearchType.Tag ? "radioButtonTag" : "radioButtonKeyword").Checked = true;
            Find<TextBox>(form, illustrator ? "textBoxIllustratorID" : "textBoxSearchWord").Text = word;
            Click(form, illustrator ? "buttonAddIllustratorID" : "buttonAddSearchWord");
        }

        // Pumps the message loop until the condition holds.
        public static void WaitFor(Func<bool> condition, int seconds = 60)
        {
            DateTime limit = DateTime.Now.AddSeconds(seconds);
            // The condition is checked before the time limit, so a condition that is already true
            // returns at once even with a limit of zero.
            while (!condition())
            {
                Assert.True(DateTime.Now < limit, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        // Answers the next modal forms of type T, one action each, in order.
        public static void Answer<T>(params Action<T>[] actions) where T : Form
        {
            // Wraps each typed action in a cast to T, which always succeeds because the timer
            // matches forms by exact type.
            Answer(typeof(T), actions.Select(action => (Action<Form>)(form => action((T)form))).ToArray());
        }

        public static void Answer(Type type, params Action<Form>[] actions)
        {
            Queue<Action<Form>> queue = new Queue<Action<Form>>(actions);
            HashSet<Form> answered = new HashSet<Form>();
            // A Windows Forms timer ticks on the UI thread, and it keeps ticking inside a modal
            // dialog's loop, so it can reach dialogs opened by a click that is still blocking.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += (sender, e) =>
            {
                // Picks only visible forms of exactly the given type that have not been answered;
                // with two AccountForm actions, the first tick that finds a dialog uses action
                // one, and a later dialog gets action two.
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType() == type && f.Visible && !answered.Contains(f));
                if (form != null)
                {
                    // An action may open a nested modal loop, so the bookkeeping is done first.
                    answered.Add(form);
                    Action<Form> action = queue.Dequeue();
                    if (queue.Count == 0)
                    {
                        // The timer stops as soon as the last action is taken, so Dequeue is never
                        // called on an empty queue.
                        timer.Dispose();
                    }
                    action(form);
                }
            };
            timer.Start();
        }
    }
}
