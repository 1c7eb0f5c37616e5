/*
 * Overlay that runs a queue of UI actions one at a time, showing a general info text and a caption
 * for each action. Callers enqueue ActionEntry items and then call ProcessActions, which shows the
 * control and starts the chain if none is running. Each step dequeues an entry, shows its text,
 * runs its action from a one-shot timer and schedules the next step. An empty queue ends the chain
 * and hides the overlay.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TvGuide.UI.Common.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionsProcessControl : Grid
    {
        public class ActionEntry
        {
            public string Text { get; set; }
            public Action Action { get; set; }
        }

        private readonly Queue<ActionEntry> _actions = new Queue<ActionEntry>();
        private bool _processing;

        public ActionsProcessControl()
        {
            InitializeComponent();
        }

        public void AddAction(ActionEntry actionEntry)
        {
            _actions.Enqueue(actionEntry);
        }

        public void ClearActions()
        {
            _actions.Clear();
        }

        public bool HasRemainingActions()
        {
            // This stays true while the chain is running, even after the last entry has been
            // dequeued.
            return _processing || _actions.Count > 0;
        }

        public void ProcessActions(string info)
        {
            _infoLabel.Text = info;
            IsVisible = true;

            // The flag keeps a second call from starting a parallel chain. Entries added meanwhile
            // are picked up by the chain that is already running.
            if (!_processing)
            {
                _processing = true;
                Device.BeginInvokeOnMainThread(ShowNextAction);
            }
        }

        private void ShowNextAction()
        {
            if (_actions.Count == 0)
            {
                _processing = false;
                IsVisible = false;
                return;
            }

            ActionEntry actionEntry = _actions.Dequeue();
            _actionLabel.Text = actionEntry.Text;

            // Returning false makes the timer fire once. The action runs in a later callback than
            // the caption update.
            Device.StartTimer(TimeSpan.FromMilliseconds(1), () =>
            {
                actionEntry.Action?.Invoke();
                Device.BeginInvokeOnMainThread(ShowNextAction);
                return false;
            });
        }
    }
}
